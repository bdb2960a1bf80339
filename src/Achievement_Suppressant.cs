/// <summary>
/// Achievement on the suppressant key, which leaves reporting and unlocking to the base
/// Achievement.
/// </summary>
public class Achievement_Suppressant : Achievement
{
	public Achievement_Suppressant () : base ("CgkIkIvSpc8DEAIQDA", new string[] { "suppressant" })
	{

	}
}
