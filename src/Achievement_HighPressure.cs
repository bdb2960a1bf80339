/// <summary>
/// Achievement on the pressure key, which leaves reporting and unlocking to the base Achievement.
/// </summary>
public class Achievement_HighPressure : Achievement
{
	public Achievement_HighPressure () : base ("CgkIkIvSpc8DEAIQDw", new string[] { "pressure" })
	{

	}
}
