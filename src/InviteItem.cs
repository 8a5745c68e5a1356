/*
 * Shows one entry of KakaoFriends.Instance.friends with an invite button. On click, it sends an
 * invite message, reports the invite to the game server and runs invite reward processing. A
 * friend who can't be invited, or was just invited, gets a greyed, disabled button and a
 * tLastInviteTime set 31 days ahead, which SetItem checks when the row is shown again. A static
 * flag shared by all rows blocks overlapping clicks.
 */
using UnityEngine;
using System.Collections;

public class InviteItem : InGrid
{
	private KakaoFriends.Friend friend_;

	private UISprite photoFrame_;
	private UILabel nickName_;
	private UISprite btnInvite_;

	public static bool isGridWorking_ = false;

	public void Init(int index)
	{
		photoFrame_ = gameObject.Get<UISprite>("photoFrame");
		nickName_ = gameObject.Get<UILabel>("nickName");
		btnInvite_ = gameObject.Get<UISprite>("btnInvite");

		// The button is wired once here; SetItem only changes its sprite and collider when the row
		// is reused.
		Create_button(btnInvite_.gameObject, "ClickButton");

		SetItem(index);
	}

	public override void SetItem(int index)
	{
		// An out-of-range index leaves the row showing its previous friend.
		if (index < 0 || index >= KakaoFriends.Instance.friends.Count) return;

		friend_ = KakaoFriends.Instance.friends[index];

		base.SetItem(index);

		Database.Inst.CreatePhoto(photoFrame_, friend_.userid, false);
		nickName_.text = friend_.nickname;
		// tLastInviteTime is compared with realtimeSinceStartup; a time still ahead keeps the
		// invite button disabled.
		if (Time.realtimeSinceStartup < friend_.tLastInviteTime)
		{
			btnInvite_.spriteName = "Menu_B_Invite_BW";
			btnInvite_.GetComponent<BoxCollider>().enabled = false;
		}
		else
		{
			btnInvite_.spriteName = "Menu_B_Invite_Normal";
			btnInvite_.GetComponent<BoxCollider>().enabled = true;
		}
	}

	IEnumerator ClickButton()
	{
		if (isGridWorking_) yield break;

		try
		{
            isGridWorking_ = true;

			SceneMgr.menu.Mgr.btnClickSound();
            UIPopupMgr.Cover_On();

			string msg = string.Empty;
			if (!friend_.supportedDevice)
			{
				msg = "지원하지 않는 OS를 사용하는 유저입니다.";
				yield return StartCoroutine(UIPopupMgr.SetYes(msg));
				btnInvite_.spriteName = "Menu_B_Invite_BW";
				btnInvite_.GetComponent<BoxCollider>().enabled = false;
				// 31 * 24 * 60 * 60 = 2,678,400 seconds, so the button stays disabled for 31 days
				// of realtimeSinceStartup.
				friend_.tLastInviteTime = Time.realtimeSinceStartup + 31 * 24 * 60 * 60;
				yield break;
			}
			if (friend_.messageBlocked)
			{
				msg = "초대 메시지 수신을 차단한 유저입니다.";
				yield return StartCoroutine(UIPopupMgr.SetYes(msg));
				btnInvite_.spriteName = "Menu_B_Invite_BW";
				btnInvite_.GetComponent<BoxCollider>().enabled = false;
                friend_.tLastInviteTime = Time.realtimeSinceStartup + 31 * 24 * 60 * 60;
				yield break;
			}

			int yesNo = 0;
			msg = string.Format("{0} 님에게 카카오톡으로\n초대 메시지를 보내시겠어요?", friend_.nickname);
			yield return StartCoroutine(UIPopupMgr.SetYesNo(msg, (int r) => { yesNo = r; }));
			// Any answer other than 1 from the confirm popup ends the click with nothing sent.
			if (1 != yesNo) yield break;

			int result = 0;
			string code = string.Empty;
			string message = string.Empty;
			MobileManager.Instance.kakaoSendMessage("2629", friend_.userid, null, null, 
				() => { result = 1; }, (string c, string m) => { result = -1; code = c; message = m; });
			// result 0 means pending; success sets it to 1, and failure sets it to -1 with the
			// error code and text.
			while (0 == result)
			{
				yield return new WaitForSeconds(0.1f);
			}
			if (-1 == result)
			{
				msg = Table.GetKakaoErrorString(code, message);
				yield return StartCoroutine(UIPopupMgr.SetYes(msg));
				yield break;
			}

			// The button is disabled only after the message send has succeeded, before the server
			// request.
			btnInvite_.spriteName = "Menu_B_Invite_BW";
			btnInvite_.GetComponent<BoxCollider>().enabled = false;
			friend_.tLastInviteTime = Time.realtimeSinceStartup + 31 * 24 * 60 * 60;

			// result is reset to -1 as the pending marker for the server request, whose success
			// sets 0 and whose failure sets the error code.
			result = -1;
			Network.Inst.SendMSNGMessageSendREQ(0,
												0,
												0,
												0,
												6,
												0,
												0,
												0,
												0,
												string.Empty,
												string.Empty,
												string.Empty,
												(ushort t) => { result = 0; },
												(ushort e) => { result = e; });
			while (-1 == result)
			{
				yield return new WaitForSeconds(0.1f);
			}
			// A server error only shows a popup; the reward processing below runs either way.
			if (0 != result)
			{
				msg = string.Format("{0}\n(Error = {1})", Table.GetErr((uint)result), result);
				yield return StartCoroutine(UIPopupMgr.SetYes(msg));
			}

			yield return StartCoroutine(Database.inviteReward.ProcessReward());
		}
		finally
		{
			UIPopupMgr.Cover_Off();

            isGridWorking_ = false;
		}
	}
}
