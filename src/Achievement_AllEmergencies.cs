/// <summary>
/// Unlocks once each of cat1, cat2 and cat3 holds a value of at least 1. Only the last value for
/// each key is kept, so before completion a later report of 0 clears an earlier 1.
/// </summary>
public class Achievement_AllEmergencies : Achievement {

	private int _cat1;
	private int _cat2;
	private int _cat3;
	
	public Achievement_AllEmergencies() : base("ACHIEVEMENT_ID_ALL_EMERGENCIES", new string[] {"cat1", "cat2", "cat3"}) {}
	
	public override void Report(string key, object args)
	{
		if (_completed)
			return;
		
		if (key == "cat1") {
			_cat1 = System.Convert.ToInt32(args);
		} else if (key == "cat2") {
			_cat2 = System.Convert.ToInt32(args);
		} else if (key == "cat3") {
			_cat3 = System.Convert.ToInt32(args);
		}

		if (_cat1 >= 1 && _cat2 >= 1 && _cat3 >= 1) {
			_completed = true;
			UnlockAchievement();
		}
	}
}
