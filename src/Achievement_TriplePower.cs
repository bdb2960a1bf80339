/*
 * Unlocks once the vehicles count reaches 3, so 2 does nothing; after that, _completed turns every
 * later report into a no-op.
 */
using System;

public class Achievement_TriplePower : Achievement
{
	public Achievement_TriplePower () : base ("CgkIkIvSpc8DEAIQEw", new string[] { "vehicles" })
	{

	}

	public override void Report (string key, object args)
	{
		if (_completed) {
			return;
		}
		if (key == Keys [0]) {
			if (Convert.ToInt32 (args) >= 3) {
				_completed = true;
				UnlockAchievement ();
			}
		}
	}
}
