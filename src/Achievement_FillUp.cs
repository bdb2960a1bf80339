/// <summary>
/// Base behaviour: unlocks when "fuel" is reported as true or as a number of at least 1.
/// </summary>
public class Achievement_FillUp : Achievement {

	public Achievement_FillUp() : base("ACHIEVEMENT_ID_FILL_UP", new string[]{"fuel"}) {}
}
