/*
 * Fills one row of the world ranking list, or the player's own row, and handles its two buttons.
 * Init caches the child widgets and wires the photo to OnShowUserInfo and the VS button to
 * OnClickButton. SetItem redraws the row from Database.rankList.listWorld at an index, while
 * SetMyItem draws it from Database.userInfo and leaves user_ unset. On the player's own row the
 * button toggles whether challenges are accepted; on another user's row it starts a match.
 * UpdateContents asks Database to load entries after lastIndex.
 */
using UnityEngine;
using System.Collections;

public class RankItem : InGrid
{
	/// <summary>
	/// Shared by all rank rows; set while a button flow runs so clicks on any row are ignored.
	/// </summary>
	public static bool isGridWorking_ = false;

	MSNGRankListRES.User user_;
	ulong ullGameID_;
	/// <summary>
	/// A value of 1 shows the active VS sprite and keeps another user's button clickable.
	/// </summary>
	byte ucChallengeFlag_;
	
	UISprite frame_;
	UISprite rankImage_;
	UILabel rankText_;
	UISprite photoFrame_;
	UILabel nickName_;
	UISprite button_;
	UILabel level_;
	UILabel trophyCount_;
	UILabel score_;
	UISprite btnDelete_;

	public void Init(int index)
	{
		frame_ = gameObject.Get<UISprite>("frame");
		rankImage_ = gameObject.Get<UISprite>("rank/image");
		rankText_ = gameObject.Get<UILabel>("rank/text");
		photoFrame_ = gameObject.Get<UISprite>("photoFrame");
		level_ = gameObject.Get<UILabel>("photoFrame/level");
		nickName_ = gameObject.Get<UILabel>("nickName");
		button_ = gameObject.Get<UISprite>("button");
		trophyCount_ = gameObject.Get<UILabel>("trophyCount");
		score_ = gameObject.Get<UILabel>("score");

		Create_button(photoFrame_.gameObject, "OnShowUserInfo");
		Create_button(button_.gameObject, "OnClickButton");

		SetItem(index);
	}

	public override void SetItem(int index)
	{
		// An out-of-range index leaves the row's previous contents unchanged.
		if (index < 0 || index >= Database.rankList.listWorld.Count)
			return;

		user_ = Database.rankList.listWorld[index];
		ullGameID_ = user_.ullGameID;
		// The buddy list entry wins over the rank list value, so a flag changed locally is
		// reflected here.
		if (Database.buddyList.IsExistByGID(user_.ullGameID))
			ucChallengeFlag_ = Database.buddyList.GetByGID(user_.ullGameID).ucChallengeFlag;
		else
			ucChallengeFlag_ = user_.ucChallengeFlag;
		
		base.SetItem(index);

		if (ullGameID_ == Network.Inst.GameID)
			frame_.spriteName = "Menu_Frame_MyInfo";
		else
			frame_.spriteName = "Menu_Frame_02";
		
		// Ranks 1 to 3 use an image such as Menu_IMG_Ranking_3, with rank 1 raised 6 units; rank 4
		// and higher show the number as text.
		int rank = user_.usRank;
		if (rank < 4)
		{
			rankImage_.gameObject.SetActive(true);
			rankText_.gameObject.SetActive(false);
			rankImage_.spriteName = string.Format("Menu_IMG_Ranking_{0}", rank);
			if (rank == 1)
				rankImage_.transform.localPosition = new Vector3(0, 6, 0);
			else
				rankImage_.transform.localPosition = Vector3.zero;
			rankImage_.MakePixelPerfect();
		}
		else
		{
			rankImage_.gameObject.SetActive(false);
			rankText_.gameObject.SetActive(true);
			rankText_.text = string.Format("{0}", rank);
		}

		// 이미지 적용
		if (user_.uiImgFlag == (uint)GameMgr.UpdateImageAccept.Accept && user_.szImgUrl != string.Empty)
		{
			// A URL photo is used only when the image flag is Accept and the URL is non-empty;
			// otherwise the level-based image is drawn.
			Database.Inst.CreatePhotoForRank(photoFrame_, user_.szImgUrl);
		}
		else
		{
			Database.Inst.CreatePhotoForRank(photoFrame_, (byte)user_.uiLevel);
		}

		level_.text = string.Format("{0}", user_.uiLevel);
		nickName_.text = user_.szNickName;
		// N0 adds group separators according to the current culture with no decimals.
		trophyCount_.text = string.Format("{0:N0}", user_.uiTrophy);
		score_.text = string.Format("{0:N0}", user_.uiCurScore);

		if (ullGameID_ == Network.Inst.GameID)
		{
			button_.spriteName = ucChallengeFlag_ == 1 ? "Menu_B_VS_ON" : "Menu_B_VS_OFF";
		}
		else
		{
			button_.spriteName = ucChallengeFlag_ == 1 ? "Menu_B_VS_Normal" : "Menu_B_VS_NON";
		}
		button_.MakePixelPerfect();
		
		// The player's own row stays clickable so the flag can always be toggled; other rows only
		// when challenges are allowed.
		if (ullGameID_ == Network.Inst.GameID)
		{
			button_.GetComponent<BoxCollider>().enabled = true;
		}
		else
		{
			button_.GetComponent<BoxCollider>().enabled = (ucChallengeFlag_ == 1) ? true : false;
		}

	}
	
