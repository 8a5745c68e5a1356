/*
 * Wires optional click, press and release clips to NGUI touch events on a button. It also plays a
 * stored clip by name on any object.
 */
using UnityEngine;

public class BtnAniMgr : MonoBehaviour
{
	public void Init(AnimationClip click, AnimationClip press, AnimationClip release)
	{
		Animation animation = gameObject.Add<Animation>();
		animation.playAutomatically = false;
		UIEventTrigger evtTrigger = gameObject.Add<UIEventTrigger>();
		if(click)
		{
			animation.AddClip(click, "click");
			// The click and release handlers both go on onRelease; when both clips are given, both
			// run on release in the order they were added.
			evtTrigger.onRelease.Add(new EventDelegate(AniClick));
		}
		if(press)
		{
			animation.AddClip(press, "press");
			evtTrigger.onPress.Add(new EventDelegate(AniPress));
		}
		if(release)
		{
			animation.AddClip(release, "release");
			evtTrigger.onRelease.Add(new EventDelegate(AniRelease));
		}
	}
	
	void AniClick()
	{
		animation.clip = animation.GetClip("click");
		animation.Play();
	}
	void AniPress()
	{
		animation.clip = animation.GetClip("press");
		animation.Play();
	}
	void AniRelease()
	{
		animation.clip = animation.GetClip("release");
		animation.Play();
	}
	
	/// <summary>
	/// Returns quietly when the object has no Animation or no clip of that name.
	/// </summary>
	public static void Play(GameObject go, string str)
	{
		if(go.Get<Animation>() == null)
		{
			return;
		}
		
		Animation animation = go.Get<Animation>();
		if(animation.GetClip(str) == null)
		{
			return;
		}
		animation.clip = animation.GetClip(str);
		animation.Play();
	}
}
