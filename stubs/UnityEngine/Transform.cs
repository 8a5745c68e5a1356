// Stand-in of the Unity engine: Transform, the object tree with local and world position/rotation/scale and
// child lookup by name or slash path.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World = 0, Self = 1 }

	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform parent_;
		[NonSerialized] internal readonly List<Transform> children_ = new List<Transform>();
		Vector3 localPosition_;
		Quaternion localRotation_ = Quaternion.identity;
		Vector3 localScale_ = Vector3.one;

		internal Transform() { }

		public Vector3 localPosition { get { return localPosition_; } set { localPosition_ = value; } }
		public Quaternion localRotation { get { return localRotation_; } set { localRotation_ = value; } }
		public Vector3 localScale { get { return localScale_; } set { localScale_ = value; } }
		public Vector3 localEulerAngles { get { return localRotation_.eulerAngles; } set { localRotation_ = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return parent_ != null ? parent_.TransformPoint(localPosition_) : localPosition_; }
			set { localPosition_ = parent_ != null ? parent_.InverseTransformPoint(value) : value; }
		}
		public Quaternion rotation
		{
			get { return parent_ != null ? parent_.rotation * localRotation_ : localRotation_; }
			set { localRotation_ = parent_ != null ? Quaternion.Inverse(parent_.rotation) * value : value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale
		{
			get { return parent_ != null ? Vector3.Scale(parent_.lossyScale, localScale_) : localScale_; }
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 r = localRotation_ * Vector3.Scale(localScale_, p) + localPosition_;
			return parent_ != null ? parent_.TransformPoint(r) : r;
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 lp = parent_ != null ? parent_.InverseTransformPoint(p) : p;
			return Div(Quaternion.Inverse(localRotation_) * (lp - localPosition_), localScale_);
		}

		static Vector3 Div(Vector3 a, Vector3 b)
		{
			return new Vector3(b.x != 0 ? a.x / b.x : 0, b.y != 0 ? a.y / b.y : 0, b.z != 0 ? a.z / b.z : 0);
		}

		public void Rotate(Vector3 eulerAngles) { Rotate(eulerAngles, Space.Self); }
		public void Rotate(Vector3 eulerAngles, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulerAngles);
			if (relativeTo == Space.Self) localRotation_ = localRotation_ * q;
			else rotation = q * rotation;
		}

		public Transform root
		{
			get { Transform t = this; while (t.parent_ != null) t = t.parent_; return t; }
		}

		/// <summary>Setting it keeps the world position, rotation and scale, as in Unity.</summary>
		public Transform parent { get { return parent_; } set { SetParent(value, true); } }

		/// <summary>
		/// SetParent is private in this stub and reached only through the parent setter, unlike
		/// Unity, where Transform.SetParent(parent, worldPositionStays) is public and can also keep
		/// the local values.
		/// </summary>
		void SetParent(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, parent_)) return;
			for (Transform t = p; t != null; t = t.parent_)
				if (ReferenceEquals(t, this)) { Debug.LogError("Can't make " + name + " a child of itself"); return; }
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			bool inScene = gameObject_.InScene;
			Detach();
			if (p != null) AttachTo(p);
			else
			{
				gameObject_.sceneRoot_ = inScene;
				if (inScene) Host.AddRoot(gameObject_);
			}
			if (worldPositionStays)
			{
				position = wp;
				rotation = wr;
				localScale_ = p != null ? Div(ws, p.lossyScale) : ws;
			}
			Host.Refresh(gameObject_);
		}

		// Raw tree edits, no lifecycle.
		internal void AttachTo(Transform p)
		{
			parent_ = p;
			p.children_.Add(this);
		}
		internal void Detach()
		{
			if (parent_ != null) parent_.children_.Remove(this);
			else Host.RemoveRoot(gameObject_);
			parent_ = null;
		}

		public int childCount { get { return children_.Count; } }
		public Transform GetChild(int index) { return children_[index]; }

		/// <summary>A child by name, or a descendant by slash path ("icon/pick"); inactive ones included. Null if none.</summary>
		public Transform Find(string path)
		{
			Transform cur = this;
			foreach (string part in path.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform next = null;
				foreach (Transform c in cur.children_)
					if (c.gameObject_.name == part) { next = c; break; }
				if (next == null) return null;
				cur = next;
			}
			return cur;
		}
		public Transform FindChild(string path) { return Find(path); }

		public IEnumerator GetEnumerator() { return children_.ToArray().GetEnumerator(); }
	}
}
