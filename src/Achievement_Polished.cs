/// <summary>
/// Achievement on the washed key, which leaves reporting and unlocking to the base Achievement.
/// </summary>
public class Achievement_Polished : Achievement
{
	public Achievement_Polished () : base ("CgkIkIvSpc8DEAIQCg", new string[] { "washed" })
	{

	}
}
