// Replaces NGUI's UIGrid (children in fixed-size cells) and UITable (children in rows sized by their widgets).
// Both lay out their active children in name order.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	/// <summary>Cells per line; 0 = one line.</summary>
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	[System.NonSerialized] bool mReposition;

	/// <summary>Asks for a layout in the next Update.</summary>
	public bool repositionNow { get { return mReposition; } set { mReposition = value; } }

	void Start() { Reposition(); }

	void Update()
	{
		if (mReposition) Reposition();
	}

	public void Reposition()
	{
		mReposition = false;
		Layout(NGUITools.ActiveChildrenByName(transform));
	}

	/// <summary>Lays out the other children without this one; false if it is not an active child.</summary>
	public bool RemoveChild(Transform t)
	{
		List<Transform> list = NGUITools.ActiveChildrenByName(transform);
		if (!list.Remove(t)) return false;
		Layout(list);
		return true;
	}

	void Layout(List<Transform> list)
	{
		int x = 0, y = 0;
		foreach (Transform t in list)
		{
			float z = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * x, -cellHeight * y, z)
				: new Vector3(cellWidth * y, -cellHeight * x, z);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
	}
}

public class UITable : MonoBehaviour
{
	/// <summary>Children per row; 0 = one row.</summary>
	public int columns;
	public Vector2 padding = Vector2.zero;

	void Start() { Reposition(); }

	/// <summary>Places each child by the size of its widgets: left to right, rows downwards.</summary>
	public void Reposition()
	{
		List<Transform> list = NGUITools.ActiveChildrenByName(transform);
		float x = 0f, y = 0f, rowHeight = 0f;
		int col = 0;
		foreach (Transform t in list)
		{
			Vector3 min, max;
			NGUITools.WidgetBounds(t, false, out min, out max);
			t.localPosition = new Vector3(x + padding.x - min.x, -(y + padding.y) - max.y, t.localPosition.z);
			x += max.x - min.x + padding.x * 2f;
			rowHeight = Mathf.Max(rowHeight, max.y - min.y + padding.y * 2f);
			if (++col >= columns && columns > 0)
			{
				col = 0;
				x = 0f;
				y += rowHeight;
				rowHeight = 0f;
			}
		}
	}
}
