/*
 * Unlocks when the "vehicles" report is 2 or more; other keys are ignored, and once complete it
 * ignores everything.
 */
using System;

public class Achievement_DoubleForce : Achievement {

	public Achievement_DoubleForce() : base("ACHIEVEMENT_ID_DOUBLE_FORCE", new string[]{"vehicles"}) {}

	public override void Report(string key, object args)
	{
		if (_completed)
			return;
		
		if (key == Keys[0]) {
			if (Convert.ToInt32(args) >= 2) {
				_completed = true;
				UnlockAchievement();
			}
		}
	}
}
