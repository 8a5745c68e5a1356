// Replaces NGUI's NGUITools helpers: making child objects and widgets, widget colliders, layers, destroying,
// and finding the camera that draws a layer.
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools
{
	/// <summary>A new empty object under the parent, at its origin, on its layer.</summary>
	public static GameObject AddChild(GameObject parent)
	{
		GameObject go = new GameObject();
		Attach(go, parent);
		return go;
	}

	/// <summary>A copy of the prefab under the parent, at its origin, on its layer.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		Attach(go, parent);
		return go;
	}

	/// <summary>A new child named after the component type ("UISprite" gives "Sprite") holding that component.</summary>
	public static T AddChild<T>(GameObject parent) where T : Component
	{
		GameObject go = AddChild(parent);
		string name = typeof(T).Name;
		go.name = name.StartsWith("UI") ? name.Substring(2) : name;
		return go.AddComponent<T>();
	}

	/// <summary>A new child widget, 100x100, drawn above every widget already under the object.</summary>
	public static T AddWidget<T>(GameObject go) where T : UIWidget
	{
		int depth = -1;
		foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>(true))
			depth = Mathf.Max(depth, w.depth);
		T widget = AddChild<T>(go);
		widget.width = 100;
		widget.height = 100;
		widget.depth = depth + 1;
		return widget;
	}

	public static BoxCollider AddWidgetCollider(GameObject go) { return AddWidgetCollider(go, false); }

	/// <summary>A box collider (a trigger) around the widgets of the object and its children, so touches reach it.</summary>
	public static BoxCollider AddWidgetCollider(GameObject go, bool considerInactive)
	{
		BoxCollider box = go.GetComponent<BoxCollider>();
		if (box == null) box = go.AddComponent<BoxCollider>();
		box.isTrigger = true;
		Vector3 min, max;
		WidgetBounds(go.transform, considerInactive, out min, out max);
		box.center = (min + max) * 0.5f;
		box.size = new Vector3(max.x - min.x, max.y - min.y, 0f);
		return box;
	}

	/// <summary>Takes a GameObject out of its parent at once (so layouts skip it) and destroys it.</summary>
	public static void Destroy(Object obj)
	{
		if (!obj) return;
		GameObject go = obj as GameObject;
		if (go) go.transform.parent = null;
		Object.Destroy(obj);
	}

	public static void SetActive(GameObject go, bool state)
	{
		if (go) go.SetActive(state);
	}

	/// <summary>The object and everything below it go to the layer.</summary>
	public static void SetLayer(GameObject go, int layer)
	{
		go.layer = layer;
		SetChildLayer(go.transform, layer);
	}

	/// <summary>Everything below the transform (not itself) goes to the layer.</summary>
	public static void SetChildLayer(Transform t, int layer)
	{
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform child = t.GetChild(i);
			child.gameObject.layer = layer;
			SetChildLayer(child, layer);
		}
	}

	/// <summary>The active camera that draws the layer; one that sits on that layer itself comes first. Null if none.</summary>
	public static Camera FindCameraForLayer(int layer)
	{
		int mask = 1 << layer;
		Camera any = null;
		foreach (Object o in Object.FindObjectsOfType(typeof(Camera)))
		{
			Camera cam = (Camera)o;
			if (!cam.enabled || (cam.cullingMask & mask) == 0) continue;
			if (cam.gameObject.layer == layer) return cam;
			if (any == null) any = cam;
		}
		return any;
	}

	static void Attach(GameObject go, GameObject parent)
	{
		if (go == null || parent == null) return;
		Transform t = go.transform;
		t.parent = parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.layer = parent.layer;
	}

	// Active children in name order (what grids and tables lay out).
	internal static List<Transform> ActiveChildrenByName(Transform parent)
	{
		var list = new List<Transform>();
		for (int i = 0; i < parent.childCount; ++i)
		{
			Transform t = parent.GetChild(i);
			if (t.gameObject.activeSelf) list.Add(t);
		}
		list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		return list;
	}

	// The rectangle, in the root's own space, covering the widgets of the root and its children (zero if none).
	internal static void WidgetBounds(Transform root, bool considerInactive, out Vector3 min, out Vector3 max)
	{
		bool any = false;
		min = max = Vector3.zero;
		foreach (UIWidget w in root.GetComponentsInChildren<UIWidget>(considerInactive))
		{
			Vector2 pivot = w.PivotOffset;
			float x0 = -pivot.x * w.width, y0 = -pivot.y * w.height;
			Vector3[] corners =
			{
				new Vector3(x0, y0, 0f), new Vector3(x0 + w.width, y0, 0f),
				new Vector3(x0, y0 + w.height, 0f), new Vector3(x0 + w.width, y0 + w.height, 0f),
			};
			foreach (Vector3 c in corners)
			{
				Vector3 p = c;
				for (Transform t = w.transform; t != root && t != null; t = t.parent)
					p = t.localRotation * Vector3.Scale(p, t.localScale) + t.localPosition;
				if (!any) { min = max = p; any = true; continue; }
				min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
				max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
			}
		}
	}
}
