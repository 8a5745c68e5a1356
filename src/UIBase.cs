using UnityEngine;

/// <summary>
/// Base of a screen built from a view prefab (Resources/UI/...): Init puts the view under the UI
/// root, and its parts are then looked up by name inside that view only.
/// </summary>
public class UIBase : MonoBehaviour
{
	protected GameObject ui_;
	protected Camera uiCam_;
	protected Camera mainCam_;

	/// <summary>
	/// The view keeps the prefab's name (callers find it as uiRoot.Get(name)), and every
	/// UIButtonMessage without a target sends to the object this component sits on.
	/// </summary>
	public bool Init(GameObject uiRoot, string prefabPath, Camera uiCam, Camera mainCam)
	{
		GameObject prefab = Resources.Load(prefabPath) as GameObject;
		if (!uiRoot || !prefab) return false;

		ui_ = NGUITools.AddChild(uiRoot, prefab);
		ui_.name = prefab.name;
		uiCam_ = uiCam;
		mainCam_ = mainCam;

		foreach (UIButtonMessage bm in ui_.transform.GetComponentsInChildren<UIButtonMessage>(true))
		{
			if (bm.target == null) bm.target = gameObject;
		}
		return true;
	}

	/// <summary>
	/// 씬의 "UI Root (2D)" (이 오브젝트가 UI Root 이면 자신) 와 그 밑의 "Camera", "Main Camera" 로 초기화
	/// </summary>
	public bool Init(string prefabPath)
	{
		GameObject root = name == "UI Root (2D)" ? gameObject : GameObject.Find("UI Root (2D)");
		GameObject main = GameObject.Find("Main Camera");
		if (!root) return false;
		return Init(root, prefabPath, root.Get<Camera>("Camera"), main ? main.Get<Camera>() : null);
	}

	protected GameObject GetGameObject(string name)
	{
		return GetGameObject(ui_, name);
	}

	/// <summary>
	/// Finds a descendant by name, nearer levels first; null when there is none.
	/// </summary>
	protected GameObject GetGameObject(GameObject parent, string name)
	{
		Transform t = Find(parent.transform, name);
		return t ? t.gameObject : null;
	}

	static Transform Find(Transform parent, string name)
	{
		for (int i = 0; i < parent.childCount; ++i)
		{
			if (parent.GetChild(i).name == name) return parent.GetChild(i);
		}
		for (int i = 0; i < parent.childCount; ++i)
		{
			Transform t = Find(parent.GetChild(i), name);
			if (t) return t;
		}
		return null;
	}

	protected T GetUIComponent<T>(string name) where T : Component
	{
		return GetUIComponent<T>(ui_, name);
	}

	protected T GetUIComponent<T>(GameObject parent, string name) where T : Component
	{
		GameObject go = GetGameObject(parent, name);
		return go ? go.GetComponent<T>() : null;
	}

	/// <summary>
	/// The view's anchors are its direct children named by side ("top", "bottom", "center").
	/// </summary>
	protected GameObject GetAnchor(string side)
	{
		return ui_.Get(side);
	}

	/// <summary>
	/// A world position seen by the UI camera, in UI pixels from the anchor of that side (pixels
	/// equal UI units at the 480x800 base screen).
	/// </summary>
	protected Vector3 GetUIPos(Vector3 worldPos, UIAnchor.Side side)
	{
		GameObject anchor = GetAnchor(side.ToString().ToLower());
		Vector3 pos = uiCam_.WorldToViewportPoint(worldPos);
		Vector3 origin = uiCam_.WorldToViewportPoint(anchor ? anchor.transform.position : ui_.transform.position);
		return new Vector3((pos.x - origin.x) * Screen.width, (pos.y - origin.y) * Screen.height, 0);
	}

	protected void Create_button(GameObject go, GameObject target, string functionName)
	{
		UIMgrBase.Create_button(go, target, functionName);
	}
}
