/// <summary>
/// Unlocks on the first true or positive "fires" report.
/// </summary>
public class Achievement_FirstFire : Achievement {

    public Achievement_FirstFire() : base("ACHIEVEMENT_ID_FIRST_FIRE", new string[]{"fires"}) {}
}
