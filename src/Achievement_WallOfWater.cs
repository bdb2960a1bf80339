/*
 * Unlocks once the water value reaches 100000, so 99999 does nothing; after that, _completed turns
 * every later report into a no-op.
 */
using System;

public class Achievement_WallOfWater : Achievement
{
	public Achievement_WallOfWater () : base ("CgkIkIvSpc8DEAIQCA", new string[] { "water" })
	{

	}

	public override void Report (string key, object args)
	{
		if (_completed) {
			return;
		}
		if (key == Keys [0]) {
			if (Convert.ToInt32 (args) >= 100000) {
				_completed = true;
				UnlockAchievement ();
			}
		}
	}
}
