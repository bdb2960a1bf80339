/// <summary>
/// Achievement on the color key, which leaves reporting and unlocking to the base Achievement.
/// </summary>
public class Achievement_MyColor : Achievement
{
	public Achievement_MyColor () : base ("CgkIkIvSpc8DEAIQCw", new string[] { "color" })
	{

	}
}
