/*
 * Caches the menu scene's UI objects and fills its message and gift panels. The view constructors
 * look up named children by path under a root GameObject once and keep them in fields, so later
 * code reuses those references instead of searching again. Each coroutine builds its grid rows
 * from Database records only on first use and later just reactivates the cached grid. Every
 * coroutine ends by waiting on UI_Reposition, and the gift panels then wait on Tween_In_Right.
 * Each message tab sets messageType_ and swaps the tab sprites so that only its own grid stays
 * active.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class UIMenuMgr : UIMgrBase {
	public partial class GameObjectLobby {
		/// <summary>
		/// Every lookup goes by hierarchy path, so renaming or moving a child in the scene breaks
		/// it. Each container is fetched before its children are read from it, so this order must
		/// be kept.
		/// </summary>
		public GameObjectLobby(GameObject go) {
			root = go;
			
			var lobbyGroup = root.Get("center/lobbyGroup");
			lobby = lobbyGroup.Get("lobby");
			itemShop = lobbyGroup.Get("itemShop");
			challenge = lobbyGroup.Get("challenge");
			Seed = lobbyGroup.Get("seed");
			exhaustion = lobbyGroup.Get("exhaustion");
			action = lobbyGroup.Get("action");
			
			// These reads go through lobby, so they depend on lobby having been assigned above.
			lobbyGiftPoint = lobby.Get("giftPoint");
			lobbyGiftPointButton = lobby.Get("btnGetGift");
			lobbyMenu = lobby.Get("bottom_button");
			scrollView = lobby.Get("Grid");
			giftList = lobby.Get("giftList");
			giftButton = lobby.Get("btnGift");
			giftBox = lobby.Get("giftBox");
			itemShopStart = itemShop.Get("btnStart");
			
			shop = root.Get("center/shop");
			shopPos = shop.Get("pos");
			
			gift = root.Get("center/shopGift");
			giftPos = gift.Get("pos");
			
			giftSend = root.Get("center/shopGiftSend");
			giftSendPos = giftSend.Get("pos");
			giftSendDesc = giftSendPos.Get("desc");

			giftRequest = root.Get("center/shopGiftRequest");
			giftRequestPos = giftRequest.Get("pos");

			entireRank = root.Get("center/entireRank");
			entireRankPos = entireRank.Get("pos");
			
			option = root.Get("center/option");
			optionPos = option.Get("pos");

			invite = root.Get("center/invite");
			invitePos = invite.Get("pos");

			message = root.Get("center/message");
			messagePos = message.Get("pos");

			// popup is a local used only as the parent for the lookups below and is not stored.
			var popup = root.Get("center/popup");
			popupWeeklyRank = popup.Get("popupWeeklyRank");
			popupAttendCheck = popup.Get("popupAttendCheck");
			popupUserInfo = popup.Get("popupUserInfo");
			popupGift = popup.Get("popupGift");
			popupGiftSelect = popup.Get("popupGiftSelect");

			// vsWin and vsLose use the same child names as GameObjectResult, but each class
			// resolves them under its own root.
			vsStart = popup.Get("popupVSStart");
			vsWin = popup.Get("popupVSResultWin");
			vsLose = popup.Get("popupVSResultLose");
			popupBoast = popup.Get("popupBoast");
			popupProvideInfo = popup.Get("popupProvideInfo");
			popupCoupon = popup.Get("popupCoupon");
		}
	}

	/// <summary>
	/// Holds the result screen's objects, found by path under the root passed in, with the same
	/// path rules as the lobby view.
	/// </summary>
	public class GameObjectResult {
		public GameObject root;
		public GameObject result;
		public GameObject resultPos;
		public GameObject levelUp;
		public GameObject rankUp;
		public GameObject vsWait;
		public GameObject vsWin;
		public GameObject vsLose;
		public GameObject popupBoast;
		public GameObject popupBoastGrid;

		public GameObjectResult(GameObject go) {
			root = go;
			result = root.Get("center/result");
			resultPos = result.Get("pos");
			levelUp = root.Get("center/levelUp");
			rankUp = root.Get("center/rankUp");
			var popup = root.Get("center/popup");
			vsWait = popup.Get("popupVSResultWait");
			vsWin = popup.Get("popupVSResultWin");
			vsLose = popup.Get("popupVSResultLose");
			popupBoast = popup.Get("popupBoast");
		}
	}

	/// <summary>
	/// State and Popup number their members upward from None = 0, so Tutorial is 1 and Lobby is 2.
	/// Inserting a member shifts every later value, which matters wherever these ints are stored or
	/// compared.
	/// </summary>
	public class StateMgr {
		public enum State : int {
			None = 0,
			Tutorial,
			Lobby,
			ItemShop,
			Shop_Star,
			Shop_Gold,
			Shop_Seed,
			Gift_Star,
			Gift_Gold,
			Gift_Seed,
			Gift_Send,
			Gift_Request,
			Challenge,
			EntireRank,
			Blog,			
			Option,
			Invite,
			Message,
			VS_Start,
			VS_Wait,
			VS_Win,
			VS_Lose,
			Result,
			LevelUp,
			RankUp,
		}

		public enum Popup : int {
			None = 0,
			Loading,
		}

		/// <summary>
		/// Both lists start empty in the constructor and keep whatever order entries are added in.
		/// </summary>
		public List<State> state;
		public List<Popup> popup;

		public StateMgr() {
			state = new List<State>();
			popup = new List<Popup>();
		}
	}

	/// <summary>
	/// The tab sprites are swapped to Normal for the selected tab and Dis for the others, and the
	/// other grids are hidden if they have been built.
	/// </summary>
	IEnumerator Cor_Message_Seed_Tab() {
		messageType_ = MessageItem.MessageType.Seed;
		goLobby.messagePos.Get<UISprite>("tabSeed").spriteName = "Menu_TB_Seed_Normal";
		goLobby.messagePos.Get<UISprite>("tabGift").spriteName = "Menu_TB_Gift_Dis";
		if(goLobby.messageGridGift != null)
			goLobby.messageGridGift.SetActive(false);
		goLobby.messagePos.Get<UISprite>("tabChallenge").spriteName = "Menu_TB_Challenge_Dis";
		if(goLobby.messageGridChallenge != null)
			goLobby.messageGridChallenge.SetActive(false);
		goLobby.messagePos.Get("btnAcceptAll").SetActive(true);

		// Rows are built only the first time. After that the cached grid is shown again without
		// re-reading Database.messageList.
		if(goLobby.messageGridSeed == null) {
			goLobby.messageGridSeed = goLobby.messagePos.Get("GridSeed");
			goLobby.messageGridSeed.SetActive(true);
			var idx = 1;
			var messagePrefab = Resources.Load("UI/Grid/420_86_message_gift") as GameObject;
			foreach(var message in Database.messageList.list.Values) {
				if(message.ucMsgType != (byte)MessageItem.MessageType.Seed) continue;
				// Messages whose ullMsgIdx is already a key in MessageItem.gridMessage_ are
				// skipped, so a message never gets a second row.
				if(MessageItem.gridMessage_ != null) {
					if(MessageItem.gridMessage_.ContainsKey(message.ullMsgIdx)) {
						continue;
					}
				}

				var go = NGUITools.AddChild(goLobby.messageGridSeed, messagePrefab);
				// idx goes up only when a row is added. For example, the first kept message from
				// nickname abc is named 0001_abc. The zero padding keeps names in insertion order
				// under string comparison up to 9999.
				go.name = string.Format("{0:0000}_{1}", idx++, message.szReqNickName);
				go.Add<MessageItem>().Init(message);
			}
		}
		else {
			goLobby.messageGridSeed.SetActive(true);
		}

		// The coroutine does not finish until the reposition coroutine has finished.
		yield return StartCoroutine(UI_Reposition(goLobby.messageGridSeed));
	}

	/// <summary>
	/// Same as Cor_Message_Seed_Tab but for ucMsgType 2 messages on the gift tab, with the
	/// accept-all button also shown.
	/// </summary>
	IEnumerator Cor_Message_Gift_Tab() {
		messageType_ = MessageItem.MessageType.Gift;
		goLobby.messagePos.Get<UISprite>("tabSeed").spriteName = "Menu_TB_Seed_Dis";
		if(goLobby.messageGridSeed != null)
			goLobby.messageGridSeed.SetActive(false);
		goLobby.messagePos.Get<UISprite>("tabGift").spriteName = "Menu_TB_Gift_Normal";
		goLobby.messagePos.Get<UISprite>("tabChallenge").spriteName = "Menu_TB_Challenge_Dis";
		if(goLobby.messageGridChallenge != null)
			goLobby.messageGridChallenge.SetActive(false);
		goLobby.messagePos.Get("btnAcceptAll").SetActive(true);

		// The gift grid uses the same prefab and duplicate check as the seed grid. Only the
		// MessageType filter and target grid differ.
		if(goLobby.messageGridGift == null) {
			goLobby.messageGridGift = goLobby.messagePos.Get("GridGift");
			goLobby.messageGridGift.SetActive(true);
			var idx = 1;
			var messagePrefab = Resources.Load("UI/Grid/420_86_message_gift") as GameObject;
			foreach(var message in Database.messageList.list.Values) {
				if(message.ucMsgType != (byte)MessageItem.MessageType.Gift) continue;
				if(MessageItem.gridMessage_ != null) {
					if(MessageItem.gridMessage_.ContainsKey(message.ullMsgIdx)) {
						continue;
					}
				}

				var go = NGUITools.AddChild(goLobby.messageGridGift, messagePrefab);
				go.name = string.Format("{0:0000}_{1}", idx++, message.szReqNickName);
				go.Add<MessageItem>().Init(message);
			}
		}
		else {
			goLobby.messageGridGift.SetActive(true);
		}
		
		yield return StartCoroutine(UI_Reposition(goLobby.messageGridGift));
	}

	/// <summary>
	/// The challenge tab reads Database.challengeList.list directly and keeps entries whose
	/// uiMsgType is 2. It checks MessageItem.gridChallenge_ for duplicates and uses its own prefab.
	/// </summary>
	IEnumerator Cor_Message_Challenge_Tab() {
		messageType_ = MessageItem.MessageType.Challenge;
		goLobby.messagePos.Get<UISprite>("tabSeed").spriteName = "Menu_TB_Seed_Dis";
		if(goLobby.messageGridSeed != null)
			goLobby.messageGridSeed.SetActive(false);
		goLobby.messagePos.Get<UISprite>("tabGift").spriteName = "Menu_TB_Gift_Dis";
		if(goLobby.messageGridGift != null)
			goLobby.messageGridGift.SetActive(false);
		goLobby.messagePos.Get<UISprite>("tabChallenge").spriteName = "Menu_TB_Challenge_Normal";

		// Accept-all is hidden only on this tab. The seed and gift tabs turn it back on.
		goLobby.messagePos.Get("btnAcceptAll").SetActive(false);
		
		if(goLobby.messageGridChallenge == null) {
			goLobby.messageGridChallenge = goLobby.messagePos.Get("GridChallenge");
			goLobby.messageGridChallenge.SetActive(true);
			var idx = 1;
			var messagePrefab = Resources.Load("UI/Grid/420_86_message_challenge") as GameObject;
			foreach(var message in Database.challengeList.list) {
				if(message.uiMsgType != 2) continue;
				if(MessageItem.gridChallenge_ !=null) {
					if(MessageItem.gridChallenge_.ContainsKey(message.ullMsgIdx)) {
						continue;
					}
				}
				
				var go = NGUITools.AddChild(goLobby.messageGridChallenge, messagePrefab);
				go.name = string.Format("{0:0000}_{1}", idx++, message.szReqNickName);
				go.Add<MessageItem>().Init(message);
			}
		}
		else {
			goLobby.messageGridChallenge.SetActive(true);
		}
		
		yield return StartCoroutine(UI_Reposition(goLobby.messageGridChallenge));
	}

	/// <summary>
	/// The description labels depend on giftSendType_. Gift_Star prices in Price_Cash with the Won
	/// unit and the pay button, while Gift_Gold and Gift_Seed price in Price_Star with the star gem
	/// unit. Any other state matches no case, so the labels keep their previous text.
	/// </summary>
	IEnumerator Cor_Gift_Send_Set() {
		goLobby.giftSend.SetActive(true);
		switch(giftSendType_) {
			case StateMgr.State.Gift_Star: {
				SetGiftSendItem(giftSpriteName_);
				// N0 gives no decimals and uses the current culture's grouping, so 12345 shows as
				// 12,345 under comma grouping.
				goLobby.giftSendDesc.Get<UILabel>("01_gift/amount").text = string.Format("{0:N0}", giftInfo_.Sell_Star);
				goLobby.giftSendDesc.Get<UISprite>("02_equation/unit").spriteName = "Menu_Shop_IMG_Won";
				goLobby.giftSendDesc.Get<UILabel>("02_equation/price").text = string.Format("{0:N0}", giftInfo_.Price_Cash);
				// The count and total labels start at "0" each time the panel opens.
				goLobby.giftSendDesc.Get<UILabel>("02_equation/multiply/count").text = "0";
				goLobby.giftSendDesc.Get<UISprite>("03_result/unit").spriteName = "Menu_Shop_IMG_Won";
				goLobby.giftSendDesc.Get<UILabel>("03_result/total").text = "0";
				goLobby.giftSendDesc.Get<UISprite>("btnSend").spriteName = "Menu_B_Pay_Normal";
			}
				break;
			case StateMgr.State.Gift_Gold: {
				SetGiftSendItem(giftSpriteName_);
				goLobby.giftSendDesc.Get<UILabel>("01_gift/amount").text = string.Format("{0:N0}", giftInfo_.Sell_Gold);
				goLobby.giftSendDesc.Get<UISprite>("02_equation/unit").spriteName = "Menu_IMG_StarGem";
				goLobby.giftSendDesc.Get<UILabel>("02_equation/price").text = string.Format("{0:N0}", giftInfo_.Price_Star);
				goLobby.giftSendDesc.Get<UILabel>("02_equation/multiply/count").text = "0";
				goLobby.giftSendDesc.Get<UISprite>("03_result/unit").spriteName = "Menu_IMG_StarGem";
				goLobby.giftSendDesc.Get<UILabel>("03_result/total").text = "0";
				goLobby.giftSendDesc.Get<UISprite>("btnSend").spriteName = "Menu_B_Send_Normal";
			}
				break;
			case StateMgr.State.Gift_Seed: {
				SetGiftSendItem(giftSpriteName_);
				goLobby.giftSendDesc.Get<UILabel>("01_gift/amount").text = string.Format("{0:N0}", giftInfo_.Sell_Seed);
				goLobby.giftSendDesc.Get<UISprite>("02_equation/unit").spriteName = "Menu_IMG_StarGem";
				goLobby.giftSendDesc.Get<UILabel>("02_equation/price").text = string.Format("{0:N0}", giftInfo_.Price_Star);
				goLobby.giftSendDesc.Get<UILabel>("02_equation/multiply/count").text = "0";
				goLobby.giftSendDesc.Get<UISprite>("03_result/unit").spriteName = "Menu_IMG_StarGem";
				goLobby.giftSendDesc.Get<UILabel>("03_result/total").text = "0";
				goLobby.giftSendDesc.Get<UISprite>("btnSend").spriteName = "Menu_B_Send_Normal";
			}
				break;
		}

		// The send count and selected buddies are reset on every opening, so choices from a
		// previous visit are dropped.
		giftSendBuddyCount_ = 0;
		giftBuddyList_ = new Dictionary<ulong, Database.Buddy>();

		// The buddy table is built once, skipping the entry whose ullFriendGID equals the player's
		// own GameID. Items are numbered from 1 through cnt.
		if(goLobby.giftSendTableBuddy == null) {
			goLobby.giftSendTableBuddy = goLobby.giftSendPos.Get("scrollView/Table");
			var prefab = Resources.Load("UI/Grid/126_150") as GameObject;
			var cnt = 0;
			foreach(var buddy in Database.buddyList.list) {
				if(buddy.ullFriendGID == Network.Inst.GameID) continue;
				var item = NGUITools.AddChild(goLobby.giftSendTableBuddy, prefab).Add<GiftShopBuddyItem>();
				item.Init(++cnt, buddy);
			}
		}
		else {
			// On later openings the existing rows in GiftShopBuddyItem.grid_ are reset instead of
			// rebuilt. Buddies added to Database.buddyList after the first build get no row.
			foreach(var buddy in GiftShopBuddyItem.grid_.Values) {
				buddy.Reset();
			}
		}		
		
		// The table is laid out before the panel slides in, and both steps run one after the
		// other.
		yield return StartCoroutine(UI_Reposition(goLobby.giftSendTableBuddy));
		yield return StartCoroutine(Tween_In_Right(goLobby.giftSend));
	}

	/// <summary>
	/// The request panel builds its buddy table the same way as the send panel. On later openings
	/// the rows are left as they are, with no reset step.
	/// </summary>
	IEnumerator Cor_Gift_Request_Set() {
		goLobby.giftRequest.SetActive(true);

		if(goLobby.giftRequestTableBuddy == null) {
			goLobby.giftRequestTableBuddy = goLobby.giftRequestPos.Get("scrollView/Table");
			var prefab = Resources.Load("UI/Grid/126_150") as GameObject;
			var cnt = 0;
			foreach(var buddy in Database.buddyList.list) {
				if(buddy.ullFriendGID == Network.Inst.GameID) continue;
				var item = NGUITools.AddChild(goLobby.giftRequestTableBuddy, prefab).Add<GiftShopRequestBuddyItem>();
				item.Init(++cnt, buddy);
			}
		}
		
		yield return StartCoroutine(UI_Reposition(goLobby.giftRequestTableBuddy));
		yield return StartCoroutine(Tween_In_Right(goLobby.giftRequest));
	}
}
