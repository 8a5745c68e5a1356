// Replaces NGUI's tweens: UITweener and TweenAlpha, TweenColor, TweenPosition, TweenScale, TweenHeight.
// Begin starts one on an object (reusing the one already there); Update moves the value over the duration.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Style { Once, Loop, PingPong }

	public Style style = Style.Once;
	public float duration = 1f;
	/// <summary>Runs on real time, so a paused game (timeScale 0) still animates its UI.</summary>
	public bool ignoreTimeScale = true;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	[System.NonSerialized] float mFactor;
	[System.NonSerialized] float mDirection = 1f;

	/// <summary>Runs forward (towards `to`) or back (towards `from`) from where it is.</summary>
	public void Play(bool forward)
	{
		mDirection = forward ? 1f : -1f;
		enabled = true;
	}

	/// <summary>Turns the tween round from where it is; one that has not moved yet runs forward.</summary>
	public void Toggle()
	{
		mDirection = mFactor > 0f ? -mDirection : 1f;
		enabled = true;
	}

	void Update()
	{
		float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		mFactor += (duration > 0f ? delta / duration : 1f) * mDirection;

		if (style == Style.Loop)
		{
			mFactor -= Mathf.Floor(mFactor);
		}
		else if (style == Style.PingPong && (mFactor > 1f || mFactor < 0f))
		{
			mFactor = mFactor > 1f ? 2f - mFactor : -mFactor;
			mFactor = Mathf.Clamp01(mFactor);
			mDirection = -mDirection;
		}
		else if (style == Style.Once && (mDirection > 0f ? mFactor >= 1f : mFactor <= 0f))
		{
			mFactor = Mathf.Clamp01(mFactor);
			OnUpdate(mFactor);
			enabled = false;
			EventDelegate.Execute(onFinished);
			return;
		}
		OnUpdate(mFactor);
	}

	/// <summary>Sets the value for a point of the tween: 0 = from, 1 = to.</summary>
	protected abstract void OnUpdate(float factor);

	/// <summary>The object's tween of that type, restarted: once, forward, from 0, over `duration`.</summary>
	protected static T Launch<T>(GameObject go, float duration) where T : UITweener
	{
		T tween = go.GetComponent<T>();
		if (tween == null) tween = go.AddComponent<T>();
		tween.style = Style.Once;
		tween.duration = duration;
		tween.mFactor = 0f;
		tween.mDirection = 1f;
		tween.enabled = true;
		return tween;
	}

	/// <summary>A tween of no duration lands at once.</summary>
	protected void FinishIfInstant()
	{
		if (duration > 0f) return;
		mFactor = 1f;
		OnUpdate(1f);
		enabled = false;
	}

	// The widget a colour or alpha tween acts on: the object's own, or else the first one below it.
	protected static UIWidget WidgetOf(GameObject go)
	{
		UIWidget w = go.GetComponent<UIWidget>();
		if (w == null)
		{
			UIWidget[] below = go.GetComponentsInChildren<UIWidget>(true);
			if (below.Length > 0) w = below[0];
		}
		return w;
	}
}

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	/// <summary>The alpha of the object's widget, or of its panel when it has no widget of its own.</summary>
	public float value
	{
		get
		{
			UIWidget w = GetComponent<UIWidget>();
			if (w) return w.alpha;
			UIPanel p = GetComponent<UIPanel>();
			if (p) return p.alpha;
			w = WidgetOf(gameObject);
			return w ? w.alpha : 1f;
		}
		set
		{
			UIWidget w = GetComponent<UIWidget>();
			UIPanel p = w ? null : GetComponent<UIPanel>();
			if (p) { p.alpha = value; return; }
			if (!w) w = WidgetOf(gameObject);
			if (w) w.alpha = value;
		}
	}

	protected override void OnUpdate(float factor) { value = Mathf.Lerp(from, to, factor); }

	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha tween = Launch<TweenAlpha>(go, duration);
		tween.from = tween.value;
		tween.to = alpha;
		tween.FinishIfInstant();
		return tween;
	}
}

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	public Color value
	{
		get { UIWidget w = WidgetOf(gameObject); return w ? w.color : Color.white; }
		set { UIWidget w = WidgetOf(gameObject); if (w) w.color = value; }
	}

	protected override void OnUpdate(float factor) { value = Color.Lerp(from, to, factor); }

	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor tween = Launch<TweenColor>(go, duration);
		tween.from = tween.value;
		tween.to = color;
		tween.FinishIfInstant();
		return tween;
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	public Vector3 value { get { return transform.localPosition; } set { transform.localPosition = value; } }

	protected override void OnUpdate(float factor) { value = Vector3.Lerp(from, to, factor); }

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
	{
		TweenPosition tween = Launch<TweenPosition>(go, duration);
		tween.from = tween.value;
		tween.to = pos;
		tween.FinishIfInstant();
		return tween;
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

	protected override void OnUpdate(float factor) { value = Vector3.Lerp(from, to, factor); }

	public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
	{
		TweenScale tween = Launch<TweenScale>(go, duration);
		tween.from = tween.value;
		tween.to = scale;
		tween.FinishIfInstant();
		return tween;
	}
}

public class TweenHeight : UITweener
{
	public int from = 100;
	public int to = 100;

	public int value
	{
		get { UIWidget w = GetComponent<UIWidget>(); return w ? w.height : 0; }
		set { UIWidget w = GetComponent<UIWidget>(); if (w) w.height = value; }
	}

	protected override void OnUpdate(float factor) { value = Mathf.RoundToInt(Mathf.Lerp(from, to, factor)); }

	public static TweenHeight Begin(UIWidget widget, float duration, int height)
	{
		TweenHeight tween = Launch<TweenHeight>(widget.gameObject, duration);
		tween.from = tween.value;
		tween.to = height;
		tween.FinishIfInstant();
		return tween;
	}
}
