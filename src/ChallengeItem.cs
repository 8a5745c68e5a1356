/*
 * Drives one list row that shows either a buddy or an incoming challenge, depending on whether
 * InitBuddy or InitChallenge set it up. Both paths cache the row's child widgets, register click
 * handlers by name and fill the row, and SetItem refills an already set-up row for another index.
 * Buddy rows map index 0 to the player's own record and other indexes to app friends. Their button
 * either toggles the player's challenge flag or starts a game against that buddy. Challenge rows
 * show a state-dependent button that accepts, shows a result or is disabled, plus a delete button,
 * and a static flag shared by all rows blocks overlapping clicks.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChallengeItem : InGrid
{
    /// <summary>
    /// These values are also sent as the game type in the start request, Buddy as 1 and Challenge
    /// as 2.
    /// </summary>
    public enum ItemType : byte { Buddy = 1, Challenge, };

    public static bool isGridWorking_ = false;
    ItemType itemType_;

	// buddy
	Database.Buddy buddy_;

	// challenge
    MSNGChallengeListRES.Challenge challenge_;

    UISprite frame_;
    UISprite photoFrame_;

    UILabel nickName_;
    UISprite button_;

    UILabel level_;
    UILabel trophyCount_;
    UILabel score_;

	UISprite btnDelete_;

    /// <summary>
    /// btnDelete is not looked up here, so buddy rows get no delete handler.
    /// </summary>
    public void InitBuddy(int index)
    {
        frame_ = base.gameObject.Get<UISprite>("frame");
        photoFrame_ = base.gameObject.Get<UISprite>("photoFrame");

        nickName_ = base.gameObject.Get<UILabel>("nickName");
        button_ = base.gameObject.Get<UISprite>("button");

        level_ = base.gameObject.Get<UILabel>("level");
        trophyCount_ = base.gameObject.Get<UILabel>("trophyCount");
        score_ = base.gameObject.Get<UILabel>("score");

        itemType_ = ItemType.Buddy;
        Create_button(photoFrame_.gameObject, "OnShowUserInfo");
        Create_button(button_.gameObject, "OnClickButton");

        SetBuddyItem(index);
    }

    public void InitChallenge(int index)
    {
        frame_ = base.gameObject.Get<UISprite>("frame");
        photoFrame_ = base.gameObject.Get<UISprite>("photoFrame");
        nickName_ = base.gameObject.Get<UILabel>("nickName");
        button_ = base.gameObject.Get<UISprite>("button");
        btnDelete_ = base.gameObject.Get<UISprite>("btnDelete");

        itemType_ = ItemType.Challenge;
        Create_button(photoFrame_.gameObject, "OnShowUserInfo");
        Create_button(button_.gameObject, "OnClickButton");
        Create_button(btnDelete_.gameObject, "OnClickButtonDelete");

        SetChallengeItem(index);
    }

    /// <summary>
    /// Dispatches on the kind chosen at Init, so a row stays a buddy row or a challenge row
    /// whatever index it is given.
    /// </summary>
    public override void SetItem(int index)
    {
        if (itemType_ == ItemType.Buddy)
        {
            SetBuddyItem(index);
        }
        else
        {
            SetChallengeItem(index);
        }
    }

    void SetBuddyItem(int index)
    {
        // An out-of-range index returns without calling base.SetItem, so the row keeps what it
        // showed before.
        if (index < 0 || index >= Database.buddyList.list.Count)
            return;

		// Index 0 is the player's own entry, and any index i above 0 reads appFriends[i - 1], so
		// index 3 maps to appFriends[2].
		if (index == 0)
		{ // my game id must be included at database
			buddy_ = Database.buddyList.GetByGID(Network.Inst.GameID);
		}
		else if (index > KakaoFriends.Instance.appFriends.Count)
		{
			// Friends removed below left no app friend for this slot.
			base.SetItem(index);
			return;
		}
		else
		{
            KakaoFriends.Friend kakaoFriend = KakaoFriends.Instance.appFriends[index - 1];
            // The friend's userid string is parsed as the login ID used to find the buddy record.
            buddy_ = Database.buddyList.GetByLID(ulong.Parse(kakaoFriend.userid));

            // Friends with no buddy record are removed, and the next one moves into the same slot.
            // When appFriends runs out, the row keeps only its name, so the list stays in order.
            while (buddy_ == null)
            {
                KakaoFriends.Instance.RemoveAppFriend(kakaoFriend);
                if (index > KakaoFriends.Instance.appFriends.Count)
                {
                    base.SetItem(index);
                    return;
                }
                kakaoFriend = KakaoFriends.Instance.appFriends[index - 1];
                buddy_ = Database.buddyList.GetByLID(ulong.Parse(kakaoFriend.userid));
            }
		}
        
        base.SetItem(index);

        // The player's own row gets a distinct frame, and its button shows whether the player
        // currently accepts challenges. Other rows show whether that buddy accepts them.
        if (buddy_.ullFriendGID == Network.Inst.GameID)
            frame_.spriteName = "Menu_Frame_07";
        else
            frame_.spriteName = "Menu_Frame_02";
            
        Database.Inst.CreatePhoto(photoFrame_, buddy_.ullLoginID.ToString(), false);
        
        level_.text = string.Format("{0}", buddy_.ucLevel);
        nickName_.text = buddy_.szFriendNick;
        trophyCount_.text = string.Format("{0:N0}", buddy_.uiTrophy);
        score_.text = string.Format("{0:N0}", buddy_.uiCurScore);

        if (buddy_.ullFriendGID == Network.Inst.GameID)
            button_.spriteName = buddy_.ucChallengeFlag == 1 ? "Menu_B_challengeON_Normal" : "Menu_B_challengeOFF_Normal";
        else
            button_.spriteName = buddy_.ucChallengeFlag == 1 ? "Menu_B_challenge_Normal" : "Menu_B_challenge_Dis";

        button_.MakePixelPerfect();

        // The collider is on for the player's own row so the flag can be toggled. For other rows
        // it is on only when ucChallengeFlag is 1, so a buddy who refuses challenges cannot be
        // clicked.
        if (buddy_.ullFriendGID == Network.Inst.GameID || buddy_.ucChallengeFlag == 1)
            button_.GetComponent<BoxCollider>().enabled = true;
        else
            button_.GetComponent<BoxCollider>().enabled = false;
    }

    void SetChallengeItem(int index)
    {
        // challengeList order sets the row order, and the row caches its Challenge so the click
        // handlers act on the entry shown.
        if (index < 0 || index >= Database.challengeList.list.Count)
            return;

        challenge_ = Database.challengeList.list[index];

        base.SetItem(index);

        Database.Inst.CreatePhoto(photoFrame_, challenge_.ullReqGameID, false);
        nickName_.text = challenge_.szReqNickName;

        // State 1 shows a disabled playing image with delete available, 2 an enabled accept button
        // with delete, and 3 an enabled result button with delete hidden. Any other uiMsgType
        // leaves the button and delete icon as an earlier fill set them.
        switch (challenge_.uiMsgType) // msg에 도전할 목록 보낸 상태
        {
            case 1: // 도전객이 결과 보는중
                button_.spriteName = "Menu_IMG_Playing";
                button_.MakePixelPerfect();
                button_.GetComponent<BoxCollider>().enabled = false;
                btnDelete_.gameObject.SetActive(true);
                break;
            case 2: // 응답 가능
                button_.spriteName = "Menu_B_VSAccept_Normal";
                button_.MakePixelPerfect();
                button_.GetComponent<BoxCollider>().enabled = true;
                btnDelete_.gameObject.SetActive(true);
                break;
            case 3: // 승패 확인
                button_.spriteName = "Menu_B_ResultView_Normal";
                button_.MakePixelPerfect();
                button_.GetComponent<BoxCollider>().enabled = true;
                btnDelete_.gameObject.SetActive(false);
                break;
        }
    }

    void OnShowUserInfo()
    {
        SceneMgr.menu.Mgr.btnClickSound();
        // User info is requested for the friend's game ID on buddy rows and the challenger's on
        // challenge rows, sent to the menu manager by method name.
        UInt64 gid = (itemType_ == ItemType.Buddy) ? buddy_.ullFriendGID : challenge_.ullReqGameID;
        SceneMgr.menu.Mgr.SendMessage("ShowUserInfo", gid);
    }

    IEnumerator OnClickButton()
    {
        if (isGridWorking_)
            yield break;

        // The null-manager check returns before the flag is set, so it cannot leave every row
        // locked.
        UIMenuMgr Mgr = SceneMgr.menu.Mgr;
        if (Mgr == null) yield break;
        
        // A coroutine stopped by hiding its row never reaches the end, so OnDisable clears the flag.
        isGridWorking_ = true;
        Mgr.btnClickSound();

        if (itemType_ == ItemType.Buddy)
            yield return StartCoroutine(ClickButton_Buddy());
        else
            yield return StartCoroutine(ClickButton_Challenge());

        isGridWorking_ = false;
    }

    void OnDisable()
    {
        isGridWorking_ = false;
    }

    IEnumerator ClickButton_Buddy()
    {
        // On the player's own row the button toggles whether friends may challenge them; on anyone
        // else's row it starts a game against that buddy.
        if (buddy_.ullFriendGID == Network.Inst.GameID)
        {
            try
            {
                UIPopupMgr.Cover_On();

                int yesNo = 0;
                string msg;
                if (buddy_.ucChallengeFlag == 1)
                    msg = Table.GetText(1030009, "친구들이 나에게 도전장을\n보내지 못하게 할까요?");
                else
                    msg = Table.GetText(1030010, "친구들이 나에게 도전장을\n보낼 수 있게 할까요?");

                // Declining returns early, and the finally still drops the cover.
                yield return StartCoroutine(UIPopupMgr.SetYesNo(msg, r => { yesNo = r; }, false));
                if (yesNo != 1) yield break;

                // flag change
                int result = -1;
                byte type = 0, value = 0;
                // Requests the opposite of the cached flag. result uses -1 for pending, 0 for
                // success and any other value as an error code.
                Network.Inst.SendUSERFlagChangeREQ(
                    (byte)UserFlag.Challenge, (byte)(buddy_.ucChallengeFlag == 1 ? 0 : 1),
                    (t, v) => { result = 0; type = t; value = v; },
                    e => result = e);

                while (result == -1)
                    yield return new WaitForSeconds(0.1f);

                if (result == 0)
                {
                    // The sprite and cached flag follow the type and value the server returned,
                    // and change only when the returned type is 3, not simply because a value was
                    // requested.
                    if (type == 3)
                    {
                        button_.spriteName = value == 1 ? "Menu_B_challengeON_Normal" : "Menu_B_challengeOFF_Normal";
                        buddy_.ucChallengeFlag = value;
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
            // start game
            USERGameStartREQ req = new USERGameStartREQ();
            req.ucGameType = (byte)ItemType.Buddy; // 1
            req.uiReqLevel = buddy_.ucLevel;
            // A buddy game has no challenge message behind it, so the message index is 0.
            req.ullMsgIdx = 0;
            req.ullReqGameID = buddy_.ullFriendGID;
            req.szReqNickName = buddy_.szFriendNick;
            // The request is stored in Database.Inst.gameStartREQ, and the menu manager is told by
            // message name to start the game; this row sends nothing itself.
            Database.Inst.gameStartREQ = req;
            SceneMgr.menu.Mgr.SendMessage("onGameStart");
        }
    }

    IEnumerator ClickButton_Challenge()
    {
        // Only states 2 and 3 do anything here, since SetChallengeItem disables the collider for
        // state 1.
        switch (challenge_.uiMsgType)
        {
            case 2: // 응답 가능
                // start game
                USERGameStartREQ req = new USERGameStartREQ();
                req.ucGameType = (byte)ItemType.Challenge; // 2
                req.uiReqLevel = challenge_.uiReqLevel;
                // The challenge's message index ties the game to the challenge being answered.
                req.ullMsgIdx = challenge_.ullMsgIdx;
                req.ullReqGameID = challenge_.ullReqGameID;
                req.szReqNickName = challenge_.szReqNickName;
                Database.Inst.gameStartREQ = req;
                SceneMgr.menu.Mgr.SendMessage("onGameStart");
                break;
            case 3: // 승패 확인
                // result
                int result = -1;
                MSNGChallengeResultRES res = null;
                Network.Inst.SendMSNGChallengeResultREQ(challenge_.ullMsgIdx, challenge_.ullReqGameID,
                    r => { result = 0; res = r; }, e => result = e);

                while (result == -1)
                    yield return new WaitForSeconds(0.1f);

                if (result == 0)
                {
					// The position is looked up before removal because Invalidate needs it along
					// with the new count. With 5 entries and this one at 2, the call becomes
					// Invalidate(4, 2). If the entry is already gone, nothing is changed.
					int index = Database.challengeList.GetIndex(challenge_.ullMsgIdx);
					if (index == -1) yield break;

                    Database.challengeList.Remove(challenge_.ullMsgIdx);
					// The shared flag is released here, before the list is rebuilt around the
					// removed entry, rather than only at the end of OnClickButton.
					isGridWorking_ = false;
					transform.parent.GetComponent<UIVirtualList>().Invalidate(Database.challengeList.list.Count, index);
                    // ChallengeCount is kept equal to the list length after each removal.
                    Database.Inst.ChallengeCount = Database.challengeList.list.Count;
                    
                    SceneMgr.menu.Mgr.SendMessage("ShowChallengeResult", res);
                }
                else
                {
                    yield return StartCoroutine(UIPopupMgr.ShowError((uint)result));
                }
                break;
        }
    }

	/// <summary>
	/// Takes its own lock and cover with a finally, unlike OnClickButton, so a declined confirm or
	/// an error still releases both.
	/// </summary>
	IEnumerator OnClickButtonDelete()
	{
		if (isGridWorking_)
			yield break;

		try
		{
			isGridWorking_ = true;
            SceneMgr.menu.Mgr.btnClickSound();

            UIPopupMgr.Cover_On();

            int yesNo = 0;
            string msg = Table.GetText(1030011, "정말로 해당 도전을 삭제하시겠습니까?");

            yield return StartCoroutine(UIPopupMgr.SetYesNo(msg, r => { yesNo = r; }, false));
            if (yesNo != 1) yield break;

			int result = -1;
			UInt64 msgIdx = 0;
			// The lookup and removal below use the message index returned by the server, not the
			// cached challenge_ value.
			Network.Inst.SendMSNGChallengeCancelREQ(challenge_.ullMsgIdx, challenge_.ullReqGameID, 
				i => { result = 0; msgIdx = i; }, e => result = e);

			while (result == -1)
				yield return new WaitForSeconds(0.1f);

			if (result == 0)
			{
				// For a state 2 challenge, the matching message is also deleted and MessageCount
				// decremented; other states touch only the challenge list.
				if (challenge_.uiMsgType == 2)
				{
					MessageItem.DeleteChallenge(msgIdx);
					Database.Inst.MessageCount--;
				}

				// As in the result path, a missing index stops here without changing the list or
				// ChallengeCount.
				int index = Database.challengeList.GetIndex(msgIdx);
				if (index == -1)
					yield break;
			
				Database.challengeList.Remove(msgIdx);
				transform.parent.GetComponent<UIVirtualList>().Invalidate(Database.challengeList.list.Count, index);
				Database.Inst.ChallengeCount = Database.challengeList.list.Count;
			}
			else
			{
				yield return StartCoroutine(UIPopupMgr.ShowError((uint)result));
			}
		}
		finally
		{
            UIPopupMgr.Cover_Off();
			isGridWorking_ = false;
		}
	}
}