	public void SetMyItem()
	{
		Database.USERInfo user = Database.userInfo;
		Database.Buddy buddy = Database.buddyList.GetByGID(user.ullGameID);
		ullGameID_ = user.ullGameID;
		ucChallengeFlag_ = buddy.ucChallengeFlag;
		
		// Uses the player's world score rank; above 500 the text shows "-", so 42 shows "42" and
		// 600 shows "-".
		uint rank = user.uiWorldScoreRank;
		if (rank < 4)
		{
			rankImage_.gameObject.SetActive(true);
			rankText_.gameObject.SetActive(false);
			rankImage_.spriteName = string.Format("Menu_IMG_Ranking_{0}", rank);
			if (rank == 1)
				rankImage_.transform.localPosition = new Vector3(0, 6, 0);
			else
				rankImage_.transform.localPosition = Vector3.zero;
			rankImage_.MakePixelPerfect();
		}
		else
		{
			rankImage_.gameObject.SetActive(false);
			rankText_.gameObject.SetActive(true);
			rankText_.text = rank < 501 ? rank.ToString() : "-";
		}
		
		if (user.ucImgFlag == (byte)GameMgr.UpdateImageAccept.Accept)
		{
			Database.Inst.CreatePhoto(photoFrame_, ullGameID_, false);
		}
		else
		{
			Database.Inst.CreatePhotoForRank(photoFrame_, (byte)user.Level);
		}

		level_.text = string.Format("{0}", user.Level);
		nickName_.text = user.szNickName;
		trophyCount_.text = string.Format("{0:N0}", user.uiTrophy);
		// An unranked player's score is ulong.MaxValue (ProcessRankList), shown as "-" like the rank.
		score_.text = user.ullRankingScore != ulong.MaxValue ? string.Format("{0:N0}", user.ullRankingScore) : "-";
		
		button_.spriteName = ucChallengeFlag_ == 1 ? "Menu_B_VS_ON" : "Menu_B_VS_OFF";
		button_.MakePixelPerfect();
		button_.GetComponent<BoxCollider>().enabled = true;
	}
	
	void OnShowUserInfo()
	{
		SceneMgr.menu.Mgr.btnClickSound();
		
		SceneMgr.menu.Mgr.SendMessage("ShowUserInfo", ullGameID_);
	}
	
	/// <summary>
	/// The flag is cleared only after ClickButton_Buddy finishes, covering both its branches.
	/// </summary>
	IEnumerator OnClickButton()
	{
		if (isGridWorking_)
			yield break;
		
		UIMenuMgr Mgr = SceneMgr.menu.Mgr;
		if (Mgr == null)
			yield break;
		
		isGridWorking_ = true;
		Mgr.btnClickSound();

		yield return StartCoroutine(ClickButton_Buddy());
		
		isGridWorking_ = false;
	}

	IEnumerator ClickButton_Buddy()
	{
		if (ullGameID_ == Network.Inst.GameID)
		{
			// The finally runs even when the player declines and the coroutine yield breaks, so
			// the cover is always removed.
			try
			{
				UIPopupMgr.Cover_On();

				int yesNo = 0;
				string msg;
				if (ucChallengeFlag_ == 1)
				{
					msg = Table.GetText(1030009, "친구들이 나에게 도전장을\n보내지 못하게 할까요?");
				}
				else
				{
					msg = Table.GetText(1030010, "친구들이 나에게 도전장을\n보낼 수 있게 할까요?");
				}
				yield return StartCoroutine(UIPopupMgr.SetYesNo(msg, r => yesNo = r, false));
				if (yesNo != 1)
					yield break;

				int result = -1;
				byte type = 0, value = 0;
				// Sends the inverse of the current flag: 1 becomes 0, any other value becomes 1.
				Network.Inst.SendUSERFlagChangeREQ((byte)UserFlag.Challenge, ucChallengeFlag_ == 1 ? (byte)0 : (byte)1,
				(t, v) =>
				{
					result = 0;
					type = t;
					value = v;
				},
				error => 
				{
					result = error;
				});
				
				while (result == -1)
				{
					yield return new WaitForSeconds(0.1f);
				}

				if (result == 0)
				{
					// The result is applied only when the reply is for the challenge flag; the
					// button sprite, this row and the buddy entry all take the server's value.
					if (type == (byte)UserFlag.Challenge)
					{
						button_.spriteName = value == 1 ? "Menu_B_VS_ON" : "Menu_B_VS_OFF";
						ucChallengeFlag_ = value;
						Database.buddyList.GetByGID(ullGameID_).ucChallengeFlag = value;
						
						UIMenuMgr.GameObjectLobby goLobby = SceneMgr.menu.Mgr.goLobby;
						// A null user_ means this row was drawn by SetMyItem, so the buddy rank
						// list is refreshed; otherwise the separate my-info row is redrawn so both
						// views agree.
						if (user_ == null)
						{
							goLobby.entireRankGridBuddy.Get<UIVirtualList>().Invalidate();
						}
						else
						{
							goLobby.entireRankMyInfo.Get<RankItem>().SetMyItem();
						}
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
			// Another user's row builds a match request from the cached user_ with no message
			// index and hands it to onGameStart through the database.
			USERGameStartREQ req = new USERGameStartREQ();
			req.ucGameType = (byte)GameMgr.eMatchType.Match;
			req.uiReqLevel = user_.uiLevel;
			req.ullMsgIdx = 0;
			req.ullReqGameID = ullGameID_;
			req.szReqNickName = user_.szNickName;

			Database.Inst.gameStartREQ = req;
			SceneMgr.menu.Mgr.SendMessage("onGameStart");
		}
	}

	public override void UpdateContents(int lastIndex)
	{
		// Runs on this row because StartCoroutine needs a MonoBehaviour; the loading itself is
		// done by Database.
		StartCoroutine(Database.Inst.ProcessNextRankList(lastIndex));
	}
}
