/*
 * Unlocks once the water value reaches 1000, so 999 does nothing; after that, _completed turns
 * every later report into a no-op.
 */
using System;

public class Achievement_WaterDroplets : Achievement
{
	public Achievement_WaterDroplets () : base ("CgkIkIvSpc8DEAIQBg", new string[] { "water" })
	{

	}

	public override void Report (string key, object args)
	{
		if (_completed) {
			return;
		}
		if (key == Keys [0]) {
			if (Convert.ToInt32 (args) >= 1000) {
				_completed = true;
				UnlockAchievement ();
			}
		}
	}
}
