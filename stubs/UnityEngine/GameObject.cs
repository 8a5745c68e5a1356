// Stand-in of the Unity engine: GameObject (components, activation, tag/layer, Find), Component and Behaviour.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> components_ = new List<Component>();
		[NonSerialized] internal bool activeSelf_ = true;
		[NonSerialized] internal bool dontDestroy_;
		[NonSerialized] internal bool sceneRoot_;   // (roots only) part of the scene; false = a prefab template in limbo
		[NonSerialized] internal bool live_;        // active in the scene, Awake/OnEnable done
		[NonSerialized] readonly Transform transform_;
		[NonSerialized] string tag_ = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { Host.Attach(this); }

		// Not in the scene until Host.Attach (used for clones and prefab templates).
		internal GameObject(string name, bool limbo)
		{
			this.name = name;
			transform_ = new Transform();
			transform_.gameObject_ = this;
			components_.Add(transform_);
		}

		public Transform transform { get { return transform_; } }
		/// <summary>
		/// Any string is stored as the tag, and null becomes "Untagged". Unity rejects a tag that
		/// is not defined in the project's tag list.
		/// </summary>
		public string tag { get { return tag_; } set { tag_ = value ?? "Untagged"; } }
		/// <summary>
		/// Any integer is kept as the layer. Unity accepts only layers 0 to 31 and reports an error
		/// for any other value.
		/// </summary>
		public int layer { get; set; }
		public bool activeSelf { get { return activeSelf_; } }
		public bool activeInHierarchy
		{
			get { return activeSelf_ && (transform_.parent_ == null || transform_.parent_.gameObject_.activeInHierarchy); }
		}

		internal bool InScene { get { return transform_.root.gameObject_.sceneRoot_; } }

		public void SetActive(bool value)
		{
			if (activeSelf_ == value) return;
			activeSelf_ = value;
			Host.Refresh(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			Component c = AddComponentQuiet(type);
			if (live_ && c is MonoBehaviour mb) mb.Activate();
			return c;
		}

		internal Component AddComponentQuiet(Type type)
		{
			if (type == typeof(Transform) || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
				throw new ArgumentException("Can't add component of type " + type);
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObject_ = this;
			components_.Add(c);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components_)
				if (c is T t && !c.destroyed_) return t;
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components_)
				if (type.IsInstanceOfType(c) && !c.destroyed_) return c;
			return null;
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		/// <summary>This object and its descendants, depth first; inactive ones only when asked.</summary>
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			Collect(transform_, includeInactive, list);
			return list.ToArray();
		}

		static void Collect<T>(Transform t, bool includeInactive, List<T> list)
		{
			if (!includeInactive && !t.gameObject_.activeInHierarchy) return;
			foreach (Component c in t.gameObject_.components_)
				if (c is T x && !c.destroyed_) list.Add(x);
			foreach (Transform child in t.children_.ToArray())
				Collect(child, includeInactive, list);
		}

		// Legacy shortcuts of Unity 4.
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }

		public void SendMessage(string methodName) { Messages.Send(this, methodName, null, false, true); }
		public void SendMessage(string methodName, object value) { Messages.Send(this, methodName, value, true, true); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			Messages.Send(this, methodName, value, true, options == SendMessageOptions.RequireReceiver);
		}
		public void SendMessage(string methodName, SendMessageOptions options)
		{
			Messages.Send(this, methodName, null, false, options == SendMessageOptions.RequireReceiver);
		}

		/// <summary>An active object by name, or by slash path ("/root/child" from a root, "a/b" from any object named a).</summary>
		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			bool fromRoot = name[0] == '/';
			string path = fromRoot ? name.Substring(1) : name;
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			foreach (GameObject go in Host.AllObjects)
			{
				if (go.name != first || !go.activeInHierarchy) continue;
				if (fromRoot && go.transform_.parent_ != null) continue;
				if (slash < 0) return go;
				Transform t = go.transform_.Find(path.Substring(slash + 1));
				if (t != null && t.gameObject_.activeInHierarchy) return t.gameObject_;
			}
			return null;
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			// A tag that no object carries simply gives null here. Unity throws for a tag that is
			// not defined in the tag list.
			foreach (GameObject go in Host.AllObjects)
				if (go.tag_ == tag && go.activeInHierarchy) return go;
			return null;
		}
		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
	}

	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public class Component : Object
	{
		[NonSerialized] internal GameObject gameObject_;

		public GameObject gameObject { get { return gameObject_; } }
		public Transform transform { get { return gameObject_.transform; } }
		public override string name { get { return gameObject_.name; } set { gameObject_.name = value; } }
		public string tag { get { return gameObject_.tag; } set { gameObject_.tag = value; } }

		public T GetComponent<T>() { return gameObject_.GetComponent<T>(); }
		public Component GetComponent(Type type) { return gameObject_.GetComponent(type); }
		public T[] GetComponentsInChildren<T>() { return gameObject_.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject_.GetComponentsInChildren<T>(includeInactive); }

		public Collider collider { get { return gameObject_.collider; } }
		public Rigidbody rigidbody { get { return gameObject_.rigidbody; } }
		public Animation animation { get { return gameObject_.animation; } }
		public Renderer renderer { get { return gameObject_.renderer; } }
		public ParticleEmitter particleEmitter { get { return gameObject_.particleEmitter; } }

		public void SendMessage(string methodName) { gameObject_.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { gameObject_.SendMessage(methodName, value); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { gameObject_.SendMessage(methodName, value, options); }
	}

	public class Behaviour : Component
	{
		bool enabled_ = true;

		public bool enabled
		{
			get { return enabled_; }
			set
			{
				if (enabled_ == value) return;
				enabled_ = value;
				EnabledChanged();
			}
		}

		internal virtual void EnabledChanged() { }
	}
}
