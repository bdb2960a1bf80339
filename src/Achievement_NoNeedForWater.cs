/// <summary>
/// Achievement on the all_suppressant key, which leaves reporting and unlocking to the base
/// Achievement.
/// </summary>
public class Achievement_NoNeedForWater : Achievement
{
	public Achievement_NoNeedForWater () : base ("CgkIkIvSpc8DEAIQGA", new string[]{ 
		"all_suppressant"
	})
	{

	}
}
