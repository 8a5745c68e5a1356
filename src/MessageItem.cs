/*
 * Builds and drives one row in the lobby's message lists: a seed or gift message from a friend, or
 * a challenge. Init fills the row from a server record and registers it in one of two static
 * dictionaries keyed by message index, which the static delete methods later use to find, unparent
 * and destroy rows. A click runs ClickButton, which uses the shared isGridWorking_ flag so further
 * clicks are dropped while a request is handled. The seed and gift paths confirm the message with
 * the server, credit the local user, show a popup, then grey out the button and set read_ so
 * DeleteReadMessage can remove the row.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class MessageItem : InGrid
{
	/// <summary>
	/// Rows keyed by server message index; Init throws on a repeated index because Dictionary.Add
	/// rejects an existing key.
	/// </summary>
	public static Dictionary<ulong, MessageItem> gridMessage_ = new Dictionary<ulong, MessageItem>();
	public static Dictionary<ulong, MessageItem> gridChallenge_ = new Dictionary<ulong, MessageItem>();
	/// <summary>
	/// Shared by every message row: set when a click starts being handled and cleared when its flow
	/// ends, so clicks on any row are ignored meanwhile.
	/// </summary>
	public static bool isGridWorking_ = false;

	/// <summary>
	/// Cast straight from the server byte, so a value outside these three matches no case: no label
	/// text or button sprite is set, and a click only clears the flag.
	/// </summary>
	public enum MessageType : byte
	{
		Seed = 1,
		Gift = 2,
		Challenge = 7,
	}

	ulong ullReqFriendGID_;
	string szCouponMessage_;
	uint uiItemID_;
	uint uiValue_;
	ulong msgIdx_;
	public MessageType msgType_;
	public bool read_;

	/// <summary>
	/// Lazily creates the dictionaries and loads the shared atlas and fonts into the inherited
	/// caches. Init calls it again so the resources exist even if Init runs before Unity's Awake;
	/// the ContainsKey checks make repeat calls harmless.
	/// </summary>
	void Awake()
	{
		if (gridMessage_ == null)
			gridMessage_ = new Dictionary<ulong, MessageItem>();
		
		if (gridChallenge_ == null)
			gridChallenge_ = new Dictionary<ulong, MessageItem>();
		
		if (!atlas_.ContainsKey("grid"))
			atlas_.Add("grid", (UIAtlas)Resources.Load("UI/Atlas/menu_grid", typeof(UIAtlas)));

		if (!fonts_.ContainsKey("NGEB"))
			fonts_.Add("NGEB", (UIFont)Resources.Load("UI/Font/NGEB", typeof(UIFont)));

		if (!fonts_.ContainsKey("Score"))
			fonts_.Add("Score", (UIFont)Resources.Load("UI/Font/menu_grid_Menu_T_Score", typeof(UIFont)));

		if (!fonts_.ContainsKey("Price"))
			fonts_.Add("Price", (UIFont)Resources.Load("UI/Font/menu_grid_Menu_T_Price", typeof(UIFont)));
	}

	public void Init(MSNGMessageListRES.Message msg)
	{
		Awake();

		ullReqFriendGID_ = msg.ullReqFriendGID;
		szCouponMessage_ = "쿠폰 선물이 왔어요!";
		uiItemID_ = msg.uiItemID;
		uiValue_ = msg.uiValue;
		msgIdx_ = msg.ullMsgIdx;
        msgType_ = (MessageType)msg.ucMsgType;
		// Registration must precede any click, since DeleteReadMessage finds rows only through
		// this dictionary.
		gridMessage_.Add(msgIdx_, this);

		Database.Inst.CreatePhoto(gameObject.Get<UISprite>("photoFrame"), msg.ullReqFriendGID, false);

		UILabel lbMessage = gameObject.Get<UILabel>("message");
		UISprite spButton = gameObject.Get<UISprite>("button");
		switch (msgType_)
		{
			case MessageType.Seed:
				// A sender GID of 2 gets the fixed coupon text instead of the nickname-based
				// format; the same test is repeated for gifts and in both confirm flows.
				if (ullReqFriendGID_ == 2)
					lbMessage.text = szCouponMessage_;
				else
					lbMessage.text = string.Format(Table.GetText(1030006, "{0} 님이\n씨앗을 보냈습니다."), msg.szReqNickName);

				spButton.spriteName = "Menu_B_GetSeed_Normal";				
				break;
			case MessageType.Gift:
				if (ullReqFriendGID_ == 2)
					lbMessage.text = szCouponMessage_;
				else
					lbMessage.text = string.Format(Table.GetText(1030007, "{0} 님이\n선물을 보냈습니다."), msg.szReqNickName);

				spButton.spriteName = "Menu_B_GetGift_Normal";			
				break;
		}
		spButton.MakePixelPerfect();

		// Age in whole days, using integer division of the elapsed seconds by 86400; for example
		// 200000 seconds gives 2, and anything under a day shows 0.
		int diff = (Util.GetTimeT() - (int)msg.tSendTime)/86400;
		gameObject.Get<UILabel>("date").text = string.Format(Table.GetText(1030008, "({0}일 전)"), diff);

		Create_button(spButton.gameObject, "ClickButton");
	}

	/// <summary>
	/// Challenge rows keep only the index and type; the photo is looked up by the requester's game
	/// ID, and the row goes into gridChallenge_ so DeleteChallenge can find it.
	/// </summary>
	public void Init(MSNGChallengeListRES.Challenge chal)
	{
		Awake();

		msgIdx_ = chal.ullMsgIdx;
		msgType_ = MessageType.Challenge;
		gridChallenge_.Add(msgIdx_, this);

		Database.Inst.CreatePhoto(gameObject.Get<UISprite>("photoFrame"), chal.ullReqGameID, false);
		gameObject.Get<UILabel>("nickName").text = chal.szReqNickName;
		Create_button(gameObject.Get("button"), "ClickButton");
	}

	private IEnumerator ClickButton()
	{
		if (MessageItem.isGridWorking_)
			yield break;
		
		UIMenuMgr Mgr = SceneMgr.menu.Mgr;
		if (Mgr == null)
			yield break;
		
		isGridWorking_ = true;
		Mgr.btnClickSound();
		
		switch (msgType_)
		{
		case MessageType.Seed:
			// The cover blocks other input until the nested coroutine, including its popup, has
			// finished.
			UIPopupMgr.Cover_On();
			yield return StartCoroutine(ClickButton_Seed());
			UIPopupMgr.Cover_Off();
			break;
			
		case MessageType.Gift:
			UIPopupMgr.Cover_On();
			yield return StartCoroutine(ClickButton_Gift());
			UIPopupMgr.Cover_Off();
			break;
			
		case MessageType.Challenge:
			yield return StartCoroutine(ClickButton_Challenge());
			break;
			
		default:
			// No nested flow runs for an unknown type, so the flag has to be cleared here or every
			// row would stay locked.
			isGridWorking_ = false;
			break;
		}
	}

	public IEnumerator ClickButton_Seed()
	{
		// result stays -1 until a callback fires; success sets 0 and keeps the reply, failure
		// stores the error code.
		int result = -1;
		MSNGMessageConfirmRES res = null;
		Network.Inst.SendMSNGMessageConfirmREQ(msgIdx_, 1, 1, 0, 0, 0, 0, 0, r => 
		{
			result = 0;
			res = r;
		}, 
		e => 
		{
			result = e;
		});
		
		// Polls every 0.1 seconds until one of the callbacks has replaced -1.
		while (result == -1)
			yield return new WaitForSeconds(0.1f);
		
		string msg = string.Empty;
		if (result != 0)
		{
			msg = string.Format(Table.GetText(2001010, "씨앗을 받을 수 없습니다.\n(Error = {0})"), result);
		}
		else
		{
			// 씨앗 +1
			Database.userInfo.Seed++;

			if (ullReqFriendGID_ == 2)
			{
				msg = szCouponMessage_;
			}
			else
			{
				msg = string.Format(Table.GetText(2001011, "{0} 님에게\n씨앗을 받았습니다."), res.szReqNickName);
			}
		}
		yield return StartCoroutine(UIPopupMgr.SetYes(msg));

		// Only on success is the button disabled and greyed, the row marked read_, and the unread
		// counters decremented; after a failure the row stays clickable.
		if (result == 0)
		{
			GameObject button = gameObject.Get("button");
			gameObject.Get<BoxCollider>(button).enabled = false;
			gameObject.Get<UISprite>(button).spriteName = "Menu_B_GetSeed_BW";
			read_ = true;
			Database.Inst.MessageSeedCount--;
            Database.Inst.MessageCount--;
		}
		
		isGridWorking_ = false;
	}
	
	/// <summary>
	/// Checks the item's shop type first: an unknown item (None) ends without any request, clearing
	/// the flag so later clicks still work.
	/// </summary>
	public IEnumerator ClickButton_Gift()
	{	
        // 상품 체크
        ShopInfo.eType itemType = Database.Inst.GetShopItemType(uiItemID_);
        if (itemType == ShopInfo.eType.None)
        {
            isGridWorking_ = false;
            yield break;
        }

        int result = -1;
		MSNGMessageConfirmRES res = null;
		Network.Inst.SendMSNGMessageConfirmREQ(msgIdx_, 1, 2, 0, 0, uiItemID_, uiValue_, 0, r => 
		{
			result = 0;
			res = r;
		}, 
		e => 
		{
			result = e;
		});
		
		while (result == -1)
			yield return new WaitForSeconds(0.1f);
		
		string msg = string.Empty;
		if (result != 0)
		{
			msg = string.Format(Table.GetText(2001006, "선물을 받을 수 없습니다.\n(Error = {0})"), result);
		}
		else
		{
            // 재화 데이타 갱신
            switch (itemType)
            {
                case ShopInfo.eType.Star:
                    // The amount credited is the server reply's uiValue, not the uiValue_ stored
                    // at Init. A shop type other than Star, Gold or Seed credits nothing and
                    // leaves the popup text empty, though the row is still marked read.
                    Database.userInfo.Cash += res.uiValue;

                    if (ullReqFriendGID_ == 2)
                    {
                        msg = szCouponMessage_;
                    }
                    else
                    {
                        msg = string.Format(Table.GetText(2001007, "{0} 님에게\n별 {1} 개를 선물 받았습니다."), res.szReqNickName, res.uiValue);
                    }                    
                    break;

			    case ShopInfo.eType.Gold:
                    Database.userInfo.Gold += res.uiValue;

                    if (ullReqFriendGID_ == 2)
                    {
                        msg = szCouponMessage_;
                    }
                    else
                    {
                        msg = string.Format(Table.GetText(2001008, "{0} 님에게\n{1} 골드를 선물 받았습니다."), res.szReqNickName, res.uiValue);
                    }
                    break;

			    case ShopInfo.eType.Seed:
                    Database.userInfo.Seed += res.uiValue;

                    if (ullReqFriendGID_ == 2)
                    {
                        msg = szCouponMessage_;
                    }
                    else
                    {
                        msg = string.Format(Table.GetText(2001009, "{0} 님에게\n씨앗 {1} 개를 선물 받았습니다."), res.szReqNickName, res.uiValue);
                    }
                    break;
            }
		}
		yield return StartCoroutine(UIPopupMgr.SetYes(msg));

        if (result == 0)
        {
            GameObject button = gameObject.Get("button");
            gameObject.Get<BoxCollider>(button).enabled = false;
            gameObject.Get<UISprite>(button).spriteName = "Menu_B_GetGift_BW";
            read_ = true;
            Database.Inst.MessageGiftCount--;
            Database.Inst.MessageCount--;
        }
		
		isGridWorking_ = false;
	}
	
	IEnumerator ClickButton_Challenge()
	{
		// Clears the flag at once because this path only hands off to the game start. A missing
		// menu manager or challenge entry ends silently.
		isGridWorking_ = false;
		UIMenuMgr Mgr = SceneMgr.menu.Mgr;
		if (Mgr == null)
			yield break;

		MSNGChallengeListRES.Challenge chal = Database.challengeList.GetChallenge(msgIdx_);
		if (chal == null)
			yield break;

		USERGameStartREQ req = new USERGameStartREQ();
		req.ucGameType = 2;
		req.uiReqLevel = chal.uiReqLevel;
		req.ullMsgIdx = msgIdx_;
		req.ullReqGameID = chal.ullReqGameID;
		req.szReqNickName = chal.szReqNickName;
		
		// The request is stored on the database before onGameStart is sent to the menu manager.
		Database.Inst.gameStartREQ = req;

		Mgr.SendMessage("onGameStart");
	}

	/// <summary>
	/// Indices are gathered first because removing from gridMessage_ while enumerating its Values
	/// would throw. Each read row is then unparented from its seed or gift grid when that grid
	/// exists, destroyed, and its record removed from Database.messageList after the sender's cube
	/// is reserved.
	/// </summary>
	public static void DeleteReadMessage(UIMenuMgr.GameObjectLobby goLobby)
	{
		if (gridMessage_ == null)
			return;

		List<ulong> deleteMsgs = new List<ulong>();
		foreach (MessageItem item in gridMessage_.Values)
		{
			if (item.read_)
				deleteMsgs.Add(item.msgIdx_);
		}

		foreach (ulong index in deleteMsgs)
		{
			MessageItem item = gridMessage_[index];
			switch (item.msgType_)
			{
			case MessageType.Seed:
				if (goLobby.messageGridSeed)
				{
					UIGrid grid = goLobby.messageGridSeed.Get<UIGrid>();
					grid.RemoveChild(item.transform);
				}
				break;
			case MessageType.Gift:
				if (goLobby.messageGridGift)
				{
					UIGrid grid = goLobby.messageGridGift.Get<UIGrid>();
					grid.RemoveChild(item.transform);
				}
				break;
			}

			gridMessage_.Remove(index);
			NGUITools.Destroy(item.gameObject);

			MSNGMessageListRES.Message msg = Database.messageList.list[index];

			var cs = CacheSystem.Inst;
			// The 64-bit friend GID is cast to uint, so only its low 32 bits reach ReservUserCube.
			cs.ReservUserCube((uint)msg.ullReqFriendGID);

			Database.messageList.list.Remove(index);
		}
	}

	/// <summary>
	/// Unknown indices are ignored. After the row is removed, repositionNow makes the grid lay out
	/// the remaining rows, and the challenge counter drops by one.
	/// </summary>
	public static void DeleteChallenge(ulong ullMsgIdx)
	{
		if (gridChallenge_ == null || gridChallenge_.ContainsKey(ullMsgIdx) == false)
			return;
		
		MessageItem item = gridChallenge_[ullMsgIdx];
		UIGrid grid = SceneMgr.menu.Mgr.goLobby.messageGridChallenge.Get<UIGrid>();
		grid.RemoveChild(item.transform);
		
		gridChallenge_.Remove(ullMsgIdx);
		NGUITools.Destroy(item.gameObject);
		
		grid.repositionNow = true;
		
		Database.Inst.MessageChallengeCount--;
	}
}
