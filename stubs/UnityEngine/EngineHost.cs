// Stand-in for the Unity engine: the frame loop host (object registry, lifecycle messages, destruction, Step/Reset).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>
	/// Drives the game as Unity's player loop does. The host (player, tests) registers scenes, builds objects
	/// inside Build (Awake/OnEnable wait until the builder returns, as for a deserialized scene) and calls Step.
	/// </summary>
	public static class EngineHost
	{
		private static readonly List<GameObject> _objects = new List<GameObject>();
		private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
		private static readonly List<Component> _pending = new List<Component>();
		private static readonly List<Object> _doomed = new List<Object>();
		private static readonly Dictionary<(Type, string, bool), MethodInfo> _methods = new Dictionary<(Type, string, bool), MethodInfo>();
		private static int _buildDepth;
		private static float _fixedAccumulator;

		public static bool QuitRequested { get; internal set; }

		public static void RegisterScene(string name, Action builder) => SceneManager.Register(name, builder);

		/// <summary>Runs builder with Awake/OnEnable of the objects it makes deferred until it returns.</summary>
		public static void Build(Action builder)
		{
			_buildDepth++;
			try
			{
				builder();
			}
			finally
			{
				EndBuild();
			}
		}

		/// <summary>
		/// Builds a prefab asset: the returned hierarchy stays out of the scene (never awoken, updated, found or
		/// unloaded) and serves as an original for Instantiate.
		/// </summary>
		public static GameObject Prefab(Func<GameObject> builder)
		{
			GameObject root = null;
			Build(() =>
			{
				root = builder();
				foreach (Transform t in root.transform.SelfAndDescendants())
					t._gameObject._asset = true;
			});
			return root;
		}

		internal static void BeginBuild() => _buildDepth++;

		internal static void EndBuild()
		{
			if (--_buildDepth > 0)
				return;
			while (_pending.Count > 0)
			{
				Component[] list = _pending.ToArray();
				_pending.Clear();
				foreach (Component c in list)
					Wake(c);
			}
		}

		/// <summary>One frame of dt seconds (unscaled).</summary>
		public static void Step(float dt)
		{
			Time.BeginFrame(dt);
			Input.BeginFrame();
			RunStarts();
			_fixedAccumulator = Math.Min(_fixedAccumulator + Time.deltaTime, Time.maximumDeltaTime);
			while (Time.fixedDeltaTime > 0f && _fixedAccumulator >= Time.fixedDeltaTime)
			{
				_fixedAccumulator -= Time.fixedDeltaTime;
				Time.BeginFixed();
				ForEach("FixedUpdate");
				Physics.Simulate(Time.fixedDeltaTime);
				Time.EndFixed();
			}
			ForEach("Update");
			Invoker.Run();
			Coroutines.Resume(Coroutines.Phase.Update);
			Animate();
			ForEach("LateUpdate");
			ParticleSystem.Simulate(Time.deltaTime);
			Coroutines.Resume(Coroutines.Phase.EndOfFrame);
			DestroyDue();
			SceneManager.ProcessLoads();
			DestroyDue();
			Compact();
		}

		/// <summary>Destroys everything (DontDestroyOnLoad too) and clears timers, scenes, input, time and caches.</summary>
		public static void Reset()
		{
			DestroyRoots(g => true);
			foreach (GameObject go in _objects)
			{
				go._destroyed = true;
				go._components.ForEach(c => c._destroyed = true);
			}
			_objects.Clear();
			_behaviours.Clear();
			_pending.Clear();
			_doomed.Clear();
			_buildDepth = 0;
			_fixedAccumulator = 0f;
			QuitRequested = false;
			Coroutines.Clear();
			Invoker.Clear();
			Physics.Clear();
			ParticleSystem.Systems.Clear();
			SceneManager.Clear();
			Input.Clear();
			Time.Clear();
			Resources.Clear();
			PlayerPrefs.Forget();
			UnityEngine.Purchasing.StandardPurchasingModule.Clear();
		}

		internal static IEnumerable<GameObject> LiveObjects()
		{
			for (int i = 0; i < _objects.Count; i++)
				if (!_objects[i]._destroyed && !_objects[i]._asset)
					yield return _objects[i];
		}

		internal static IEnumerable<MonoBehaviour> LiveBehaviours() => _behaviours.ToArray().Where(b => !b._destroyed && !b._gameObject._asset);

		internal static void Register(GameObject go) => _objects.Add(go);

		internal static void ComponentAdded(Component c)
		{
			if (c is MonoBehaviour mb)
				_behaviours.Add(mb);
			else if (c is Collider col)
				Physics.Colliders.Add(col);
			else if (c is Rigidbody rb)
				Physics.Bodies.Add(rb);
			else if (c is ParticleSystem ps)
				ParticleSystem.Systems.Add(ps);
			if (_buildDepth > 0)
				_pending.Add(c);
			else
				Wake(c);
		}

		internal static bool Running(GameObject go) => !go._destroyed && !go._asset && go.activeInHierarchy;

		private static void Wake(Component c)
		{
			if (c._destroyed || !Running(c._gameObject))
				return;
			if (!c._awoken)
			{
				c._awoken = true;
				CallMessage(c, "Awake");
			}
			if (c is Behaviour b && b.enabled && !b._enabledCalled && !b._destroyed && Running(b._gameObject))
			{
				b._enabledCalled = true;
				CallMessage(b, "OnEnable");
			}
		}

		// Disabling a behaviour keeps its coroutines; deactivating or destroying its object stops them.
		private static void Sleep(Component c, bool stopCoroutines = true)
		{
			if (c._enabledCalled)
			{
				c._enabledCalled = false;
				CallMessage(c, "OnDisable");
			}
			if (stopCoroutines && c is MonoBehaviour mb)
				Coroutines.Stop(mb);
		}

		internal static void ActiveChanged(GameObject go, bool nowActive)
		{
			foreach (Transform t in go._transform.SelfAndDescendants())
			{
				bool reached = true;
				for (Transform x = t; x != go._transform && reached; x = x._parent)
					reached = x._gameObject._activeSelf;
				if (!reached)
					continue;
				foreach (Component c in t._gameObject._components.ToArray())
				{
					if (!nowActive)
						Sleep(c);
					else if (_buildDepth > 0)
						_pending.Add(c);
					else
						Wake(c);
				}
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (!b._awoken || b._destroyed || !Running(b._gameObject))
				return;
			if (b.enabled)
				Wake(b);
			else
				Sleep(b, false);
		}

		private static void RunStarts()
		{
			int n = _behaviours.Count;
			for (int i = 0; i < n; i++)
			{
				MonoBehaviour mb = _behaviours[i];
				if (!mb._started && mb._awoken && mb.enabled && !mb._destroyed && Running(mb._gameObject))
				{
					mb._started = true;
					CallMessage(mb, "Start");
				}
			}
		}

		private static void ForEach(string message)
		{
			int n = _behaviours.Count;
			for (int i = 0; i < n; i++)
			{
				MonoBehaviour mb = _behaviours[i];
				if (mb._started && mb.enabled && !mb._destroyed && Running(mb._gameObject))
				{
					MethodInfo m = FindMethod(mb.GetType(), message, false);
					if (m != null)
						Call(mb, m, null);
				}
			}
		}

		// The animation pass: a script beside an enabled Animator takes its root motion in OnAnimatorMove.
		private static void Animate()
		{
			int n = _behaviours.Count;
			for (int i = 0; i < n; i++)
			{
				MonoBehaviour mb = _behaviours[i];
				if (!mb._started || !mb.enabled || mb._destroyed || !Running(mb._gameObject))
					continue;
				MethodInfo m = FindMethod(mb.GetType(), "OnAnimatorMove", false);
				Animator animator = m != null ? mb.GetComponent<Animator>() : null;
				if (animator != null && animator.enabled)
					Call(mb, m, null);
			}
		}

		internal static void SendToAll(string message)
		{
			foreach (MonoBehaviour mb in LiveBehaviours())
				if (Running(mb._gameObject))
					CallMessage(mb, message);
		}

		/// <summary>Finds an instance method by name on type or its bases (not the engine's own bases), preferring one parameter when hasArg.</summary>
		internal static MethodInfo FindMethod(Type type, string name, bool hasArg = false)
		{
			if (_methods.TryGetValue((type, name, hasArg), out MethodInfo found))
				return found;
			for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
			{
				MethodInfo[] ms = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name && !m.ContainsGenericParameters && m.GetParameters().Length <= 1).ToArray();
				found = ms.FirstOrDefault(m => m.GetParameters().Length == (hasArg ? 1 : 0)) ?? ms.FirstOrDefault();
			}
			return _methods[(type, name, hasArg)] = found;
		}

		/// <summary>Calls a message method on target if it has one; false when it has none.</summary>
		internal static bool CallMessage(object target, string name, object arg = null)
		{
			MethodInfo m = FindMethod(target.GetType(), name, arg != null);
			if (m == null)
				return false;
			Call(target, m, arg);
			return true;
		}

		// Invokes a script method as Unity does: an exception is logged and the loop goes on; an IEnumerator result runs as a coroutine.
		internal static void Call(object target, MethodInfo m, object arg)
		{
			try
			{
				ParameterInfo[] ps = m.GetParameters();
				object[] args = null;
				if (ps.Length == 1)
				{
					Type pt = ps[0].ParameterType;
					if (arg == null && pt.IsValueType)
						arg = Activator.CreateInstance(pt);
					// A number or text sent to a parameter of another simple type is converted.
					else if (arg is IConvertible && !pt.IsInstanceOfType(arg) && (pt.IsPrimitive || pt == typeof(string)))
						arg = Convert.ChangeType(arg, pt, System.Globalization.CultureInfo.InvariantCulture);
					args = new[] { arg };
				}
				if (m.Invoke(target, args) is IEnumerator routine && target is MonoBehaviour mb)
					mb.StartCoroutine(routine);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (Exception e) when (e is ArgumentException || e is FormatException || e is InvalidCastException || e is OverflowException)
			{
				Debug.LogException(e);
			}
		}

		internal static void ScheduleDestroy(Object obj)
		{
			if (obj)
				_doomed.Add(obj);
		}

		private static void DestroyDue()
		{
			while (_doomed.Count > 0)
			{
				Object obj = _doomed[0];
				_doomed.RemoveAt(0);
				DestroyNow(obj);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (!obj)
				return;
			switch (obj)
			{
				case GameObject go:
					DestroyGameObject(go);
					break;
				case Transform _:
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					break;
				case Component c:
					Sleep(c);
					if (c._awoken)
						CallMessage(c, "OnDestroy");
					c._destroyed = true;
					c._gameObject._components.Remove(c);
					break;
				default:
					obj._destroyed = true;
					break;
			}
		}

		// OnDisable for the active part, OnDestroy for all that woke, then the whole hierarchy tests null.
		private static void DestroyGameObject(GameObject go)
		{
			Transform[] all = go._transform.SelfAndDescendants().ToArray();
			foreach (Transform t in all)
				if (t._gameObject.activeInHierarchy)
					foreach (Component c in t._gameObject._components.ToArray())
						Sleep(c);
			foreach (Transform t in all)
				foreach (Component c in t._gameObject._components.ToArray())
					if (c._awoken && !c._destroyed)
						CallMessage(c, "OnDestroy");
			go._transform._parent?._children.Remove(go._transform);
			go._transform._parent = null;
			foreach (Transform t in all)
			{
				t._gameObject._destroyed = true;
				foreach (Component c in t._gameObject._components)
					c._destroyed = true;
			}
		}

		// Used by scene loads (the roots of unloaded scenes go at once) and Reset.
		internal static void DestroyRoots(Func<GameObject, bool> which)
		{
			foreach (GameObject go in LiveObjects().Where(g => g._transform._parent == null && which(g)).ToArray())
				DestroyGameObject(go);
		}

		// Prefab objects stay registered, so that Reset destroys them too.
		private static void Compact()
		{
			_objects.RemoveAll(g => g._destroyed);
			_behaviours.RemoveAll(b => b._destroyed || b._gameObject._asset);
			Physics.Colliders.RemoveAll(c => c._destroyed || c._gameObject._asset);
			Physics.Bodies.RemoveAll(c => c._destroyed || c._gameObject._asset);
			ParticleSystem.Systems.RemoveAll(c => c._destroyed || c._gameObject._asset);
		}
	}
}
