// Stand-in of the Unity engine: a small physics step as far as the game uses it. Rigidbodies fall under
// gravity with drag; sphere/box overlap tests raise OnCollisionEnter once (the body then rests) and OnTriggerEnter.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
		FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
		FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
	}

	public class Rigidbody : Component
	{
		Vector3 velocity_;
		bool useGravity_ = true;
		float drag_;
		[NonSerialized] internal bool resting;   // stopped by a collision until something changes it

		public Vector3 velocity { get { return velocity_; } set { velocity_ = value; resting = false; } }
		public bool useGravity { get { return useGravity_; } set { useGravity_ = value; resting = false; } }
		public float drag { get { return drag_; } set { drag_ = value; } }
		public float mass { get; set; } = 1f;
		public RigidbodyConstraints constraints { get; set; }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		/// <summary>The Rigidbody on this object or the nearest parent.</summary>
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent_)
				{
					Rigidbody rb = t.gameObject_.GetComponent<Rigidbody>();
					if (rb) return rb;
				}
				return null;
			}
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
	}

	public class Collision
	{
		public Collider collider { get; internal set; }
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
		static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		internal static void Reset()
		{
			touching.Clear();
			gravity = new Vector3(0, -9.81f, 0);
		}

		internal static void Forget(Collider c) { touching.RemoveWhere(p => ReferenceEquals(p.Item1, c) || ReferenceEquals(p.Item2, c)); }

		// In fixed steps of at most 0.02 s, as the engine's fixed update, so a fall takes as long at any frame rate.
		internal static void Step(float dt)
		{
			// Frames are split into equal steps, where Unity runs exact fixed steps and carries
			// the rest over: 0.05 s gives ceil(2.5 - 0.001) = 3 steps of about 0.0167 s.
			for (int n = (int)Math.Ceiling(dt / 0.02f - 0.001f), i = 0; i < n; i++)
				StepOnce(dt / n);
		}

		static void StepOnce(float dt)
		{
			var colliders = new List<Collider>();
			var bodies = new List<Rigidbody>();
			foreach (GameObject go in Host.AllObjects)
			{
				if (!go.live_) continue;
				foreach (Component c in go.components_)
				{
					if (c is Collider col && col.enabled) colliders.Add(col);
					else if (c is Rigidbody rb) bodies.Add(rb);
				}
			}

			var moved = new Dictionary<Rigidbody, Vector3>();   // moved this step, with the position before
			foreach (Rigidbody rb in bodies)
			{
				if (rb.resting) continue;
				// No rotation is simulated, so the FreezeRotation flags do nothing, unlike in
				// Unity.
				Vector3 v = rb.velocity;
				if (rb.useGravity) v += gravity * dt;
				v *= Math.Max(0f, 1f - rb.drag * dt);
				RigidbodyConstraints k = rb.constraints;
				if ((k & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
				if ((k & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
				if ((k & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
				SetVelocity(rb, v);
				if (v.sqrMagnitude > 0f)
				{
					moved[rb] = rb.transform.position;
					rb.transform.position += v * dt;
				}
			}

			var now = new HashSet<(Collider, Collider)>();
			var owners = colliders.ConvertAll(c => c.attachedRigidbody);
			// Every pair is tested whatever its layers, unlike Unity, which skips pairs its layer
			// collision matrix disables.
			for (int i = 0; i < colliders.Count; i++)
			{
				for (int j = i + 1; j < colliders.Count; j++)
				{
					Rigidbody ra = owners[i], rb = owners[j];
					if ((ra == null && rb == null) || ReferenceEquals(ra, rb)) continue;
					Collider a = colliders[i], b = colliders[j];
					if (!a || !b || !a.enabled || !b.enabled) continue;
					if (!Overlap(a, b)) continue;
					now.Add((a, b));
					if (touching.Contains((a, b))) continue;
					// Only the Enter messages exist here; Unity also sends Stay and Exit messages,
					// which this stub never raises.
					if (a.isTrigger || b.isTrigger)
					{
						Send(a, "OnTriggerEnter", b);
						Send(b, "OnTriggerEnter", a);
					}
					else if ((ra != null && moved.ContainsKey(ra)) || (rb != null && moved.ContainsKey(rb)))
					{
						// Where Unity applies a contact response, each moving body here is put
						// back to first contact and stopped, whatever its mass.
						foreach (Rigidbody body in new[] { ra, rb })
						{
							if (body == null || !moved.ContainsKey(body)) continue;
							BackToContact(body, moved[body], a, b);
							SetVelocity(body, Vector3.zero);
							body.resting = true;
							moved.Remove(body);
						}
						Send(a, "OnCollisionEnter", new Collision { collider = b });
						Send(b, "OnCollisionEnter", new Collision { collider = a });
					}
					else now.Remove((a, b));   // resting contact seen first now: raise it when one of them moves
				}
			}
			touching.Clear();
			touching.UnionWith(now);
		}

		// Moves the body back along its step to where the two first touch.
		static void BackToContact(Rigidbody body, Vector3 from, Collider a, Collider b)
		{
			Transform t = body.transform;
			Vector3 to = t.position, lo = from, hi = to;
			t.position = from;
			bool clearBefore = !Overlap(a, b);
			if (clearBefore)
			{
				for (int i = 0; i < 10; i++)
				{
					Vector3 mid = (lo + hi) * 0.5f;
					t.position = mid;
					if (Overlap(a, b)) hi = mid; else lo = mid;
				}
			}
			t.position = clearBefore ? hi : to;
		}

		static void SetVelocity(Rigidbody rb, Vector3 v)
		{
			bool r = rb.resting;
			rb.velocity = v;
			rb.resting = r;
		}

		// To the collider's object and, when elsewhere, its rigidbody's object.
		static void Send(Collider c, string message, object arg)
		{
			if (!c) return;
			GameObject go = c.gameObject;
			Rigidbody rb = c.attachedRigidbody;
			foreach (GameObject target in new[] { go, rb != null && rb.gameObject != go ? rb.gameObject : null })
			{
				if (target == null || !target.live_) continue;
				foreach (Component comp in target.components_.ToArray())
					if (comp is MonoBehaviour mb && !mb.destroyed_) Messages.Call(mb, message, arg);
			}
		}

		static bool Overlap(Collider a, Collider b)
		{
			if (a is SphereCollider sa)
			{
				if (b is SphereCollider sb) return SphereSphere(sa, sb);
				if (b is BoxCollider bb) return SphereBox(sa, bb);
			}
			else if (a is BoxCollider ba)
			{
				if (b is SphereCollider sb) return SphereBox(sb, ba);
				if (b is BoxCollider bb) return BoxBox(ba, bb);
			}
			return false;
		}

		static void World(SphereCollider s, out Vector3 c, out float r)
		{
			Transform t = s.transform;
			Vector3 ls = t.lossyScale;
			c = t.TransformPoint(s.center);
			r = s.radius * Math.Max(Math.Abs(ls.x), Math.Max(Math.Abs(ls.y), Math.Abs(ls.z)));
		}

		static bool SphereSphere(SphereCollider a, SphereCollider b)
		{
			World(a, out Vector3 ca, out float ra);
			World(b, out Vector3 cb, out float rb);
			return (ca - cb).sqrMagnitude <= (ra + rb) * (ra + rb);
		}

		static bool SphereBox(SphereCollider s, BoxCollider b)
		{
			World(s, out Vector3 c, out float r);
			Transform t = b.transform;
			Vector3 local = t.InverseTransformPoint(c), min = b.center - b.size * 0.5f, max = b.center + b.size * 0.5f;
			var nearest = new Vector3(Mathf.Clamp(local.x, min.x, max.x), Mathf.Clamp(local.y, min.y, max.y), Mathf.Clamp(local.z, min.z, max.z));
			return (t.TransformPoint(nearest) - c).sqrMagnitude <= r * r;
		}

		// World-space bounds of both boxes.
		static bool BoxBox(BoxCollider a, BoxCollider b)
		{
			// As these are axis-aligned bounds, rotated boxes can count as touching where Unity's
			// exact oriented-box test finds a gap.
			Bounds(a, out Vector3 amin, out Vector3 amax);
			Bounds(b, out Vector3 bmin, out Vector3 bmax);
			return amin.x <= bmax.x && bmin.x <= amax.x && amin.y <= bmax.y && bmin.y <= amax.y && amin.z <= bmax.z && bmin.z <= amax.z;
		}

		static void Bounds(BoxCollider b, out Vector3 min, out Vector3 max)
		{
			min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			max = -min;
			for (int i = 0; i < 8; i++)
			{
				Vector3 h = b.size * 0.5f;
				Vector3 p = b.transform.TransformPoint(b.center + new Vector3((i & 1) != 0 ? h.x : -h.x, (i & 2) != 0 ? h.y : -h.y, (i & 4) != 0 ? h.z : -h.z));
				min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
				max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
			}
		}
	}
}
