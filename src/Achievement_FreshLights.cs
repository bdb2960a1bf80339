/// <summary>
/// Achievement on the beacons key, which leaves reporting and unlocking to the base Achievement.
/// </summary>
public class Achievement_FreshLights : Achievement
{
	public Achievement_FreshLights () : base ("CgkIkIvSpc8DEAIQHA", new string[] { "beacons" })
	{

	}
}
