/*
 * Fills one row of the lobby ranking from Database.buddyList with a rank badge or number, photo,
 * level, nickname and score. It also wires buttons to view user info, challenge and send a seed.
 * On the player's own row, the challenge and seed buttons instead toggle the player's flags on the
 * server. Five rank badge prefabs are loaded once into a static map and moved under whichever row
 * currently holds ranks 1 to 5, since rows are refilled through SetItem. After a seed is sent, a
 * countdown coroutine shows the remaining wait on the seed button.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LobbyUser : InGrid
{
	/// <summary>
	/// Static: the first row to run Init loads the badges for ranks 1 to 5, and all rows share
	/// them.
	/// </summary>
	public static Dictionary<int, Transform> dicRank_ = null;

	private Database.Buddy buddy_;

	private UISprite frame_;
	private UILabel rankLabel_;
	private Transform transRankLabel_;
	private UISprite photoFrame_;
	private UILabel level_;
	private UILabel nickName_;
	private UILabel score_;
	private UISprite btnVS_;
	private UISprite btnSeed_;
	private UILabel btnSeedLabel_;
	/// <summary>
	/// True while the seed button shows a countdown; ShowSeedTime keeps looping while it stays
	/// true.
	/// </summary>
	private bool showRestTime_;

	/// <summary>
	/// Holds the index currently shown. The value -2 differs from every valid index and from
	/// SetSeedState's -1 default, so the first SetItem counts as a change.
	/// </summary>
	int index_ = -2;

	public LobbyUser()
	{
	}

	/// <summary>
	/// Instantiates a prefab from UI/Prefab and parents it at unit scale; returns null if the
	/// instance is missing.
	/// </summary>
	private Transform Load(string prefab, Transform parent)
	{
		GameObject go = Instantiate(Resources.Load("UI/Prefab/" + prefab)) as GameObject;
		if (!go) return null;
		Transform trans = go.transform;
		trans.parent = parent;
		trans.localScale = Vector3.one;
		return trans;
	}

	public void Init(int index)
	{
		if (null == dicRank_)
		{
			dicRank_ = new Dictionary<int, Transform>();

			// The badges live under the row's grandparent until SetItem moves one under a rank
			// label.
			Transform parent = transform.parent.parent;
			dicRank_[0] = Load("WeekRank1", parent);
			dicRank_[1] = Load("WeekRank2", parent);
			dicRank_[2] = Load("WeekRank3", parent);
			dicRank_[3] = Load("WeekRank4", parent);
			dicRank_[4] = Load("WeekRank5", parent);
		}

		frame_ = gameObject.Get<UISprite>("frame");
		rankLabel_ = gameObject.Get<UILabel>("rankLabel");
		transRankLabel_ = rankLabel_.transform;
		photoFrame_ = gameObject.Get<UISprite>("photoFrame");
		level_ = gameObject.Get<UILabel>("photoFrame/levelBack/level");
		nickName_ = gameObject.Get<UILabel>("nickName");
		score_ = gameObject.Get<UILabel>("score");
		btnVS_ = gameObject.Get<UISprite>("btnVS");
		btnSeed_ = gameObject.Get<UISprite>("btnSeed");
		btnSeedLabel_ = gameObject.Get<UILabel>("btnSeed/Label");

		Create_button(photoFrame_.gameObject, "OnShowUserInfo");
		Create_button(btnVS_.gameObject, "OnVS");
		Create_button(btnSeed_.gameObject, "OnSeed");

		SetItem(index);
	}

	public override void SetItem(int index)
	{
		// An out-of-range index leaves the row as it was.
		if (index < 0 || index >= Database.buddyList.list.Count)
		{
			return;
		}

		base.SetItem(index);

		buddy_ = Database.buddyList.list[index];

		// The player's own row gets a separate frame sprite.
		if (buddy_.ullFriendGID == Network.Inst.GameID)
		{
			frame_.spriteName = "Menu_Frame_MyInfo";
		}
		else
		{
			frame_.spriteName = "Menu_Frame_02";
		}

		// Indices 0 to 4 take the matching shared badge and clear the number; moving the badge
		// here takes it away from whichever row held it before.
		if (index < 5)
		{
			rankLabel_.text = string.Empty;
			Transform trans = dicRank_[index];
			trans.gameObject.SetActive(true);
			trans.parent = transRankLabel_;
			trans.localPosition = Vector3.zero;
		}
		else
		{
			// From index 5 on, the rank shows as a number, e.g. index 5 shows 6, and any badge
			// left from earlier use of this row is hidden.
			rankLabel_.text = (index + 1).ToString();
			if (0 < transRankLabel_.childCount)
			{
				transRankLabel_.GetChild(0).gameObject.SetActive(false);
			}
		}

		Database.Inst.CreatePhoto(photoFrame_, buddy_.ullLoginID.ToString(), false);
		level_.text = string.Format("{0}", buddy_.ucLevel);
		nickName_.text = buddy_.szFriendNick;
		score_.text = string.Format("{0:N0}", buddy_.uiCurScore);

		SetChallengeState(buddy_.ullFriendGID, buddy_.ucChallengeFlag);
		// index_ still holds the previous index here; SetSeedState compares against it to decide
		// whether to restart the countdown.
		SetSeedState(buddy_.ullFriendGID, buddy_.ucHeartFlag, buddy_.tLastHeartTime, index);

        index_ = index;
	}

	void OnShowUserInfo()
	{
		SceneMgr.menu.Mgr.btnClickSound(); 
		// Passes the friend's game ID by method name to the menu manager.
		SceneMgr.menu.Mgr.SendMessage("ShowUserInfo", 
			buddy_.ullFriendGID);
	}

	IEnumerator OnVS()
	{
		// On the player's own row, this asks for confirmation and toggles the challenge flag; on
		// another row, it starts a game against that friend if the friend accepts challenges.
		if (buddy_.ullFriendGID == Network.Inst.GameID)
		{
			SceneMgr.menu.Mgr.btnClickSound();

			try
			{
				UIPopupMgr.Cover_On();

				int yesNo = 0;
				string msg = string.Empty;

				if (1 == buddy_.ucChallengeFlag)
				{
					msg = Table.GetText(1030009, "친구들이 나에게 도전장을\n보내지 못하게 할까요?");
				}
				else
				{
					msg = Table.GetText(1030010, "친구들이 나에게 도전장을\n보낼 수 있게 할까요?");
				}
				yield return StartCoroutine(UIPopupMgr.SetYesNo(msg, (int r) => { yesNo = r; }));
				if (1 != yesNo) yield break;

				int result = -1;
				byte type = 0;
				byte value = 0;
				// Requests the opposite of the current flag, e.g. 1 becomes 0; result stays -1
				// until a callback sets 0 or the error code.
				Network.Inst.SendUSERFlagChangeREQ((byte)UserFlag.Challenge, 
					(byte)(1 == buddy_.ucChallengeFlag ? 0 : 1),
					(byte t, byte v) => { result = 0; type = t; value = v; }, 
					(ushort e) => { result = e; });

				while (-1 == result)
				{
					yield return new WaitForSeconds(0.1f);
				}

				if (0 == result)
				{
					// The new value is applied only when the reply's type is 3.
					if (3 == type)
					{
						buddy_.ucChallengeFlag = value;
						SetChallengeState(buddy_.ullFriendGID, value);
					}
				}
				else
				{
					yield return StartCoroutine(UIPopupMgr.ShowError((uint)result));
				}
			}
			finally
			{
				UIPopupMgr.Cover_Off();
			}
		}
		else
		{
			if (1 == buddy_.ucChallengeFlag)
			{
				SceneMgr.menu.Mgr.btnClickSound();

				// The start request is stored on Database.Inst before onGameStart is sent to the
				// menu manager.
				USERGameStartREQ req = new USERGameStartREQ();
				req.ucGameType = 1;
				req.uiReqLevel = buddy_.ucLevel;
				req.ullMsgIdx = 0;
				req.ullReqGameID = buddy_.ullFriendGID;
				req.szReqNickName = buddy_.szFriendNick;
				Database.Inst.gameStartREQ = req;
				SceneMgr.menu.Mgr.SendMessage("onGameStart");
			}
		}
	}

	IEnumerator OnSeed()
	{
		if (buddy_.ullFriendGID == Network.Inst.GameID)
		{
			SceneMgr.menu.Mgr.btnClickSound();

			int result = -1;
			byte type = 0;
			byte value = 0;
			// Toggles flag type 1, the type that the reply check below expects.
			Network.Inst.SendUSERFlagChangeREQ(1,
				(byte)(1 == buddy_.ucHeartFlag ? 0 : 1),
				(byte t, byte v) => { result = 0; type = t; value = v; },
				(ushort e) => { result = e; });

			while (-1 == result)
			{
				yield return new WaitForSeconds(0.1f);
			}

			if (0 == result)
			{
				if (1 == type)
				{
					buddy_.ucHeartFlag = value;
					// Passing 0 as the wait time shows the plain on/off sprite with no countdown.
					SetSeedState(buddy_.ullFriendGID, value, 0.0f);
				}
			}
			else
			{
				yield return StartCoroutine(UIPopupMgr.ShowError((uint)result));
			}
		}
		else
		{
			// Other rows send a seed only while that friend's heart flag is 1.
			if (1 == buddy_.ucHeartFlag)
			{
				SceneMgr.menu.Mgr.btnClickSound();
				yield return StartCoroutine(SendSeed());
			}
		}
	}

	/// <summary>
	/// On the own row the button is always clickable so the flag can be toggled; on other rows it
	/// is clickable only while the friend accepts challenges.
	/// </summary>
	private void SetChallengeState(ulong ullGameID, byte ucChallengeFlag)
	{
		if (ullGameID == Network.Inst.GameID)
		{
			btnVS_.spriteName = 1 == ucChallengeFlag ? "Menu_B_VS_ON" : "Menu_B_VS_OFF";
			btnVS_.GetComponent<BoxCollider>().enabled = true;
		}
		else
		{
			btnVS_.spriteName = 1 == ucChallengeFlag ? "Menu_B_VS_Normal" : "Menu_B_VS_NON";
			btnVS_.GetComponent<BoxCollider>().enabled = 1 == ucChallengeFlag ? true : false;
		}
	}

	private void SetSeedState(ulong ullGameID, byte ucSeedFlag, float tLastHeartTime, int index = -1)
	{
		// A running countdown is stopped and hidden only when the row now shows a different index;
		// on a refresh of the same index, it keeps running.
		if (showRestTime_)
		{
			showRestTime_ = false;

			if (index_ != index)
			{
				// The coroutine is started by name below, which lets this string-based stop end
				// it.
				StopCoroutine("ShowSeedTime");
				btnSeedLabel_.gameObject.SetActive(false);
			}
		}

		if (ullGameID == Network.Inst.GameID)
		{
			btnSeed_.spriteName = 1 == ucSeedFlag ? "Menu_B_AP_ON" : "Menu_B_AP_OFF";
			btnSeed_.MakePixelPerfect();
			btnSeed_.GetComponent<BoxCollider>().enabled = true;
		}
		else
		{
			// On other rows, flag 0 disables the button, and a set flag with no wait time allows
			// sending. A pending wait shows a countdown frame at a fixed 56 by 58 size.
			if (0 == ucSeedFlag)
			{
				btnSeed_.spriteName = "Menu_B_Off_Normal";
				btnSeed_.MakePixelPerfect();
				btnSeed_.GetComponent<BoxCollider>().enabled = false;
			}
			else
			{
				if (0 == tLastHeartTime)
				{
					btnSeed_.spriteName = "Menu_B_Send_Normal";
					btnSeed_.MakePixelPerfect();
					btnSeed_.GetComponent<BoxCollider>().enabled = true;
				}
				else
				{
					btnSeed_.spriteName = "Menu_Frame_03";
					btnSeed_.width = 56;
					btnSeed_.height = 58;
					btnSeed_.GetComponent<BoxCollider>().enabled = false;
					showRestTime_ = true;

                    // Calls with the default index -1 always restart the countdown, since index_
                    // is a valid index by then; e.g. SendSeed passes -1 after a send and starts it
                    // with the new end time.
                    if (index_ != index)
					{
						StartCoroutine("ShowSeedTime", tLastHeartTime);
					}
				}
			}
		}
	}

	/// <summary>
	/// Refreshes the label every half second. Once endTime passes, it clears the wait and calls
	/// SetSeedState with 0 so the send button returns.
	/// </summary>
	IEnumerator ShowSeedTime(float endTime)
	{
		btnSeedLabel_.gameObject.SetActive(true);

		SetTime(endTime);

		WaitForSeconds wait = new WaitForSeconds(0.5f);

		// The loop also ends when SetSeedState clears showRestTime_.
		while (showRestTime_)
		{
			yield return wait;

			if (endTime <= Time.realtimeSinceStartup)
			{
				btnSeedLabel_.gameObject.SetActive(false);
				showRestTime_ = false;
				buddy_.tLastHeartTime = 0.0f;
				SetSeedState(buddy_.ullFriendGID, buddy_.ucHeartFlag, 0.0f);
				yield break;
			}

			SetTime(endTime);
		}
	}

	private void SetTime(float time)
	{
		// Only the minutes and seconds parts are shown, e.g. 125 seconds left shows 02:05, and
		// 3700 seconds shows 01:40 because the hour part is dropped.
		System.TimeSpan ts = System.TimeSpan.FromSeconds(time - Time.realtimeSinceStartup);
		btnSeedLabel_.text = string.Format(Table.GetText(1030012, "{0:00}:{1:00}"), 
			ts.Minutes, ts.Seconds);
	}

	/// <summary>
	/// Optionally sends a gift message through MobileManager, then asks the server to deliver the
	/// seed. It stops early only if the friend lookup or the message send fails.
	/// </summary>
	IEnumerator SendSeed()
	{
		try
		{
            UIPopupMgr.Cover_On();

			int result = 0;
			string receiverId = buddy_.ullLoginID.ToString();

				KakaoFriends.Friend friend = KakaoFriends.Instance.GetAppFriend(receiverId);
				if (null == friend)
				{
					yield break;
				}

				string msg = string.Empty;
				// A friend who refuses messages gets only a notice popup; the server send below
				// still happens.
				if (0 == buddy_.ucKakaoFlag || friend.messageBlocked)
				{
					msg = "카카오톡 메시지 받기를 거부한 친구입니다.\n게임 내 메시지함으로만 전달됩니다.";
					yield return StartCoroutine(UIPopupMgr.SetYes(msg));
				}
				else
				{
					int yesNo = 0;
					msg = string.Format("{0} 님에게 카카오톡으로\n씨앗 선물 메시지를 보내시겠어요?", buddy_.szFriendNick);
					yield return StartCoroutine(UIPopupMgr.SetYesNo(msg, (int r) => { yesNo = r; }));
					// Declining skips the message but still sends the seed through the server.
					if (1 == yesNo)
					{
						string code = string.Empty;
						string message = string.Empty;
						Dictionary<string, string> metaInfo = new Dictionary<string, string>();
						metaInfo["sender_name"] = KakaoLocalUser.Instance.nickName;
						MobileManager.Instance.kakaoSendMessage("2597", receiverId, metaInfo, null,
							() => { result = 1; }, (string c, string m) => { result = -1; code = c; message = m; });
						while (0 == result)
						{
							yield return new WaitForSeconds(0.1f);
						}
						if (-1 == result)
						{
							msg = Table.GetKakaoErrorString(code, message);
							yield return StartCoroutine(UIPopupMgr.SetYes(msg));
							// A failed message send stops here, so the server request is not made.
							yield break;
						}
					}
				}

			// -1 is the pending marker; success sets result to 0 and stores the remaining wait in
			// seconds.
			result = -1;
			ushort usRemainTime = 0;
			
			Network.Inst.SendMSNGMessageSendREQ(buddy_.ullFriendGID,
			                                    0,
			                                    0,
			                                    0,
			                                    1,
			                                    0,
			                                    0,
			                                    0, 
			                                    0,
			                                    string.Empty,
			                                    string.Empty,
			                                    string.Empty, 
			                                    (ushort t) => { result = 0; usRemainTime = t; },
			                                    (ushort e) => { result = e; });

			while(-1 == result)
			{
				yield return new WaitForSeconds(0.1f);
			}

			if (0 != result)
			{
				msg = string.Format(Table.GetText(1030013, "씨앗을 보낼 수 없습니다.\n(Error = {0})"), result);
			}
			else
			{
				// The wait end is realtimeSinceStartup plus the remaining seconds minus one, e.g.
				// at 1000 with 3600 left it is 4599.
				buddy_.tLastHeartTime = Time.realtimeSinceStartup + usRemainTime - 1;
				SetSeedState(buddy_.ullFriendGID, 1, buddy_.tLastHeartTime);
				msg = string.Format(Table.GetText(1030014, "{0} 님에게 씨앗을 보냈습니다."), buddy_.szFriendNick);
			}
			yield return StartCoroutine(UIPopupMgr.SetYes(msg));
		}
		finally
		{
			UIPopupMgr.Cover_Off();
		}
	}
}
