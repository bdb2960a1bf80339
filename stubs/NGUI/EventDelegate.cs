// Stand-in for the NGUI toolkit: the callback entry kept in onClick/onChange/onFinished lists.
using System.Collections.Generic;

public class EventDelegate
{
	public delegate void Callback();

	Callback _callback;

	public EventDelegate(Callback call)
	{
		_callback = call;
	}

	public void Execute()
	{
		if (_callback != null)
			_callback();
	}

	// Two entries for the same method on the same object are equal, so a list holds it once.
	public override bool Equals(object obj)
	{
		EventDelegate other = obj as EventDelegate;
		return other != null && Equals(other._callback, _callback);
	}

	public override int GetHashCode()
	{
		return _callback == null ? 0 : _callback.GetHashCode();
	}

	/// <summary>
	/// Runs every entry; an entry may add or remove entries of the same list while it runs.
	/// </summary>
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
			return;
		for (int i = 0; i < list.Count; )
		{
			EventDelegate del = list[i];
			if (del != null)
				del.Execute();
			// An entry that removed itself has shifted the next one into its slot.
			if (i < list.Count && list[i] == del)
				++i;
		}
	}

	/// <summary>
	/// Runs the list with current set to the sender, then puts the previous current back.
	/// </summary>
	public static void Execute<T>(List<EventDelegate> list, ref T current, T sender) where T : class
	{
		T before = current;
		current = sender;
		try
		{
			Execute(list);
		}
		finally
		{
			current = before;
		}
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		EventDelegate del = new EventDelegate(callback);
		Add(list, del);
		return del;
	}

	internal static void Add(List<EventDelegate> list, EventDelegate del)
	{
		if (list != null && del != null && !list.Contains(del))
			list.Add(del);
	}

	internal static void Set(List<EventDelegate> list, EventDelegate del)
	{
		list.Clear();
		Add(list, del);
	}
}
