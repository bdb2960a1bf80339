/*
 * Tracks achievement progress by string key and records unlocked achievement IDs, as a lazily
 * created singleton. Initialize registers a fixed set of achievements, and Add seeds each one with
 * any stored progress for its keys, then either records it as unlocked or files it under each key
 * in _as. AddProgress and SetProgress store the value in _progress first and then call Report on
 * every achievement filed under that key. DeSerialize has to run before Initialize for saved
 * progress to reach the achievements.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AchievementManager
{
    /// <summary>
    /// Called with the achievement when a SetProgress report flips its Unlocked from false to true;
    /// unlocks that happen during Add do not trigger it.
    /// </summary>
    SSTools.CallbackArg _unlockCallback;

    /// <summary>
    /// Maps each progress key to the achievements Add filed under it; SetProgress reports only to
    /// these lists, and entries stay in them after an achievement unlocks.
    /// </summary>
    Dictionary<string, BetterList<Achievement>> _as = new Dictionary<string, BetterList<Achievement>>();

    /// <summary>
    /// IDs recorded by LocalUnlock, kept free of duplicates; IsAchievementUnlocked checks this list
    /// and Serialize saves it.
    /// </summary>
    List<string> _unlocked = new List<string>();
    /// <summary>
    /// Last value per key, boxed, so it may be an int, a float or whatever DeSerialize loaded;
    /// readers convert it with System.Convert.
    /// </summary>
    Dictionary<string, object> _progress = new Dictionary<string, object>();

    bool _services;

    #region Singleton

    static AchievementManager _instance;

    private AchievementManager()
    {
    }

    public static AchievementManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new AchievementManager();
            }
            return _instance;
        }
    }

    public SSTools.CallbackArg UnlockCallback
    {
        set { _unlockCallback = value; }
    }

    #endregion

    /// <summary>
    /// Clears the key lists but not _progress or _unlocked, so saved progress is replayed into the
    /// new achievements.
    /// </summary>
    public void Initialize(bool services)
    {
        _services = services;
        _as.Clear();

        Add(new Achievement_5Fires());
        Add(new Achievement_25Fires());
        Add(new Achievement_100Fires());
        Add(new Achievement_50Fires());
        Add(new Achievement_AllEmergencies());
        Add(new Achievement_DoubleForce());
        Add(new Achievement_DualTurbine());
        Add(new Achievement_Explorer());
        Add(new Achievement_FillUp());
        Add(new Achievement_Firefighter());
        Add(new Achievement_FirstFire());
        Add(new Achievement_FourOfAKind());
        Add(new Achievement_FreshLights());
        Add(new Achievement_HighPressure());
        Add(new Achievement_Hydrant());
        Add(new Achievement_ItsRaining());
        Add(new Achievement_MyColor());
        Add(new Achievement_MyFive());
        Add(new Achievement_NewHoses());
        Add(new Achievement_NoNeedForWater());
        Add(new Achievement_Polished());
        Add(new Achievement_Suppressant());
        Add(new Achievement_Traveler());
        Add(new Achievement_TriplePower());
        Add(new Achievement_WallOfWater());
        Add(new Achievement_WaterDroplets());
    }

    public void Add(Achievement a)
    {
        // An achievement that is already unlocked is passed to its own UnlockAchievement and never
        // filed, so it gets no reports.
        if (a.Unlocked)
        {
            a.UnlockAchievement();
        }
        else
        {
            for (int i = 0; i < a.Keys.Length; ++i)
            {
                var key = a.Keys[i];
                BetterList<Achievement> list;
                if (_as.ContainsKey(key))
                {
                    list = _as[key];
                }
                else
                {
                    list = new BetterList<Achievement>();
                    _as.Add(key, list);
                }

                // Seeding comes before the Unlocked check, so if the stored progress makes
                // Unlocked true the achievement is recorded instead of filed.
                InitializeAchievement(a, key);
                if (a.Unlocked)
                {
                    UnlockAchievement(a);
                }
                else
                {
                    list.Add(a);
                }
            }
        }
    }

    public void AddProgress(string key, int value)
    {
        if (_progress.ContainsKey(key))
        {
            // Adds onto the stored value, so a stored 3 plus 2 stores 5; Convert.ToInt32 rounds a
            // stored float to the nearest integer, with halves going to the even one.
            value += System.Convert.ToInt32(_progress[key]);
        }
        SetProgress(key, value);
    }

    public void AddProgress(string key, float value)
    {
        if (_progress.ContainsKey(key))
        {
            value += (float)System.Convert.ToDouble(_progress[key]);
        }
        SetProgress(key, value);
    }

    /// <summary>
    /// Progress is stored before achievements are notified. The callback fires for any listed
    /// achievement that this report unlocks.
    /// </summary>
    public void SetProgress(string key, object args)
    {
        TrackProgress(key, args);

        if (_as.ContainsKey(key))
        {
            BetterList<Achievement> list = _as[key];

            for (int i = 0; i < list.Count; ++i)
            {
                // Unlocked is sampled before Report so the callback fires only on the transition
                // and not for achievements that were already unlocked.
                bool unlocked = list[i].Unlocked;
                list[i].Report(key, args);
                if (_unlockCallback != null && !unlocked && list[i].Unlocked)
                {
                    _unlockCallback.Invoke(list[i]);
                }
            }
        }
    }

    public int GetIntProgress(string key)
    {
        if (_progress.ContainsKey(key))
        {
            return System.Convert.ToInt32(_progress[key]);
        }
        return 0;
    }

    /// <summary>
    /// Overwrites or inserts without notifying any achievement; SetProgress is the path that
    /// notifies.
    /// </summary>
    public void TrackProgress(string key, object args)
    {
        if (_progress.ContainsKey(key))
        {
            _progress[key] = args;
        }
        else
        {
            _progress.Add(key, args);
        }
    }

    private void InitializeAchievement(Achievement a, string key)
    {
        if (_progress.ContainsKey(key))
        {
            a.Initialize(key, _progress[key]);
        }
    }

    public IDictionary Serialize()
    {
        var ser = new Dictionary<string, object>();
        // Empty collections are left out. The values added are the manager's own collections, so
        // later changes show through the returned dictionary.
        if (_progress.Count > 0)
        {
            ser.Add("progress", _progress);
        }
        if (_unlocked.Count > 0)
        {
            ser.Add("unlocked", _unlocked);
        }

        return ser;
    }

    public void DeSerialize(IDictionary d)
    {
        if (d == null)
        {
            return;
        }

        // A missing section leaves the current data as it is, and a present one replaces it. The
        // progress value must be an IDictionary with string keys, or this loop throws.
        if (d.Contains("progress"))
        {
            _progress.Clear();
            var progress = d["progress"] as IDictionary;
            foreach (var key in progress.Keys)
            {
                var k = key as string;
                _progress.Add(k, progress[k]);
            }
        }

        if (d.Contains("unlocked"))
        {
            _unlocked.Clear();
            // The unlocked value must be an IList; any entry that is not a string is stored as
            // null.
            var ul = d["unlocked"] as IList;
            for (int i = 0; i < ul.Count; ++i)
            {
                _unlocked.Add(ul[i] as string);
            }
        }
    }

    void LocalUnlock(string id)
    {
        if (!_unlocked.Contains(id))
        {
            _unlocked.Add(id);
        }
    }

    public bool IsAchievementUnlocked(Achievement a)
    {
        return _unlocked.Contains(a.ID);
    }

    public void Clear()
    {
        _progress.Clear();
        _unlocked.Clear();
        _as.Clear();
    }

    /// <summary>
    /// Reads only the first key and converts it to an int; returns 0 when nothing is stored.
    /// </summary>
    public int GetAchievementProgress(Achievement a)
    {
        int progress = 0;
        if (_progress.ContainsKey(a.Keys[0]))
        {
            progress = System.Convert.ToInt32(_progress[a.Keys[0]]);
        }

        return progress;
    }

    #region Platform dependent methods

    public void UnlockAchievement(Achievement a)
    {
        LocalUnlock(a.ID);
    }

    public void IncrementAchievement(Achievement a, int steps, int current, int total)
    {
        // Records the unlock once current plus steps reaches total: current 95, steps 10 and total
        // 100 give 105 and unlock, while 95 plus 4 does not.
        if (steps + current >= total)
        {
            LocalUnlock(a.ID);
        }
    }

    #endregion
}
