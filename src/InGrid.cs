/*
 * Base component for list rows. It keeps static atlas and font caches shared by every subclass,
 * plus helpers that add a click handler, an atlas sprite or a prefab instance under a given
 * GameObject. Subclasses override SetItem to fill a row for a list index and call the base version
 * to rename the row.
 */
using UnityEngine;
using System.Collections.Generic;

public class InGrid : MonoBehaviour
{
	protected static Dictionary<string, UIAtlas> atlas_ = new Dictionary<string, UIAtlas>();
	protected static Dictionary<string, UIFont> fonts_ = new Dictionary<string, UIFont>();

	/// <summary>
	/// Adds a collider sized to the widget, then a UIButtonMessage that calls the named method on
	/// this row's GameObject on click, so functionName must match a method on a component there. A
	/// BtnAniMgr is initialized with the press and release clips.
	/// </summary>
	protected void Create_button(GameObject go, string functionName)
	{
        NGUITools.AddWidgetCollider(go, true);

		UIButtonMessage btnMessage = go.AddComponent<UIButtonMessage>();
		btnMessage.target = gameObject;
		btnMessage.trigger = UIButtonMessage.Trigger.OnClick;
		btnMessage.functionName = functionName;

		AnimationClip press = Resources.Load("UI/Animation/Button_1_press") as AnimationClip;
		AnimationClip release = Resources.Load("UI/Animation/Button_1_release") as AnimationClip;

		go.Add<BtnAniMgr>().Init(null, press, release);
	}

	protected void Create_image(GameObject go, UIAtlas atlas, string spriteName, Vector3 pos, int depth)
	{
		// After depth is set, the sprite is parented to go, placed at pos, set to unit scale and
		// sized to its native pixel size by MakePixelPerfect.
		UISprite image = NGUITools.AddWidget<UISprite>(go);
		image.atlas = atlas;
		image.spriteName = spriteName;

		Transform trans = image.transform;
		trans.parent = go.transform;
		trans.localPosition = pos;
		trans.localScale = Vector3.one;

		image.depth = depth;
		image.MakePixelPerfect();
	}

	protected void Create_object(GameObject go, string name, Vector3 pos, int depth)
	{
		// The instance takes the prefab's name without the "(Clone)" suffix Unity adds. It is then
		// moved, with its children, onto go's layer.
		GameObject prefab = Instantiate(Resources.Load("UI/Prefab/" + name)) as GameObject;
		prefab.name = name;

		Transform t = prefab.transform;
		t.parent = go.transform;
		t.localPosition = pos;
		t.localScale = Vector3.one;
		NGUITools.SetLayer(prefab, go.layer);

		// Includes inactive children, so every widget in the prefab, shown or hidden, gets the
		// same depth.
		UIWidget[] widgets = t.GetComponentsInChildren<UIWidget>(true);
		if (0 < widgets.Length)
		{
			for (int i = 0; i < widgets.Length; ++i)
				widgets[i].depth = depth;
		}
	}

	public virtual void SetItem(int index)
	{
		// Pads the index to four digits, e.g. index 7 gives "item_0007".
		name = string.Format("item_{0:0000}", index);
	}

	public virtual void UpdateContents(int lastIndex)
	{
	}
}
