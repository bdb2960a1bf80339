using System;

/// <summary>
/// Counts up: unlocks once the running value reported for its first key reaches the total.
/// </summary>
public class IncrementalAchievement : Achievement
{
	private int _total;

	public IncrementalAchievement(string id, string[] keys, int total) : base(id, keys)
	{
		_total = total;
	}

	public override void Report(string key, object args)
	{
		if (_completed || key != _keys[0])
		{
			return;
		}
		if (Convert.ToInt32(args) >= _total)
		{
			_completed = true;
			UnlockAchievement();
		}
	}
}
