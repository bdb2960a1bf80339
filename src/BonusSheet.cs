/// <summary>
/// Bonus screen opened from the welcome sheet; it only shows its objects and goes back through
/// PrevSheet.
/// </summary>
public class BonusSheet : MenuSheet
{
}
