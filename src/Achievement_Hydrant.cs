/// <summary>
/// Achievement on the hydrant key, which leaves reporting and unlocking to the base Achievement.
/// </summary>
public class Achievement_Hydrant : Achievement
{
	public Achievement_Hydrant () : base ("CgkIkIvSpc8DEAIQCQ", new string[] { "hydrant" })
	{

	}
}
