/*
 * Keeps a UI touch area over a falling item and lets a press on it drop the item at once. Update
 * follows the target's position, projected into 2D, while the target set by SetTarget stays
 * active. QuickDown shows a touch effect, calls the item's QuickDown and returns the area to its
 * start position.
 */
using UnityEngine;

public class UIItemTouch : MonoBehaviour
{
	Transform trans_, target_;
	Vector3 posOrg_;
	Vector3 center_ = Vector3.zero;
	GameManager gameMan_;
	bool isSoundPlay = true;
	
	void Start()
	{
		trans_ = transform;
		posOrg_ = trans_.localPosition;
		gameMan_ = GameObject.FindWithTag("GameController").GetComponent<GameManager>();
	}
	
	void OnPress(bool pressed)
	{
		if(pressed) QuickDown();
	}
	
	void Update()
	{
		if(IsTargetActive())
		{
			Vector3 pos = target_.position + center_;
			trans_.position = gameMan_.GetPosIn2D(pos);
		}
	}
	
	public void SetTarget(Transform target, float yCenter)
	{
		target_ = target;
		center_.y = yCenter;
		isSoundPlay = true;
	}
	
	public void ResetTarget()
	{
		target_ = null;
		trans_.localPosition = posOrg_;
	}
	
	public bool IsTargetActive()
	{
		if(target_ == null) return false;
		if(target_.gameObject.activeSelf == false) return false;
		return true;
	}
	
	public float GetYPos()
	{
		return trans_.localPosition.y;
	}
	
	public void QuickDown()
	{
		if(IsTargetActive() == false) return;
		EffectManager.Inst.ShowTouch(target_.position);
		target_.GetComponent<Item>().QuickDown();
		ResetTarget();
		// isSoundPlay is reset only by SetTarget, so the drop sound plays at most once per target.
		if (isSoundPlay)
		{
			SoundMgr.Play(SoundMgr.Type.Effect, this.gameObject, "SND_EFT_BTN_ITEMDROP");
			isSoundPlay = false;
		}
	}
}
