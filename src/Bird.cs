/*
 * Drives a bird that flies across the top of the scene, grabs the first item it touches and lets
 * it go when the flight ends. Start builds the trigger collider and hides the bird. ShowBird
 * launches a flight, and OnTriggerEnter attaches an item to the bird. The tween's completion runs
 * OnShowDone, which restores the item, hides it and may set the item manager's genFlag_.
 */
using UnityEngine;

public class Bird : MonoBehaviour
{
	Transform trans_;
	ItemManager itemMan_;
	
	bool firstHit_;
	Transform item_;				// 떨어뜨릴 재료.

	Transform itemParent_;
	Vector3 pos_ = Vector3.zero;
	Vector3 rot_ = Vector3.zero;

	void Start()
	{
		SphereCollider col = gameObject.AddComponent<SphereCollider>();
		col.isTrigger = true;
		col.center = new Vector3(0, 0.45f, 0);
		col.radius = 0.2f;
		
		trans_ = transform;
		trans_.localPosition = new Vector3(2.4f, 3.5f, 0);
		trans_.localScale = Vector3.one * 0.7f;

		gameObject.SetActive(false);
	}
	
	public void SetItemManager(ItemManager itemMan)
	{
		itemMan_ = itemMan;
	}
	
	public void ShowBird(bool toLeft)
	{
		// Returns until Start has run, because Start both caches the transform and deactivates the
		// object.
		if(!trans_) return;
		
		gameObject.SetActive(true);
		firstHit_ = false;
		item_ = null;

		// With toLeft true, the bird starts at x 2.4, faces yaw 225 and tweens to x -2.4.
		pos_.x = toLeft ? 2.4f : -2.4f;
		pos_.y = Random.Range(2.8f, 3.5f);
		rot_.y = toLeft ? 225 : 135;
		
		trans_.localPosition = pos_;
		trans_.localEulerAngles = rot_;
		
		float time = Random.Range(1f, 4f);
		iTween.MoveTo(gameObject, iTween.Hash("x", -pos_.x, "time", time, "easetype", "linear", "oncomplete", "OnShowDone"));
	}
	
    void OnShowDone()
	{
		if(item_) {
			Generate();
		}
		
		gameObject.SetActive(false);
	}
	
	void OnTriggerEnter(Collider other)
	{
		SoundMgr.Play(SoundMgr.Type.SND_EFF, gameObject, "SND_EFT_BIRDHIT", 1f);
		// The sound plays on every hit, but only the first collider in each flight is grabbed.
		if(firstHit_) return;
		
		/// item attach
		firstHit_ = true;
		item_ = other.transform;
		item_.rigidbody.useGravity = false;
		item_.collider.enabled = false;
		itemParent_ = item_.parent;
		item_.parent = trans_;
        iTween.Stop(item_.gameObject);		// Click 입력 disable.
	}
	
	// 로켓 재료가 생성됨.
    void Generate()
	{
		item_.rigidbody.useGravity = true;
		item_.collider.enabled = true;
		item_.parent = itemParent_;
        item_.gameObject.SetActive(false);

        // Only an item whose firstHit1_ is false raises the manager's genFlag_.
        if(!item_.GetComponent<Item>().firstHit1_) {
		    itemMan_.genFlag_ = true;
        }
	}
}
