// Stand-in for the Unity engine: the base object with Unity's null rules, Instantiate, Destroy and the Find calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		HideInHierarchy = 1,
		HideAndDontSave = 61
	}

	public class Object
	{
		private static int _nextId;
		private readonly int _instanceId = ++_nextId;
		private string _name = "";
		internal bool _destroyed;

		/// <summary>
		/// Reading the name of a destroyed object still returns its old name in this stub, unlike
		/// Unity, which throws a MissingReferenceException.
		/// </summary>
		public virtual string name
		{
			get => _name;
			set => _name = value;
		}

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() => _instanceId;

		public override string ToString() => _destroyed ? "null" : name + " (" + GetType().FullName + ")";
		public override int GetHashCode() => _instanceId;
		public override bool Equals(object other) => other is Object o ? this == o : other == null && _destroyed;

		private static bool IsNull(Object o) => (object)o == null || o._destroyed;

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);

		public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, position, rotation);

		public static void Destroy(Object obj) => EngineHost.ScheduleDestroy(obj);
		public static void DestroyImmediate(Object obj) => EngineHost.DestroyNow(obj);

		public static void DontDestroyOnLoad(Object target)
		{
			// This stub takes a child object or a component on one and keeps its whole root. Unity
			// only accepts root objects and their components, and gives a warning for any other.
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null)
				go.transform.root.gameObject._scene = SceneManagement.SceneManager.DontDestroyHandle;
		}

		public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject go in EngineHost.LiveObjects())
			{
				if (!go.activeInHierarchy)
					continue;
				if (type.IsInstanceOfType(go))
					found.Add(go);
				foreach (Component c in go._components)
					if (!c._destroyed && type.IsInstanceOfType(c))
						found.Add(c);
			}
			return found.ToArray();
		}
	}

	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			EngineHost.CallMessage(so, "Awake");
			EngineHost.CallMessage(so, "OnEnable");
			return so;
		}

		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
	}
}
