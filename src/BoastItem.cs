using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Row of the brag popup: a friend who plays (KakaoFriends.appFriends[index], the buddy list
/// without the player) and a button that sends the captured screen to that friend.
/// </summary>
public class BoastItem : InGrid
{
	public enum BoastType { WeeklyRank, UserInfo, LevelUp, RankUp }

	// 자랑하기 팝업을 열기 전에 설정
	public static BoastType boastType_;
	public static int boastLevel_;
	public static int boastRank_;
	public static int screenYOffset;
	public static string imagePath_;	// 캡쳐한 화면 PNG, 없으면 null

	public static bool isGridWorking_ = false;

	private KakaoFriends.Friend friend_;
	private Database.Buddy buddy_;

	private UISprite photoFrame_;
	private UILabel nickName_;
	private UISprite button_;

	public void Init(int index)
	{
		photoFrame_ = gameObject.Get<UISprite>("photoFrame");
		nickName_ = gameObject.Get<UILabel>("nickName");
		button_ = gameObject.Get<UISprite>("button");

		Create_button(button_.gameObject, "OnBoast");

		SetItem(index);
	}

	public override void SetItem(int index)
	{
		if (index < 0 || index >= KakaoFriends.Instance.appFriends.Count) return;

		friend_ = KakaoFriends.Instance.appFriends[index];
		buddy_ = Database.buddyList.GetByLID(ulong.Parse(friend_.userid));

		base.SetItem(index);

		Database.Inst.CreatePhoto(photoFrame_, friend_.userid, false);
		nickName_.text = friend_.nickname;
		// tLastBoastTime is on the realtimeSinceStartup clock, like the seed time.
		button_.GetComponent<BoxCollider>().enabled = buddy_ == null || buddy_.tLastBoastTime <= Time.realtimeSinceStartup;
	}

	IEnumerator OnBoast()
	{
		if (isGridWorking_) yield break;

		try
		{
			isGridWorking_ = true;
			SceneMgr.menu.Mgr.btnClickSound();

			string msg;
			if (friend_.messageBlocked || (buddy_ != null && buddy_.ucKakaoFlag == 0))
			{
				msg = "카카오톡 메시지 받기를 거부한 친구입니다.";
				yield return StartCoroutine(UIPopupMgr.SetYes(msg));
				yield break;
			}

			int yesNo = 0;
			msg = string.Format("{0} 님에게 카카오톡으로\n자랑 메시지를 보내시겠어요?", friend_.nickname);
			yield return StartCoroutine(UIPopupMgr.SetYesNo(msg, (int r) => { yesNo = r; }));
			if (1 != yesNo) yield break;

			Dictionary<string, string> metaInfo = new Dictionary<string, string>();
			metaInfo["sender_name"] = KakaoLocalUser.Instance.nickName;
			if (boastType_ == BoastType.LevelUp)
				metaInfo["level"] = boastLevel_.ToString();
			else if (boastType_ != BoastType.UserInfo)
				metaInfo["rank"] = boastRank_.ToString();

			int result = 0;
			string code = string.Empty;
			string message = string.Empty;
			// 2603 is the one message template the game sends with a captured image.
			MobileManager.Instance.kakaoSendMessage("2603", friend_.userid, metaInfo, imagePath_,
				() => { result = 1; }, (string c, string m) => { result = -1; code = c; message = m; });
			while (0 == result)
			{
				yield return new WaitForSeconds(0.1f);
			}

			if (-1 == result)
			{
				msg = Table.GetKakaoErrorString(code, message);
			}
			else
			{
				// One brag per friend a day.
				if (buddy_ != null) buddy_.tLastBoastTime = Time.realtimeSinceStartup + 24 * 60 * 60;
				button_.GetComponent<BoxCollider>().enabled = false;
				msg = string.Format("{0} 님에게 자랑 메시지를 보냈습니다.", friend_.nickname);
			}
			yield return StartCoroutine(UIPopupMgr.SetYes(msg));
		}
		finally
		{
			isGridWorking_ = false;
		}
	}
}
