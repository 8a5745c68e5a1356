/*
 * Lets the player drag the selected weight toward a pan. Drags move this UI object, with a 3D
 * target following below it. On release, a clear move left or right tweens the weight onto that
 * pan and adds it through GameManager; a release near the start snaps both back. CanDrag and
 * CanShowNext let callers restrict this input.
 */
using UnityEngine;

public class UITouch : MonoBehaviour
{
    public Transform target_;
    public Transform left_;
    public Transform right_;
	public bool CanDrag { get; set; }
	public bool CanShowNext { get; set; }
    Transform trans_;
    Vector3 posOrg_, targetOrg_;
    GameManager gameMan_;
    WeightManager weightMan_;
    int weight_;
    bool isLeft_;
    float scale_, offset_;
    bool moving_ = false;
    bool isFrog_;
	int touchID_ = int.MinValue;
	
	void Start()
	{
		trans_ = transform;
		posOrg_ = trans_.localPosition;
		targetOrg_ = target_.position;
		gameMan_ = GameObject.FindWithTag("GameController").GetComponent<GameManager>();
		weightMan_ = gameMan_.GetComponent<WeightManager>();
		Camera cam = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("NGUI"));
		// scale_ turns screen pixels into units of a 480-wide layout. A camera 960 pixels wide
		// gives 0.5, and offset_ then becomes 0.07 / 0.5 = 0.14.
		scale_ = 480.0f / (Screen.width * cam.rect.width);
		offset_ = 0.07f / scale_;
		CanDrag = true;
		CanShowNext = true;
	}
	
	void OnPress(bool pressed)
	{
		if(pressed)
		{
			weightMan_.PlayTouch();
			collider.enabled = false;
		}
		else
		{
			float diffX = target_.position.x - targetOrg_.x;
			float diffY = Mathf.Abs(target_.position.y - targetOrg_.y);
            // A side is chosen only when the target has also moved more than offset_ vertically
            // from its start. Otherwise everything snaps back and, if allowed, the next weight is
            // shown.
            if(diffX < 0 && diffY > offset_)
			{
			    isLeft_ = true;
                Move(isLeft_, false);
			}
            else if(0 < diffX && diffY > offset_)
			{
			    isLeft_ = false;
                Move(isLeft_, false);
            }
            else
            {
                trans_.localPosition = posOrg_;
				target_.position = targetOrg_;
                collider.enabled = true;
				if(CanShowNext) weightMan_.ShowNext();
            }
		}
	}
	
	void OnDragStart()
	{
		if (!enabled || touchID_ != int.MinValue || CanDrag == false) return;
		touchID_ = UICamera.currentTouchID;
		InitMove();
	}
	
	void OnDrag(Vector2 delta)
	{
		if (!enabled || touchID_ != UICamera.currentTouchID || CanDrag == false) return;
		delta *= scale_;
		trans_.localPosition += (Vector3)delta;
		Vector3 pos = gameMan_.GetPosIn3D(trans_.position);
		pos.y -= 0.3f;
		// The 3D target sits 0.3 below the pointer's projected position, at its starting z minus
		// one.
		pos.z = targetOrg_.z - 1;
		target_.position = pos;
	}
	
	void OnDragEnd()
	{
		if (!enabled || touchID_ != UICamera.currentTouchID) return;
		touchID_ = int.MinValue;
	}

    void InitMove()
    {
		SoundMgr.Play(SoundMgr.Type.Effect, target_.gameObject, "SND_EFT_WEIGHT_TOSS");
        weightMan_.ChangeWeightParent(target_);
        weightMan_.PlayUp();
    }

    public void Move(bool isLeft, bool init)
    {
        // The guard blocks a second move until OnMoveDone runs. Weight and frog flag are read now
        // because OnMoveDone adds them only after the 0.12 s tween.
        if(moving_) return;
        moving_ = true;
        if(init) InitMove();
        weight_ = weightMan_.GetWeight();
        isFrog_ = weightMan_.IsFrog();
        isLeft_ = isLeft;
		const float SIZE = 0.2f;
		const float DELTAY = 0.4f;
		const float DURATION = 0.12f;
        Vector3 target = isLeft ? left_.position : right_.position; 
		target.y -= DELTAY * SIZE;
		target.z = targetOrg_.z;
        iTween.MoveTo(target_.gameObject, target, DURATION); 
        // oncompletetarget routes completion to this object's OnMoveDone, which also re-enables
        // the collider that was turned off on press.
        iTween.ScaleTo(target_.gameObject, iTween.Hash("scale", Vector3.one * SIZE, "time", DURATION,
            "oncomplete", "OnMoveDone", "oncompletetarget", gameObject));
    }

    void OnMoveDone()
    {
        moving_ = false;
        collider.enabled = true;
        trans_.localPosition = posOrg_;
		target_.position = targetOrg_;
		target_.localScale = Vector3.one;
        weightMan_.RestoreWeightParent();
        weightMan_.PlayPick();
        gameMan_.AddWeight(weight_, isLeft_, isFrog_);
    }
}
