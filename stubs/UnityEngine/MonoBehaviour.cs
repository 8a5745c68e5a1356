// Stand-in of the Unity engine: MonoBehaviour (life cycle, coroutines, Invoke), message calls by name
// (SendMessage) and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken_, onEnabled_, started_;

		internal void Activate()
		{
			if (!awoken_)
			{
				awoken_ = true;
				Messages.Call(this, "Awake");
			}
			if (enabled && !onEnabled_ && !destroyed_ && gameObject_.live_)
			{
				onEnabled_ = true;
				Messages.Call(this, "OnEnable");
			}
		}

		internal void Deactivate()
		{
			if (onEnabled_)
			{
				onEnabled_ = false;
				Messages.Call(this, "OnDisable");
			}
			Host.StopCoroutines(this, null);
		}

		internal override void EnabledChanged()
		{
			if (gameObject_ == null || !gameObject_.live_ || destroyed_) return;
			if (enabled && awoken_ && !onEnabled_) { onEnabled_ = true; Messages.Call(this, "OnEnable"); }
			else if (!enabled && onEnabled_) { onEnabled_ = false; Messages.Call(this, "OnDisable"); }
		}

		/// <summary>Runs the routine up to its first yield now, then from the frame loop, as Unity does.</summary>
		public Coroutine StartCoroutine(IEnumerator routine) { return StartCoroutine(routine, null); }

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Messages.Pick(GetType(), methodName, value, true);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null);
			return StartCoroutine(routine, methodName);
		}

		Coroutine StartCoroutine(IEnumerator routine, string methodName)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (gameObject_ == null || !gameObject_.activeInHierarchy || destroyed_)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + (gameObject_ != null ? gameObject_.name : "") + "' is inactive!");
				return null;
			}
			var co = new Coroutine(this, routine, methodName);
			Host.AddCoroutine(co);
			co.Step();
			return co;
		}

		public void StopCoroutine(string methodName) { Host.StopCoroutines(this, methodName); }

		/// <summary>Calls the method by name after the delay, in scaled time.</summary>
		public void Invoke(string methodName, float time) { Host.AddInvoke(this, methodName, time); }
	}

	/// <summary>Finds and calls message methods (private ones and base classes' included).</summary>
	static class Messages
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();
		static readonly object[] NoArgs = new object[0];

		internal static MethodInfo[] All(Type type, string name)
		{
			lock (cache)
			{
				if (cache.TryGetValue((type, name), out var found)) return found;
				var list = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(Flags))
						if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) list.Add(m);
				found = list.ToArray();
				cache[(type, name)] = found;
				return found;
			}
		}

		/// <summary>The overload to call: one taking the value, else a parameterless one (as Unity's SendMessage).</summary>
		internal static MethodInfo Pick(Type type, string name, object value, bool hasValue)
		{
			MethodInfo none = null;
			foreach (MethodInfo m in All(type, name))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0) { if (none == null) none = m; continue; }
				if (!hasValue) continue;
				Type pt = ps[0].ParameterType;
				if (value == null ? !pt.IsValueType : pt.IsInstanceOfType(value)) return m;
			}
			return none;
		}

		/// <summary>A life-cycle message (Awake, Start, Update...): parameterless, IEnumerator result started.</summary>
		internal static void Call(MonoBehaviour mb, string name)
		{
			MethodInfo m = null;
			foreach (MethodInfo x in All(mb.GetType(), name))
				if (x.GetParameters().Length == 0) { m = x; break; }
			if (m != null) Invoke(mb, m, NoArgs);
		}

		internal static bool Has(MonoBehaviour mb, string name)
		{
			foreach (MethodInfo x in All(mb.GetType(), name))
				if (x.GetParameters().Length == 0) return true;
			return false;
		}

		/// <summary>A message with one argument (collisions and triggers).</summary>
		internal static void Call(MonoBehaviour mb, string name, object arg)
		{
			MethodInfo m = Pick(mb.GetType(), name, arg, true);
			if (m != null) Invoke(mb, m, m.GetParameters().Length == 1 ? new[] { arg } : NoArgs);
		}

		static void Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
		{
			object result;
			try { result = m.Invoke(mb, args); }
			catch (TargetInvocationException e) { Host.LogException(e.InnerException ?? e); return; }
			if (result is IEnumerator routine && mb) mb.StartCoroutine(routine);
		}

		/// <summary>SendMessage: every behaviour of the object that has the method. False if none had it.</summary>
		internal static bool Send(GameObject go, string name, object value, bool hasValue, bool requireReceiver)
		{
			bool any = false;
			if (go)
			{
				foreach (Component c in go.components_.ToArray())
				{
					if (!(c is MonoBehaviour mb) || c.destroyed_) continue;
					MethodInfo m = Pick(mb.GetType(), name, value, hasValue);
					if (m == null) continue;
					any = true;
					Invoke(mb, m, m.GetParameters().Length == 1 ? new[] { value } : NoArgs);
				}
			}
			// With a required receiver and none found, this stub writes a plain Debug.Log line,
			// where Unity logs it as an error.
			if (!any && requireReceiver)
				Debug.Log("SendMessage " + name + " has no receiver!" + (go ? " (" + go.name + ")" : ""));
			return any;
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}

	/// <summary>A running coroutine; yielding it waits until it ends.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { Frame, Seconds, EndOfFrame, FixedUpdate, Routine, Async }

		internal readonly MonoBehaviour owner;
		internal readonly string methodName;
		readonly IEnumerator routine;
		internal bool done;
		internal Wait wait;
		internal int waitFrame;         // frame of the yield (Frame/Seconds/Async/FixedUpdate resume in a later frame)
		internal double resumeTime;      // Seconds: Time.time to reach
		internal Coroutine inner;        // Routine
		internal Func<bool> ready;       // Async (AsyncOperation, WWW)
		bool running;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner;
			this.routine = routine;
			this.methodName = methodName;
		}

		internal void Stop()
		{
			if (done) return;
			done = true;
			Host.CoroutineEnded(this);
		}

		internal void Step()
		{
			if (done || running) return;
			running = true;
			bool more;
			try { more = routine.MoveNext(); }
			catch (Exception e) { Host.LogException(e); more = false; }
			finally { running = false; }
			if (done) return;
			if (!more) { Stop(); return; }
			SetWait(routine.Current);
		}

		void SetWait(object y)
		{
			waitFrame = Time.frameCount;
			inner = null;
			ready = null;
			switch (y)
			{
				case WaitForSeconds w:
					wait = Wait.Seconds;
					resumeTime = Time.timeD + w.seconds;
					break;
				case WaitForEndOfFrame _:
					wait = Wait.EndOfFrame;
					waitFrame = Host.InFrame && !Host.InEndOfFrame ? Time.frameCount : Time.frameCount + 1;
					break;
				case WaitForFixedUpdate _:
					wait = Wait.FixedUpdate;
					break;
				case Coroutine c:
					wait = Wait.Routine;
					inner = c;
					break;
				case AsyncOperation op:
					wait = Wait.Async;
					ready = () => op.isDone;
					break;
				case WWW www:
					wait = Wait.Async;
					ready = () => www.isDone;
					break;
				case IEnumerator nested:
					wait = Wait.Routine;
					inner = owner.StartCoroutine(nested);
					if (inner == null) wait = Wait.Frame;
					break;
				default:
					wait = Wait.Frame;
					break;
			}
		}
	}
}
