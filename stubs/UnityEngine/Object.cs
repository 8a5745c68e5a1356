// Stand-in of the Unity engine: UnityEngine.Object (Unity's null semantics for destroyed objects), Destroy,
// Instantiate (clones a GameObject hierarchy) and the object lookups; ScriptableObject and the attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		[NonSerialized] string name_;
		[NonSerialized] internal bool destroyed_;

		public virtual string name { get { return name_; } set { name_ = value; } }

		/// <summary>Alive: not null and not destroyed (Unity's `if (obj)`).</summary>
		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed_; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.destroyed_;
			bool bNull = ReferenceEquals(b, null) || b.destroyed_;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o is Object other ? this == other : (o == null && !this); }
		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		/// <summary>Destroyed at the end of the current frame (at once outside a frame), as Unity does.</summary>
		public static void Destroy(Object obj) { if (obj) Host.DestroyAtEndOfFrame(obj); }

		public static void DontDestroyOnLoad(Object obj)
		{
			GameObject go = obj as GameObject ?? (obj is Component c ? c.gameObject : null);
			if (go) go.transform.root.gameObject.dontDestroy_ = true;
		}

		/// <summary>The first component of the type on an active scene object, or null.</summary>
		public static Object FindObjectOfType(Type type)
		{
			foreach (GameObject go in Host.AllObjects)
			{
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.components_)
					if (type.IsInstanceOfType(c)) return c;
			}
			return null;
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			var list = new List<Object>();
			foreach (GameObject go in Host.AllObjects)
			{
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.components_)
					if (type.IsInstanceOfType(c)) list.Add(c);
			}
			return list.ToArray();
		}

		public static Object Instantiate(Object original)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			if (original is GameObject go) return Cloner.CloneHierarchy(go, null);
			if (original is Component comp)
			{
				var map = new Dictionary<Object, Object>();
				Cloner.CloneHierarchy(comp.gameObject, map);
				return map[comp];
			}
			// Anything that is neither a GameObject nor a component, such as a ScriptableObject,
			// is copied with MemberwiseClone, which is shallow: arrays, lists and other reference
			// fields stay shared with the original, whereas Unity's Instantiate copies them
			// through serialization.
			Object copy = (Object)original.MemberwiseClone();
			copy.name_ = original.name_ + "(Clone)";
			return copy;
		}
	}

	/// <summary>Copies a GameObject hierarchy as Unity's Instantiate does.</summary>
	static class Cloner
	{
		public static GameObject CloneHierarchy(GameObject src, Dictionary<Object, Object> map)
		{
			map = map ?? new Dictionary<Object, Object>();
			Transform st = src.transform;
			GameObject root = Shell(src, map, null);
			root.name = src.name + "(Clone)";
			root.transform.localPosition = st.position;
			root.transform.localRotation = st.rotation;
			root.transform.localScale = st.localScale;
			foreach (var pair in new List<KeyValuePair<Object, Object>>(map))
				if (pair.Key is Component sc && !(sc is Transform))
					CopyFields(sc, (Component)pair.Value, map);
			Host.Attach(root);
			return root;
		}

		// Creates the objects and empty components, recording them in the map.
		static GameObject Shell(GameObject src, Dictionary<Object, Object> map, Transform parent)
		{
			var go = new GameObject(src.name, true);
			go.tag = src.tag;
			go.layer = src.layer;
			go.activeSelf_ = src.activeSelf_;
			map[src] = go;
			Transform t = go.transform, s = src.transform;
			map[s] = t;
			if (parent != null) t.AttachTo(parent);
			t.localPosition = s.localPosition;
			t.localRotation = s.localRotation;
			t.localScale = s.localScale;
			foreach (Component c in src.components_)
			{
				if (c is Transform) continue;
				Component n = go.AddComponentQuiet(c.GetType());
				map[c] = n;
			}
			foreach (Transform child in s.children_)
				Shell(child.gameObject, map, t);
			return go;
		}

		static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

		static List<FieldInfo> Fields(Type type)
		{
			lock (fieldCache)
			{
				if (fieldCache.TryGetValue(type, out var list)) return list;
				list = new List<FieldInfo>();
				for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (Serialized(f)) list.Add(f);
				fieldCache[type] = list;
				return list;
			}
		}

		// What Unity copies: every field of its own components; public or [SerializeField] fields of scripts.
		static bool Serialized(FieldInfo f)
		{
			if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsLiteral || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
			if (f.DeclaringType.Namespace == "UnityEngine") return true;
			return (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly;
		}

		static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in Fields(src.GetType()))
			{
				object v = f.GetValue(src);
				if (Convert(ref v, map, 0)) f.SetValue(dst, v);
			}
		}

		// Converts one value for the copy; false = leave the copy's own value (not something Unity copies).
		static bool Convert(ref object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null || v is string || v.GetType().IsValueType) return true;
			if (v is Object o)
			{
				if (map.TryGetValue(o, out Object m)) v = m;
				return true;
			}
			if (depth > 8) return false;
			Type type = v.GetType();
			if (v is Array arr)
			{
				Array copy = Array.CreateInstance(type.GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++)
				{
					object e = arr.GetValue(i);
					if (Convert(ref e, map, depth + 1)) copy.SetValue(e, i);
				}
				v = copy;
				return true;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)v)
				{
					object e = item;
					if (!Convert(ref e, map, depth + 1)) e = item;
					list.Add(e);
				}
				v = list;
				return true;
			}
			if (type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type)
				&& !(type.Namespace ?? "").StartsWith("System"))
			{
				object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(type, true)
					: System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
				foreach (FieldInfo f in Fields(type))
				{
					object e = f.GetValue(v);
					if (Convert(ref e, map, depth + 1)) f.SetValue(copy, e);
				}
				v = copy;
				return true;
			}
			return false;
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			// No Awake or OnEnable message is sent to the new instance here, while Unity's
			// CreateInstance calls both.
			T o = (T)Activator.CreateInstance(typeof(T), true);
			o.name = "";
			return o;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }
}
