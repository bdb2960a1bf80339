/*
 * Unlocks once the water value reaches 10000, so 9999 does nothing; after that, _completed turns
 * every later report into a no-op.
 */
using System;

public class Achievement_ItsRaining : Achievement
{
	public Achievement_ItsRaining () : base ("CgkIkIvSpc8DEAIQBw", new string[] { "water" })
	{

	}

	public override void Report (string key, object args)
	{
		if (_completed) {
			return;
		}
		if (key == Keys [0]) {
			if (Convert.ToInt32 (args) >= 10000) {
				_completed = true;
				UnlockAchievement ();
			}
		}
	}
}
