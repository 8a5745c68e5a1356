using UnityEngine;
using System.Collections;

/// <summary>
/// Base of the scene UI managers (UILoadMgr, UIMenuMgr): button wiring, button sounds, panel
/// slide tweens and the quit question.
/// </summary>
public class UIMgrBase : MonoBehaviour
{
	/// <summary>
	/// As InGrid.Create_button, but the click is sent to target; handler names are strings, so
	/// coroutine handlers work too.
	/// </summary>
	public static void Create_button(GameObject go, GameObject target, string functionName)
	{
		NGUITools.AddWidgetCollider(go, true);

		UIButtonMessage btnMessage = go.AddComponent<UIButtonMessage>();
		btnMessage.target = target;
		btnMessage.trigger = UIButtonMessage.Trigger.OnClick;
		btnMessage.functionName = functionName;

		AnimationClip press = Resources.Load("UI/Animation/Button_1_press") as AnimationClip;
		AnimationClip release = Resources.Load("UI/Animation/Button_1_release") as AnimationClip;

		go.Add<BtnAniMgr>().Init(null, press, release);
	}

	public void btnClickSound()
	{
		SoundMgr.Play(SoundMgr.Type.GE, "SND_EFT_BTN_CLICK");
	}

	/// <summary>
	/// There is no cancel sound; back and no buttons play the click sound (as in UIGame).
	/// </summary>
	public void btnCancelSound()
	{
		SoundMgr.Play(SoundMgr.Type.GE, "SND_EFT_BTN_CLICK");
	}

	// AniMgr.Play waits one clip length, so each tween has ended when its coroutine ends. A frame
	// clip slides the panel one screen width out to a side, or in from one to its place; the panel
	// is left where the clip ends.
	IEnumerator Slide(GameObject go, string clip, float x)
	{
		yield return StartCoroutine(AniMgr.Play(go, clip));
		Vector3 pos = go.transform.localPosition;
		pos.x = x;
		go.transform.localPosition = pos;
	}

	protected IEnumerator Tween_In_Left(GameObject go)
	{
		return Slide(go, AniMgr.FrameInLeft, 0);
	}

	protected IEnumerator Tween_In_Right(GameObject go)
	{
		return Slide(go, AniMgr.FrameInRight, 0);
	}

	protected IEnumerator Tween_Out_Left(GameObject go)
	{
		return Slide(go, AniMgr.FrameOutLeft, -Screen.width);
	}

	protected IEnumerator Tween_Out_Right(GameObject go)
	{
		return Slide(go, AniMgr.FrameOutRight, Screen.width);
	}

	protected IEnumerator Tween_Btn_In(GameObject go)
	{
		return AniMgr.Play(go, AniMgr.FrameInBtn);
	}

	protected IEnumerator IsExitApplication()
	{
		int yesNo = UIPopupMgr.READY;
		yield return StartCoroutine(UIPopupMgr.SetYesNo(Table.GetText(1000014, "게임을 종료하시겠습니까?"), (int r) => { yesNo = r; }));
		if (yesNo == UIPopupMgr.YES)
			SceneMgr.ExitApplication();
	}
}
