// Replaces NGUI's UIPanel (draw order and alpha of a group of widgets), UIRoot (the UI's virtual height)
// and UIAnchor (its Side names). No drawing: they keep what is set on them.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	public enum BlendMode { Normal }

	[SerializeField] float mAlpha = 1f;
	[SerializeField] int mDepth;

	public float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
	public int depth { get { return mDepth; } set { mDepth = value; } }
}

public class UIRoot : MonoBehaviour
{
	public int manualHeight = 720;
}

public class UIAnchor : MonoBehaviour
{
	public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }
}
