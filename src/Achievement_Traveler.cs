/// <summary>
/// Incremental achievement fed by the distance key, which passes 100 to its base constructor.
/// </summary>
public class Achievement_Traveler : IncrementalAchievement
{
	public Achievement_Traveler () : base ("CgkIkIvSpc8DEAIQFg", new string[]{ "distance" }, 100)
	{

	}
}
