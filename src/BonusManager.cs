/*
 * Shows floating bonus markers, each a new GameObject carrying a BonusEvent component. The static
 * Show places a marker over a scene object by converting its position from that object's camera
 * into the UI camera, and builds a fresh parent and child under the static bonus root on every
 * call. The instance Show reuses an inactive BonusEvent from a per-type pool under bonus_, and
 * creates one only when none is free. The constructor must run before the static Show, because it
 * assigns that static root.
 */
using UnityEngine;
using System.Collections.Generic;

public class BonusManager
{
	/// <summary>
	/// Shared by every instance and by the static Show; each constructor overwrites it, so the last
	/// BonusManager built decides where static markers go.
	/// </summary>
	public static GameObject bonus;

	public UIGame			uiGame_;
	public GameObject		bonus_;
	public GameObject		time_;
	public GameObject		left_;
	public GameObject		right_;

	/// <summary>
	/// One pool per type, from Gold up to but not including Max, filled in the constructor so
	/// events[type] in Show finds a list for each of those types.
	/// </summary>
	private Dictionary<BonusEvent.Type, List<BonusEvent>> events;
	
	public BonusManager(UIGame uigame, GameObject bonus)
	{
		uiGame_		= uigame;
		bonus_		= bonus;
		BonusManager.bonus = bonus;

		events = new Dictionary<BonusEvent.Type, List<BonusEvent>>();
		for(BonusEvent.Type i = BonusEvent.Type.Gold; i < BonusEvent.Type.Max; ++i)
		{ events.Add(i, new List<BonusEvent>()); }
	}

	// 아이템 처리
	public static void Show(GameObject go, BonusEvent.Type type, uint value)
	{
		GameObject parent = new GameObject();
		parent.name = type.ToString() + "_parent";
		parent.layer = bonus.layer;
		parent.transform.parent = bonus.transform;
		parent.transform.localScale = Vector3.one;

		// 해당 위치 계산
		Camera cameraObject = NGUITools.FindCameraForLayer(go.layer);
		Camera cameraUI = NGUITools.FindCameraForLayer(parent.layer);
		// Projects the world position to viewport space (0..1) with the object's camera, then back
		// to world space with the UI camera, so the marker sits over the object on screen; z is
		// then zeroed.
		Vector3 pos = cameraUI.ViewportToWorldPoint(cameraObject.WorldToViewportPoint(go.transform.position));
		pos.z = 0;
		parent.transform.position = pos;
		
		GameObject child = new GameObject();
		child.name = type.ToString();
		child.layer = parent.layer;
		child.transform.parent = parent.transform;
		child.transform.localScale = Vector3.one;
		child.transform.localPosition = Vector3.zero;
		
		BonusEvent be = child.AddComponent<BonusEvent>();
		be.Init(type, value, true);
	}
	
	// 레이블 처리
	public void Show(BonusEvent.Type type, uint value)
	{
		// An inactive entry counts as free: the first one found is refilled with Set, and the
		// method returns without allocating.
		foreach(BonusEvent be in events[type])
		{
			if(!be.gameObject.activeSelf)
			{
				be.Set(type, value);
				return;
			}
		}

		GameObject child = new GameObject();
		child.layer = bonus_.layer;
		child.name = type.ToString();
		child.transform.parent = bonus_.transform;
		child.transform.localScale = Vector3.one;
		child.transform.localPosition = Vector3.zero;
		
		BonusEvent newEvent = child.AddComponent<BonusEvent>();
		newEvent.Init(type, value, false);
		events[type].Add(newEvent);
	}
}
