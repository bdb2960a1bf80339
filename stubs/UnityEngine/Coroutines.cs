// Stand-in for the Unity engine: coroutines, yield instructions, AsyncOperation and Invoke timers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float _seconds;

		public WaitForSeconds(float seconds) => _seconds = seconds;
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset()
		{
		}
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		private readonly float _until;

		public WaitForSecondsRealtime(float time) => _until = Time.realtimeSinceStartup + time;

		public override bool keepWaiting => Time.realtimeSinceStartup < _until;
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;

		internal void Complete()
		{
			isDone = true;
			progress = 1f;
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour _owner;
		internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
		internal bool _done;
		internal object _wait;
		internal int _waitFrame;
		internal float _waitUntil;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			_owner = owner;
			_stack.Push(routine);
		}

		// Runs to the next yield; a yielded IEnumerator runs nested in place.
		internal void Advance()
		{
			while (!_done)
			{
				IEnumerator top = _stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					_done = true;
					return;
				}
				if (!more)
				{
					_stack.Pop();
					_done = _stack.Count == 0;
					continue;
				}
				if (top.Current is IEnumerator nested)
				{
					_stack.Push(nested);
					continue;
				}
				_wait = top.Current;
				_waitFrame = Time.frameCount;
				_waitUntil = _wait is WaitForSeconds w ? Time.time + w._seconds : 0f;
				return;
			}
		}

		internal bool Ready(Coroutines.Phase phase)
		{
			if (_wait is WaitForEndOfFrame)
				return phase == Coroutines.Phase.EndOfFrame;
			if (phase != Coroutines.Phase.Update || Time.frameCount <= _waitFrame)
				return false;
			switch (_wait)
			{
				case WaitForSeconds _:
					return Time.time >= _waitUntil;
				case Coroutine c:
					return c._done;
				case AsyncOperation op:
					return op.isDone;
				default:
					return true;
			}
		}
	}

	internal static class Coroutines
	{
		internal enum Phase
		{
			Update,
			EndOfFrame
		}

		private static readonly List<Coroutine> _running = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null)
				throw new NullReferenceException("routine is null");
			if (!owner._gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine(owner, routine);
			_running.Add(co);
			co.Advance();
			return co;
		}

		internal static void Stop(MonoBehaviour owner)
		{
			foreach (Coroutine co in _running)
				if (co._owner == (object)owner)
					co._done = true;
		}

		internal static void Resume(Phase phase)
		{
			foreach (Coroutine co in _running.ToArray())
			{
				if (!co._done && co._owner._destroyed)
					co._done = true;
				if (!co._done && co.Ready(phase))
					co.Advance();
			}
			_running.RemoveAll(c => c._done);
		}

		internal static void Clear() => _running.Clear();
	}

	// Invoke and InvokeRepeating timers, on scaled time.
	internal static class Invoker
	{
		private sealed class Entry
		{
			public MonoBehaviour Owner;
			public string Method;
			public float Due;
			public float Repeat;
			public bool Cancelled;
		}

		private static readonly List<Entry> _entries = new List<Entry>();

		internal static void Add(MonoBehaviour owner, string method, float time, float repeat)
		{
			if (EngineHost.FindMethod(owner.GetType(), method) == null)
			{
				Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + method + " couldn't be called.");
				return;
			}
			_entries.Add(new Entry { Owner = owner, Method = method, Due = Time.time + time, Repeat = repeat });
		}

		internal static void Cancel(MonoBehaviour owner, string method)
		{
			foreach (Entry e in _entries.Where(e => e.Owner == (object)owner && (method == null || e.Method == method)))
				e.Cancelled = true;
		}

		internal static bool IsInvoking(MonoBehaviour owner, string method) =>
			_entries.Any(e => !e.Cancelled && e.Owner == (object)owner && (method == null || e.Method == method));

		internal static void Run()
		{
			foreach (Entry e in _entries.ToArray())
			{
				if (e.Cancelled || e.Owner._destroyed || Time.time < e.Due)
					continue;
				// A repeat rate of zero or less gives a single call in this stub, unlike Unity,
				// whose InvokeRepeating throws for a rate of zero or less.
				if (e.Repeat > 0f)
					e.Due += e.Repeat;
				else
					e.Cancelled = true;
				EngineHost.CallMessage(e.Owner, e.Method);
			}
			_entries.RemoveAll(e => e.Cancelled || e.Owner._destroyed);
		}

		internal static void Clear() => _entries.Clear();
	}
}
