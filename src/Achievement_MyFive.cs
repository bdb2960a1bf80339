/*
 * Unlocks once the vehicles count reaches 5; after that, _completed turns every later report into
 * a no-op.
 */
using System;

public class Achievement_MyFive : Achievement
{
	public Achievement_MyFive () : base ("CgkIkIvSpc8DEAIQFQ", new string[] { "vehicles" })
	{

	}

	public override void Report (string key, object args)
	{
		if (_completed) {
			return;
		}
		if (key == Keys [0]) {
			if (Convert.ToInt32 (args) >= 5) {
				_completed = true;
				UnlockAchievement ();
			}
		}
	}
}
