// Replaces the iTween library: MoveTo, RotateTo, ScaleTo, PunchScale, Stop and Hash. Each tween is an iTween
// component on the moved object that changes its transform over "time" and then sends "oncomplete".
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType { linear, easeOutQuad, easeOutQuart, easeOutExpo, easeOutBounce }

	enum Kind { Move, Rotate, Scale, Punch }

	[System.NonSerialized] Kind kind;
	[System.NonSerialized] Hashtable args;
	[System.NonSerialized] bool stopped, started, pingPong, isLocal, ignoreTimeScale;
	[System.NonSerialized] float time, delay, elapsed;
	[System.NonSerialized] string ease;
	[System.NonSerialized] Vector3 from, to;

	/// <summary>A Hashtable of the name, value pairs.</summary>
	public static Hashtable Hash(params object[] pairs)
	{
		var table = new Hashtable(pairs.Length / 2);
		for (int i = 0; i + 1 < pairs.Length; i += 2)
			table[pairs[i]] = pairs[i + 1];
		return table;
	}

	/// <summary>To "position", or to "x"/"y"/"z" (the others stay); world space unless "islocal".</summary>
	public static void MoveTo(GameObject go, Hashtable args) { Launch(go, Kind.Move, args); }

	public static void MoveTo(GameObject go, Vector3 position, float time)
	{
		MoveTo(go, Hash("position", position, "time", time));
	}

	/// <summary>To the euler angles "rotation" or "x"/"y"/"z", each the short way round.</summary>
	public static void RotateTo(GameObject go, Hashtable args) { Launch(go, Kind.Rotate, args); }

	/// <summary>To the local scale "scale" or "x"/"y"/"z".</summary>
	public static void ScaleTo(GameObject go, Hashtable args) { Launch(go, Kind.Scale, args); }

	/// <summary>Shakes the scale by up to `amount` and settles back where it was.</summary>
	public static void PunchScale(GameObject go, Vector3 amount, float time)
	{
		Launch(go, Kind.Punch, Hash("amount", amount, "time", time));
	}

	/// <summary>Ends every tween on the object where it stands, without its oncomplete.</summary>
	public static void Stop(GameObject go)
	{
		foreach (iTween t in go.GetComponentsInChildren<iTween>(true))
			if (t.gameObject == go) t.End();
	}

	static void Launch(GameObject go, Kind kind, Hashtable args)
	{
		// A new tween of a kind replaces the one of the same kind already running.
		foreach (iTween old in go.GetComponentsInChildren<iTween>(true))
			if (old.gameObject == go && old.kind == kind) old.End();
		iTween t = go.AddComponent<iTween>();
		t.kind = kind;
		t.args = args;
		t.time = Float(args, "time", 1f);
		t.delay = Float(args, "delay", 0f);
		t.ease = args["easetype"] != null ? args["easetype"].ToString() : (kind == Kind.Punch ? "linear" : "easeOutExpo");
		t.isLocal = args["islocal"] is bool local && local;
		t.ignoreTimeScale = args["ignoretimescale"] is bool real && real;
		t.pingPong = args["looptype"] != null && args["looptype"].ToString() == "pingPong";
	}

	void End()
	{
		stopped = true;
		Destroy(this);
	}

	void Update()
	{
		if (stopped) return;
		if (args == null) { End(); return; }	// a copy made by Instantiate: its tween stays with the original
		float dt = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		if (delay > 0f)
		{
			delay -= dt;
			if (delay > 0f) return;
			dt = -delay;
		}
		if (!started)
		{
			started = true;
			from = Current();
			to = Target(from);
		}
		elapsed += dt;
		float percent = time > 0f ? Mathf.Clamp01(elapsed / time) : 1f;
		Apply(percent);
		if (percent < 1f) return;
		if (pingPong)
		{
			Vector3 swap = from;
			from = to;
			to = swap;
			elapsed = 0f;
			return;
		}
		End();
		object message = args["oncomplete"];
		if (message == null) return;
		GameObject target = args["oncompletetarget"] as GameObject;
		if (target == null) target = gameObject;
		object param = args["oncompleteparams"];
		if (param != null) target.SendMessage(message.ToString(), param, SendMessageOptions.DontRequireReceiver);
		else target.SendMessage(message.ToString(), SendMessageOptions.DontRequireReceiver);
	}

	Vector3 Current()
	{
		switch (kind)
		{
		case Kind.Move: return isLocal ? transform.localPosition : transform.position;
		case Kind.Rotate: return isLocal ? transform.localEulerAngles : transform.eulerAngles;
		default: return transform.localScale;
		}
	}

	Vector3 Target(Vector3 start)
	{
		if (kind == Kind.Punch) return args["amount"] is Vector3 amount ? amount : Vector3.zero;
		string whole = kind == Kind.Move ? "position" : kind == Kind.Rotate ? "rotation" : "scale";
		if (args[whole] is Vector3 v) start = v;
		start.x = Float(args, "x", start.x);
		start.y = Float(args, "y", start.y);
		start.z = Float(args, "z", start.z);
		if (kind == Kind.Rotate)
		{
			Vector3 now = Current();
			start = new Vector3(now.x + Turn(now.x, start.x), now.y + Turn(now.y, start.y), now.z + Turn(now.z, start.z));
		}
		return start;
	}

	void Apply(float percent)
	{
		if (kind == Kind.Punch)
		{
			// A wobble of three swings that shrinks to nothing by the end.
			float left = 1f - percent;
			float swing = Mathf.Sin(percent * Mathf.PI * 6f) * left * left;
			transform.localScale = from + to * swing;
			return;
		}
		float e = Ease(ease, percent);
		Vector3 v = from + (to - from) * e;
		switch (kind)
		{
		case Kind.Move:
			if (isLocal) transform.localPosition = v;
			else transform.position = v;
			break;
		case Kind.Rotate:
			if (isLocal) transform.localEulerAngles = v;
			else transform.eulerAngles = v;
			break;
		default:
			transform.localScale = v;
			break;
		}
	}

	// The signed turn from one angle to another, at most half a circle either way.
	static float Turn(float a, float b)
	{
		float d = (b - a) % 360f;
		if (d > 180f) d -= 360f;
		if (d < -180f) d += 360f;
		return d;
	}

	static float Ease(string name, float t)
	{
		switch (name)
		{
		case "easeOutQuad": return 1f - (1f - t) * (1f - t);
		case "easeOutQuart": { float u = 1f - t; return 1f - u * u * u * u; }
		case "easeOutExpo": return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
		case "easeOutBounce": return Bounce(t);
		default: return t;
		}
	}

	// Falls to 1 and bounces back up three times, each bounce lower.
	static float Bounce(float t)
	{
		const float k = 7.5625f;
		if (t < 1f / 2.75f) return k * t * t;
		if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return k * t * t + 0.75f; }
		if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return k * t * t + 0.9375f; }
		t -= 2.625f / 2.75f;
		return k * t * t + 0.984375f;
	}

	static float Float(Hashtable args, string key, float fallback)
	{
		object v = args[key];
		return v == null || v is bool ? fallback : System.Convert.ToSingle(v, System.Globalization.CultureInfo.InvariantCulture);
	}
}
