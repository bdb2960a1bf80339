/*
 * Base for achievements driven by named reports. Report takes a key and a value. When the first
 * key arrives with true, or with a number that is at least 1 after conversion to int, the
 * achievement is marked complete and handed to AchievementManager for unlocking. The constructor
 * with an ID reads the unlocked state from the manager, so a completed achievement ignores later
 * reports. The keys-only constructor leaves the ID null and starts uncompleted.
 */
using UnityEngine.SocialPlatforms;
using UnityEngine;

public class Achievement
{
    public Achievement(string[] keys) 
    {
        _keys       = keys;
    }
    public Achievement(string id, string[] keys) 
    {
        _id         = id;
        _keys       = keys;
        _completed  = IsAchievementUnlocked();
    }

    public string[]     Keys { get { return _keys; } }

    public bool         Unlocked { get { return _completed; } }

    public string           ID { get { return _id; } }

    public virtual void Reset() {}
    /// <summary>
    /// By default this forwards to Report, so an initial value can unlock the achievement too.
    /// </summary>
    public virtual void Initialize(string key, object arg)
    {
        		Report(key, arg);
	}
    public virtual void Report(string key, object args)
    {
        if (_completed)
                return;

        if (key == _keys[0])
        {
            if (args is bool) {
                    _completed = (bool)args;
                if (_completed) {
                    UnlockAchievement();
                }
            } else if (args is int) {
                // Example: an int of 3 completes it, and 0 does not.
                _completed = System.Convert.ToInt32(args) >= 1;
                if (_completed) {
                    UnlockAchievement();
                }
            } else if (args is float) {
                // Convert.ToInt32 rounds a float to the nearest integer, with halves going to the
                // even one, so 0.6 completes it while 0.5 and 0.4 do not.
                _completed = System.Convert.ToInt32(args) >= 1;
                if (_completed) {
                    UnlockAchievement();
                }
            }
        }
    }

	
	public virtual void UnlockAchievement()
    {
        AchievementManager.Instance.UnlockAchievement(this);
    }


    /// <summary>
    /// Zero steps return before reaching the manager.
    /// </summary>
    protected void IncrementAchievement(int steps, int current, int total){
		if (steps == 0) {
			return;
        }

        AchievementManager.Instance.IncrementAchievement(this, steps, current, total);
    }

    protected bool IsAchievementUnlocked()
    {
        return( AchievementManager.Instance.IsAchievementUnlocked(this) );        
    }

    private string              _id;
    protected string[]          _keys;
    protected bool              _completed;
}
