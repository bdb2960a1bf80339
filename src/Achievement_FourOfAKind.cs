/*
 * Unlocks once the reported vehicles count reaches 4; after that, _completed turns every later
 * report into a no-op.
 */
using System;

public class Achievement_FourOfAKind : Achievement
{
	public Achievement_FourOfAKind () : base ("CgkIkIvSpc8DEAIQFA", new string[] { "vehicles" })
	{

	}

	public override void Report (string key, object args)
	{
		if (_completed) {
			return;
		}
		if (key == Keys [0]) {
			if (Convert.ToInt32 (args) >= 4) {
				_completed = true;
				UnlockAchievement ();
			}
		}
	}
}
