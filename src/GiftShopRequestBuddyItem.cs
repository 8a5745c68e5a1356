/*
 * Shows one friend in the gift request list. On click, it sends that friend a request message
 * through MobileManager for the gift type of the previous menu state. A static map keyed by friend
 * game ID keeps one row per friend, and a static flag shared by all rows blocks overlapping
 * clicks. Before sending, the handler checks that the friend is an app friend who accepts
 * messages, enforces a per-friend, per-type cooldown stored in Settings, and asks for
 * confirmation. It then polls callback-set locals until the send finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GiftShopRequestBuddyItem : InGrid
{
	/// <summary>
	/// Maps a friend game ID to its row; Init refuses a second row for the same ID.
	/// </summary>
	public static Dictionary<ulong, GiftShopRequestBuddyItem> grid_ = new Dictionary<ulong, GiftShopRequestBuddyItem>();

	private Database.Buddy buddy_;

	public static bool isGridWorking_ = false;

	void Awake()
	{
		// Rebuilds the shared map if it has been set to null; Init calls this directly so the map
		// exists before use.
		if (null == grid_)
		{
			grid_ = new Dictionary<ulong, GiftShopRequestBuddyItem>();
		}
	}

	public void Init(int index, Database.Buddy buddy)
	{
		Awake();

		// A duplicate game ID returns before buddy_ is set, so that row shows no data and its
		// button stays unwired.
		if (grid_.ContainsKey(buddy.ullFriendGID)) return;
		grid_.Add(buddy.ullFriendGID, this);

		buddy_ = buddy;

		Database.Inst.CreatePhoto(gameObject.Get<UISprite>("photoFrame"), 
			buddy.ullLoginID.ToString(), false);
		gameObject.Get<UILabel>("Label").text = buddy.szFriendNick;
		gameObject.Get<UISprite>("btnSelect").spriteName = "Menu_B_AskGiftS_Normal";

		GameObject go = gameObject.Get("btnSelect");
		Create_button(go, "ClickButton");
	}

	IEnumerator ClickButton()
	{
		if (isGridWorking_) yield break;

		try
		{
			isGridWorking_ = true;

			SceneMgr.menu.Mgr.btnClickSound();
			UIPopupMgr.Cover_On();

			string templateId = string.Empty;

			// Only the three gift states give a template id; any other state skips straight to
			// finally.
			switch (SceneMgr.menu.Mgr.BeforeState)
			{
			case UIMenuMgr.StateMgr.State.Gift_Star:
				templateId = "2592";
				break;

			case UIMenuMgr.StateMgr.State.Gift_Gold:
				templateId = "2593";
				break;

			case UIMenuMgr.StateMgr.State.Gift_Seed:
				templateId = "2594";
				break;
			}
			if (templateId != string.Empty)
			{
				string receiverId = buddy_.ullLoginID.ToString();

					KakaoFriends.Friend friend = KakaoFriends.Instance.GetAppFriend(receiverId);
					// If the friend is not an app friend, nothing is sent, and finally still
					// clears the cover and the flag.
					if (null == friend)
					{
						yield break;
					}

					string msg = string.Empty;
					if (0 == buddy_.ucKakaoFlag || friend.messageBlocked)
					{
						msg = "카카오톡 메시지 받기를 거부한 친구입니다.";
						yield return StartCoroutine(UIPopupMgr.SetYes(msg));
					}
					else
					{
						int timeLimit = 1;
						// The key combines the friend game ID and the state name, e.g.
						// "1234_Gift_Gold_RequestTime", so each gift type has its own cooldown per
						// friend.
						string key = string.Format("{0}_{1}_RequestTime", 
							buddy_.ullFriendGID, SceneMgr.menu.Mgr.BeforeState);
						int requestTime = Settings.GetInt(key, 0);
						// A stored 0 means no request was ever sent; otherwise the stored value is
						// the time until which a repeat is refused with a popup.
						if (0 < requestTime)
						{
							if (Util.GetTimeT() < requestTime)
							{
								msg = string.Format("{0}분 이내에 카카오톡으로\n조르기 메시지를 다시 보내실 수 없어요.", timeLimit);
								yield return StartCoroutine(UIPopupMgr.SetYes(msg));
								yield break;
							}
						}

						int yesNo = 0;
						msg = string.Format("{0} 님에게 카카오톡으로\n조르기 메시지를 보내시겠어요?", buddy_.szFriendNick);
						// yesNo stays 0 unless the popup's callback sets it; only 1 continues.
						yield return StartCoroutine(UIPopupMgr.SetYesNo(msg, (int r) => { yesNo = r; }));
						if (1 == yesNo)
						{
							int result = 0;
							string code = string.Empty;
							string message = string.Empty;

							Dictionary<string, string> metaInfo = null;
							// Only this template carries extra data: the local user's nickname as
							// sender_name.
							if ("2594" == templateId)
							{
								metaInfo = new Dictionary<string, string>();
								metaInfo["sender_name"] = KakaoLocalUser.Instance.nickName;
							}
							MobileManager.Instance.kakaoSendMessage(templateId, receiverId, metaInfo, null, 
								() => { result = 1; }, (string c, string m) => { result = -1; code = c; message = m; });
							// result starts at 0; the success callback sets it to 1, and the
							// failure callback sets it to -1 and keeps the error code and text. It
							// is checked every 0.1 seconds.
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
								// The cooldown is recorded only after a successful send, e.g.
								// timeLimit 1 stores GetTimeT() + 60, and Flush writes it out
								// immediately.
								requestTime = Util.GetTimeT() + 60 * timeLimit;
								Settings.SetInt(key, requestTime);
								Settings.Flush();

								string temp = string.Empty;

								switch (SceneMgr.menu.Mgr.BeforeState)
								{
								case UIMenuMgr.StateMgr.State.Gift_Star:
									temp = "별";
									break;

								case UIMenuMgr.StateMgr.State.Gift_Gold:
									temp = "골드";
									break;

								case UIMenuMgr.StateMgr.State.Gift_Seed:
									temp = "씨앗";
									break;
								}

								msg = string.Format("{0}님에게\n{1} 조르기 메시지를 보냈습니다.", buddy_.szFriendNick, temp);
							}
							yield return StartCoroutine(UIPopupMgr.SetYes(msg));
						}
					}
			}
		}
		finally
		{
			// Runs on every exit, including the early yield breaks, so the cover is removed and
			// the shared flag is released.
			UIPopupMgr.Cover_Off();

			isGridWorking_ = false;
		}
	}
}
