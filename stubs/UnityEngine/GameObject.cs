// Stand-in for the Unity engine: GameObject with its components, activation, Find and messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal bool _activeSelf = true;
		// A prefab asset: kept out of the scene, never awoken or updated, only copied.
		internal bool _asset;
		internal int _scene;
		internal Transform _transform;

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			_scene = SceneManagement.SceneManager.CurrentHandle;
			_transform = new Transform();
			Attach(_transform);
			EngineHost.Register(this);
			foreach (Type t in components)
				AddComponent(t);
		}

		public Transform transform => _transform;
		public GameObject gameObject => this;
		/// <summary>
		/// Any string is accepted as a tag in this stub, unlike Unity, which throws when the tag is
		/// not defined in the project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any integer is stored as the layer in this stub, unlike Unity, which reports an error
		/// for a layer outside 0 to 31.
		/// </summary>
		public int layer { get; set; }
		public bool activeSelf => _activeSelf;
		public bool activeInHierarchy => _activeSelf && (_transform._parent == null || _transform._parent._gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (_activeSelf == value)
				return;
			bool was = activeInHierarchy;
			_activeSelf = value;
			if (was != activeInHierarchy)
				EngineHost.ActiveChanged(this, !was);
		}

		internal void Attach(Component c)
		{
			c._gameObject = this;
			_components.Add(c);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			EngineHost.ComponentAdded(c);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in _components)
				if (!c._destroyed && c is T found)
					return found;
			return default;
		}

		public T[] GetComponents<T>() => Find(typeof(T), false, 0).Cast<T>().ToArray();
		public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)Find(typeof(T), includeInactive, 1).FirstOrDefault();
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => Find(type, includeInactive, 1).ToArray();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Find(typeof(T), includeInactive, 1).Cast<T>().ToArray();
		public T GetComponentInParent<T>(bool includeInactive = false) => (T)(object)Find(typeof(T), includeInactive, -1).FirstOrDefault();

		// direction 0: this object only; 1: this and its children depth first; -1: this and its parents.
		private IEnumerable<Component> Find(Type type, bool includeInactive, int direction)
		{
			IEnumerable<GameObject> objects = direction == 0 ? new[] { this }
				: direction > 0 ? _transform.SelfAndDescendants().Select(t => t._gameObject)
				: Ancestors();
			foreach (GameObject go in objects)
			{
				if (direction != 0 && !includeInactive && !go.activeInHierarchy)
					continue;
				foreach (Component c in go._components.ToArray())
					if (!c._destroyed && type.IsInstanceOfType(c))
						yield return c;
			}
		}

		private IEnumerable<GameObject> Ancestors()
		{
			for (Transform t = _transform; t != null; t = t._parent)
				yield return t._gameObject;
		}

		public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options) => Send(new[] { this }, methodName, value, options);

		public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
		public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			Send(_transform.SelfAndDescendants().Select(t => t._gameObject).Where(g => g.activeInHierarchy).ToArray(), methodName, parameter, options);
		}

		private static void Send(GameObject[] targets, string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (GameObject go in targets)
				foreach (Component c in go._components.ToArray())
					if (c is MonoBehaviour mb && !mb._destroyed)
						received |= EngineHost.CallMessage(mb, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// Active objects only; "a/b" names a child b of an object a, and a leading '/' asks a to be a root.
		public static GameObject Find(string name)
		{
			string[] path = name.Split('/', StringSplitOptions.RemoveEmptyEntries);
			foreach (GameObject go in EngineHost.LiveObjects())
			{
				if (path.Length == 0 || go.name != path[path.Length - 1] || !go.activeInHierarchy)
					continue;
				Transform t = go._transform;
				bool match = true;
				for (int i = path.Length - 2; match && i >= 0; i--)
				{
					t = t._parent;
					match = t != null && t.name == path[i];
				}
				if (match && (!name.StartsWith("/") || t._parent == null))
					return go;
			}
			return null;
		}
	}
}
