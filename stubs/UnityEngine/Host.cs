// Stand-in of the Unity engine: the host's side (frame loop, scene table, life cycle bookkeeping) and Time.
// Host is the stand-in's own API for the player and the tests; it has no Unity counterpart.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Host
	{
		static readonly List<GameObject> roots = new List<GameObject>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<(MonoBehaviour mb, string name, double time)> invokes = new List<(MonoBehaviour, string, double)>();
		static readonly List<Object> endOfFrameDestroys = new List<Object>();
		static readonly List<(string name, bool additive, AsyncOperation op)> loads = new List<(string, bool, AsyncOperation)>();
		static readonly HashSet<KeyCode> keysPending = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		static int suspend;   // > 0 while a scene builder runs: Awake/OnEnable wait until it returns
		static bool quitSent;
		static string dataPath, resourcesPath;

		internal static bool InFrame { get; private set; }
		internal static bool InEndOfFrame { get; private set; }

		/// <summary>Set by Application.Quit; the player stops when it sees it.</summary>
		public static bool QuitRequested { get; internal set; }

		/// <summary>Exceptions thrown by game code inside callbacks, logged and swallowed as Unity does.</summary>
		public static readonly List<Exception> Errors = new List<Exception>();

		public static string DataPath
		{
			get
			{
				if (dataPath == null) DataPath = Path.Combine(Directory.GetCurrentDirectory(), "data");
				return dataPath;
			}
			set
			{
				dataPath = Path.GetFullPath(value);
				Directory.CreateDirectory(dataPath);
			}
		}

		public static string ResourcesPath
		{
			get { return resourcesPath ?? Path.Combine(AppContext.BaseDirectory, "Resources"); }
			set { resourcesPath = value; Resources.ClearCache(); }
		}

		/// <summary>The builder that Application.LoadLevel(name) calls after clearing the scene.</summary>
		public static void RegisterScene(string name, Action build) { scenes[name] = build; }

		/// <summary>Input.GetKeyDown(key) is true during the next Frame only.</summary>
		public static void PressKey(KeyCode key) { keysPending.Add(key); }

		/// <summary>Scene objects, roots then children depth first, inactive ones included.</summary>
		public static IEnumerable<GameObject> AllObjects
		{
			get
			{
				var list = new List<GameObject>();
				foreach (GameObject r in roots.ToArray()) AddTree(r, list);
				return list;
			}
		}

		internal static List<GameObject> Subtree(GameObject go)
		{
			var list = new List<GameObject>();
			AddTree(go, list);
			return list;
		}

		static void AddTree(GameObject go, List<GameObject> list)
		{
			if (go.destroyed_) return;
			list.Add(go);
			foreach (Transform c in go.transform.children_.ToArray()) AddTree(c.gameObject_, list);
		}

		/// <summary>One frame: Start, physics, Update, Invoke, coroutines, end of frame, destroys, scene loads.</summary>
		public static void Frame(float deltaTime)
		{
			if (InFrame) throw new InvalidOperationException("Host.Frame is not re-entrant");
			InFrame = true;
			keysDown.Clear();
			keysDown.UnionWith(keysPending);
			keysPending.Clear();
			Time.Advance(deltaTime);
			try
			{
				RunStarts();
				Physics.Step(Time.deltaTime);
				ResumeCoroutines(Coroutine.Wait.FixedUpdate);
				foreach (MonoBehaviour mb in Running()) if (Updatable(mb)) Messages.Call(mb, "Update");
				RunInvokes();
				ResumeCoroutines(Coroutine.Wait.Frame);
				InEndOfFrame = true;
				ResumeCoroutines(Coroutine.Wait.EndOfFrame);
				EndOfFrame();
			}
			finally
			{
				InFrame = false;
				InEndOfFrame = false;
				keysDown.Clear();
			}
		}

		static bool Updatable(MonoBehaviour mb)
		{
			return mb.started_ && mb.enabled && !mb.destroyed_ && mb.gameObject_.live_;
		}

		// Enabled behaviours of live objects, in tree order.
		static List<MonoBehaviour> Running()
		{
			var list = new List<MonoBehaviour>();
			foreach (GameObject go in AllObjects)
			{
				if (!go.live_) continue;
				foreach (Component c in go.components_)
					if (c is MonoBehaviour mb && mb.enabled) list.Add(mb);
			}
			return list;
		}

		static void RunStarts()
		{
			foreach (MonoBehaviour mb in Running())
			{
				if (mb.started_ || !mb.awoken_ || !mb.enabled || mb.destroyed_ || !mb.gameObject_.live_) continue;
				mb.started_ = true;
				Messages.Call(mb, "Start");
			}
		}

		static void RunInvokes()
		{
			foreach (var inv in invokes.ToArray())
			{
				if (inv.time > Time.timeD + 1e-6 || !invokes.Remove(inv)) continue;
				if (!inv.mb) continue;
				CallByName(inv.mb, inv.name);
			}
		}

		static void CallByName(MonoBehaviour mb, string name)
		{
			if (Messages.Has(mb, name)) Messages.Call(mb, name);
			else Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + name + " couldn't be called.");
		}

		static void ResumeCoroutines(Coroutine.Wait phase)
		{
			int frame = Time.frameCount;
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done) continue;
				bool go = false;
				switch (phase)
				{
					case Coroutine.Wait.FixedUpdate:
						go = c.wait == Coroutine.Wait.FixedUpdate && c.waitFrame < frame;
						break;
					case Coroutine.Wait.EndOfFrame:
						go = c.wait == Coroutine.Wait.EndOfFrame && c.waitFrame <= frame;
						break;
					default:
						switch (c.wait)
						{
							case Coroutine.Wait.Frame: go = c.waitFrame < frame; break;
							case Coroutine.Wait.Seconds: go = c.waitFrame < frame && Time.timeD >= c.resumeTime - 1e-6; break;
							case Coroutine.Wait.Async: go = c.waitFrame < frame && c.ready(); break;
							case Coroutine.Wait.Routine: go = c.inner.done; break;
						}
						break;
				}
				if (go) c.Step();
			}
			coroutines.RemoveAll(c => c.done);
		}

		internal static void AddCoroutine(Coroutine c) { coroutines.Add(c); }

		internal static void CoroutineEnded(Coroutine ended)
		{
			// A routine waiting on this one goes on at once, as in Unity.
			foreach (Coroutine c in coroutines.ToArray())
				if (!c.done && c.wait == Coroutine.Wait.Routine && ReferenceEquals(c.inner, ended)) c.Step();
		}

		internal static void StopCoroutines(MonoBehaviour mb, string methodName)
		{
			var stopped = coroutines.FindAll(c => !c.done && ReferenceEquals(c.owner, mb) && (methodName == null || c.methodName == methodName));
			foreach (Coroutine c in stopped) c.done = true;
			foreach (Coroutine c in stopped) CoroutineEnded(c);
		}

		internal static void AddInvoke(MonoBehaviour mb, string name, float delay) { invokes.Add((mb, name, Time.timeD + delay)); }
		internal static void CancelInvokes(MonoBehaviour mb, string name)
		{
			invokes.RemoveAll(i => ReferenceEquals(i.mb, mb) && (name == null || i.name == name));
		}

		static void EndOfFrame()
		{
			while (endOfFrameDestroys.Count > 0)
			{
				Object[] list = endOfFrameDestroys.ToArray();
				endOfFrameDestroys.Clear();
				foreach (Object o in list) DestroyNow(o);
			}
			while (loads.Count > 0)
			{
				var l = loads[0];
				loads.RemoveAt(0);
				DoLoad(l.name, l.additive, l.op);
			}
			if (QuitRequested && !quitSent) SendQuit();
		}

		// ---- tree and life cycle ----

		/// <summary>Puts a new root object into the scene and runs Awake/OnEnable if it is active.</summary>
		internal static void Attach(GameObject go)
		{
			go.sceneRoot_ = true;
			AddRoot(go);
			Refresh(go);
		}

		internal static void AddRoot(GameObject go) { if (!roots.Contains(go)) roots.Add(go); }
		internal static void RemoveRoot(GameObject go) { roots.Remove(go); }

		/// <summary>Brings the life cycle of the object and its children in line with their activity.</summary>
		internal static void Refresh(GameObject go)
		{
			if (suspend > 0 || go.destroyed_) return;
			bool now = go.InScene && go.activeInHierarchy;
			if (now != go.live_)
			{
				go.live_ = now;
				foreach (Component c in go.components_.ToArray())
				{
					if (go.live_ != now) break;
					if (c is MonoBehaviour mb && !mb.destroyed_)
					{
						if (now) mb.Activate(); else mb.Deactivate();
					}
				}
			}
			foreach (Transform child in go.transform.children_.ToArray()) Refresh(child.gameObject_);
		}

		internal static void DestroyAtEndOfFrame(Object obj)
		{
			// Outside Host.Frame this destroys the object at once. Unity always holds a Destroy
			// back until after the current frame's update loop.
			if (InFrame) { if (!endOfFrameDestroys.Contains(obj)) endOfFrameDestroys.Add(obj); }
			else DestroyNow(obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (!obj) return;
			if (obj is GameObject go)
			{
				List<GameObject> tree = Subtree(go);
				foreach (GameObject g in tree)
				{
					if (!g.live_) continue;
					g.live_ = false;
					foreach (Component c in g.components_.ToArray())
						if (c is MonoBehaviour mb) mb.Deactivate();
				}
				foreach (GameObject g in tree)
					foreach (Component c in g.components_.ToArray())
						if (c is MonoBehaviour mb && mb.awoken_) Messages.Call(mb, "OnDestroy");
				go.transform.Detach();
				foreach (GameObject g in tree)
				{
					foreach (Component c in g.components_) Forget(c);
					g.destroyed_ = true;
				}
			}
			else if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not allowed.");
			}
			else if (obj is Component comp)
			{
				if (comp is MonoBehaviour mb)
				{
					mb.Deactivate();
					if (mb.awoken_) Messages.Call(mb, "OnDestroy");
				}
				comp.gameObject_.components_.Remove(comp);
				Forget(comp);
			}
			else obj.destroyed_ = true;
		}

		static void Forget(Component c)
		{
			c.destroyed_ = true;
			if (c is MonoBehaviour mb)
			{
				StopCoroutines(mb, null);
				CancelInvokes(mb, null);
			}
			if (c is Collider col) Physics.Forget(col);
		}

		// ---- scenes ----

		internal static AsyncOperation Load(string name, bool additive)
		{
			if (!scenes.ContainsKey(name))
			{
				Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been registered (Host.RegisterScene).");
				return null;
			}
			var op = new AsyncOperation();
			if (InFrame || additive) loads.Add((name, additive, op));
			else DoLoad(name, false, op);
			return op;
		}

		static void DoLoad(string name, bool additive, AsyncOperation op)
		{
			if (!additive)
			{
				foreach (GameObject r in roots.ToArray())
					if (!r.dontDestroy_) DestroyNow(r);
			}
			suspend++;
			try { scenes[name](); }
			catch (Exception e) { LogException(e); }
			finally { suspend--; }
			if (suspend == 0)
				foreach (GameObject r in roots.ToArray()) Refresh(r);
			op.isDone = true;
		}

		// ---- quitting and reset ----

		internal static void RequestQuit()
		{
			QuitRequested = true;
			if (!InFrame && !quitSent) SendQuit();
		}

		static void SendQuit()
		{
			quitSent = true;
			foreach (GameObject go in AllObjects)
				if (go.live_)
					foreach (Component c in go.components_.ToArray())
						if (c is MonoBehaviour mb && !mb.destroyed_) Messages.Call(mb, "OnApplicationQuit");
		}

		/// <summary>OnApplicationQuit, then destroys every object and clears all state (for tests).</summary>
		public static void Reset()
		{
			if (!quitSent) SendQuit();
			// No routine resumes while the old scene is torn down (one could make objects that outlive it).
			foreach (Coroutine c in coroutines) c.done = true;
			foreach (GameObject r in roots.ToArray()) DestroyNow(r);
			roots.Clear();
			scenes.Clear();
			coroutines.Clear();
			invokes.Clear();
			endOfFrameDestroys.Clear();
			loads.Clear();
			keysPending.Clear();
			keysDown.Clear();
			suspend = 0;
			quitSent = false;
			QuitRequested = false;
			Errors.Clear();
			Time.Reset();
			Resources.ClearCache();
			Physics.Reset();
			Application.targetFrameRate = -1;
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		}

		internal static void LogException(Exception e)
		{
			Errors.Add(e);
			Console.WriteLine("Exception: " + e);
		}
	}

	public static class Time
	{
		/// <summary>
		/// Real time moves only by the dt passed to each Frame. So realtimeSinceStartup stays fixed
		/// between frames and does not follow the wall clock. Unity's version reads the system
		/// clock on every call.
		/// </summary>
		internal static double timeD, realD;
		static float timeScale_ = 1f;

		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float time { get { return (float)timeD; } }
		public static float timeScale { get { return timeScale_; } set { timeScale_ = Math.Max(0f, value); } }
		public static float realtimeSinceStartup { get { return (float)realD; } }
		/// <summary>
		/// frameCount is internal here, so game code cannot read it. Unity's Time.frameCount is
		/// public.
		/// </summary>
		internal static int frameCount { get; private set; }

		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			// deltaTime is the passed dt times timeScale, with no upper cap. Unity limits
			// deltaTime to Time.maximumDeltaTime.
			deltaTime = dt * timeScale_;
			timeD += deltaTime;
			realD += dt;
		}

		internal static void Reset()
		{
			timeD = realD = 0;
			deltaTime = unscaledDeltaTime = 0;
			frameCount = 0;
			timeScale_ = 1f;
		}
	}
}
