/*
 * Spins target_ about its local y axis during a drag owned by the touch that started it. Each drag
 * event with sideways movement turns it a fixed amount: leftward drags add 10 degrees and
 * rightward drags subtract 10.
 */
using UnityEngine;

public class UIRotate : MonoBehaviour
{
	public Transform target_;
	int touchID_ = int.MinValue;
	
	void OnDragStart()
	{
		if(!enabled || touchID_ != int.MinValue) return;
		touchID_ = UICamera.currentTouchID;
	}
	
	void OnDrag(Vector2 delta)
	{
		if(!enabled || touchID_ != UICamera.currentTouchID || target_ == null) return;
		if(delta.x == 0) return; 
		Vector3 rot = target_.localEulerAngles;
		rot.y += delta.x < 0 ? 10.0f : -10.0f;
		target_.localEulerAngles = rot;
	}
	
	void OnDragEnd()
	{
		if(!enabled || touchID_ != UICamera.currentTouchID) return;
		touchID_ = int.MinValue;
	}
}
