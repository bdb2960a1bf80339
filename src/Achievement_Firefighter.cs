/*
 * Unlocks when the "fires" count rises by 9 or more from a stored start, with no hydrant or
 * suppressant report in between. Either of those reports resets the start to 0, and the next fires
 * report becomes the new start. The start is read from AchievementManager progress and written
 * back on each change. Initialize is empty, so initial values set nothing here.
 */
using System;
using UnityEngine.SocialPlatforms;

public class Achievement_Firefighter : Achievement {

	private int	begin;

	public Achievement_Firefighter() : base("ACHIEVEMENT_ID_FIREFIGHTER", new string[]{"fires", "hydrant", "suppressant"})
	{
		begin = AchievementManager.Instance.GetIntProgress("ACHIEVEMENT_ID_FIREFIGHTER");
	}

	public override void Initialize(string key, object arg)
	{
		
	}

    public override void Report(string key, object args) {
        if (_completed)
            return;

        if (key == "hydrant") {
			begin = 0;
            AchievementManager.Instance.TrackProgress("ACHIEVEMENT_ID_FIREFIGHTER", begin);
        } else if (key == "suppressant") {
			begin = 0;
			AchievementManager.Instance.TrackProgress("ACHIEVEMENT_ID_FIREFIGHTER", begin);
		} else if (key == "fires") {
            int	n = Convert.ToInt32(args);
			if (begin == 0) {
				begin = n;
				AchievementManager.Instance.TrackProgress("ACHIEVEMENT_ID_FIREFIGHTER", begin);
			} else if (n - begin >= 9) {
				// Example: with a start of 12, a count of 21 gives 21 - 12 = 9 and unlocks it. A
				// fires count of 0 leaves the start at 0, so the next report becomes the start
				// instead.
				_completed = true;
				UnlockAchievement();
			}
		}
	}
}
