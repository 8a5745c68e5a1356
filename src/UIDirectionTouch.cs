/*
 * On press, shows a touch effect at the left or right seesaw ball and tells the shared UITouch to
 * move that side; Init must run before any press.
 */
using UnityEngine;

public class UIDirectionTouch : MonoBehaviour
{
	private UITouch	touch_;
	private bool	isLeft_;

	// Use this for initialization
	public void Init(UITouch touch, bool isLeft)
	{
		touch_		= touch;
		isLeft_		= isLeft;
	}

	void OnPress(bool pressed)
	{
		if(pressed)
		{
			EffectManager.Inst.ShowTouch( isLeft_?touch_.left_.position:touch_.right_.position );
			touch_.Move(isLeft_, true);
		}
	}
}
