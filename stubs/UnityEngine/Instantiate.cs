// Stand-in for the Unity engine: Instantiate's copy of a hierarchy, field by field as Unity serializes it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>
	/// Engine types (this assembly) copy all their instance fields; other types copy what Unity serializes:
	/// public fields without [NonSerialized] and others with [SerializeField], of serializable types. Arrays and
	/// lists become new collections, [Serializable] classes are copied deeply, and references to objects inside
	/// the copied hierarchy point at their copies.
	/// </summary>
	internal static class Cloner
	{
		private static readonly Assembly _engine = typeof(Object).Assembly;
		private static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();

		// original is a GameObject or a Component.
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? ((Component)original)._gameObject;
			var map = new Dictionary<Object, Object>();
			EngineHost.BeginBuild();
			try
			{
				GameObject root = CopyTree(source, map);
				foreach (KeyValuePair<Object, Object> pair in map.ToArray())
					if (pair.Key is Component c && !(c is Transform))
						CopyFields(c, pair.Value, c.GetType(), map, 0);
				root.name = source.name + "(Clone)";
				Transform t = root._transform, st = source._transform;
				t.position = position ?? st.position;
				t.rotation = rotation ?? st.rotation;
				return map[original];
			}
			finally
			{
				EngineHost.EndBuild();
			}
		}

		private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
		{
			var go = new GameObject(source.name) { tag = source.tag, layer = source.layer, hideFlags = source.hideFlags };
			go._activeSelf = source._activeSelf;
			Transform st = source._transform;
			Transform t = go._transform;
			t.localPosition = st.localPosition;
			t.localRotation = st.localRotation;
			t.localScale = st.localScale;
			CopyFields(st, t, st.GetType(), map, 0);
			map[source] = go;
			map[st] = t;
			foreach (Component c in source._components.ToArray())
			{
				if (c is Transform || c._destroyed)
					continue;
				Component copy = go.AddComponent(c.GetType());
				if (c is Behaviour b)
					((Behaviour)copy).enabled = b.enabled;
				map[c] = copy;
			}
			foreach (Transform child in st._children.ToArray())
			{
				Transform ct = CopyTree(child._gameObject, map)._transform;
				ct._parent = t;
				t._children.Add(ct);
			}
			return go;
		}

		// The engine's own bases keep their state in code, not in copied fields.
		private static bool IsCoreBase(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform);

		private static FieldInfo[] Fields(Type type)
		{
			if (_fields.TryGetValue(type, out FieldInfo[] found))
				return found;
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && !IsCoreBase(t); t = t.BaseType)
			{
				bool engine = t.Assembly == _engine;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute), false))
						continue;
					if (engine || !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType))
						list.Add(f);
				}
			}
			return _fields[type] = list.ToArray();
		}

		private static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			// An array or list whose elements are themselves arrays or lists counts as
			// serializable here, so such nested collections are copied. Unity does not serialize
			// them, so they are left out of its copy.
			if (t.IsArray)
				return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return Serializable(t.GetGenericArguments()[0]);
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsGenericType)
				return false;
			return t.Assembly == _engine || t.Assembly != typeof(object).Assembly && t.IsDefined(typeof(SerializableAttribute), false);
		}

		private static void CopyFields(object source, object target, Type type, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo f in Fields(type))
				f.SetValue(target, CopyValue(f.GetValue(source), map, depth));
		}

		private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			switch (value)
			{
				// A null field stays null in the copy in this stub. Unity's serializer gives a
				// field of a [Serializable] class a new instance instead of keeping it null.
				case null:
					return null;
				case Object o:
					return map.TryGetValue(o, out Object copy) ? copy : o;
				case string _:
				case Delegate _:
					return value;
				case Array a:
				{
					Type e = a.GetType().GetElementType();
					if (e.IsPrimitive || e.IsEnum || e.IsValueType && e.Assembly == _engine)
						return a.Clone();
					Array c = Array.CreateInstance(e, a.Length);
					for (int i = 0; i < a.Length; i++)
						c.SetValue(CopyValue(a.GetValue(i), map, depth), i);
					return c;
				}
			}
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || t.IsValueType && t.Assembly == _engine)
				return value;
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value)
					list.Add(CopyValue(item, map, depth));
				return list;
			}
			// Unity stops nesting serializable classes at depth 10.
			if (depth >= 10 || !Serializable(t))
				return value;
			object target = t.IsValueType ? value : t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
			CopyFields(value, target, t, map, depth + 1);
			return target;
		}
	}
}
