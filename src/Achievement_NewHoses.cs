/// <summary>
/// Achievement on the hoses key, which leaves reporting and unlocking to the base Achievement.
/// </summary>
public class Achievement_NewHoses : Achievement
{
	public Achievement_NewHoses () : base ("CgkIkIvSpc8DEAIQDQ", new string[] { "hoses" })
	{

	}
}
