/*
 * Handles the menu screen's buttons: each handler checks the current State and, usually, the
 * isSetStateWorking flag, then either starts Cor_SetState for a full screen change or stores a tab
 * coroutine in delState_. The friend-point gift draw runs as a chain: onGetGift shows the count
 * popup, onTake_popup resets the three-box picker, and onGiftSelected sends the draw request,
 * waits for the reply, plays PlayGiftSelection and writes the reward into Database. onGameStart
 * takes the player from the lobby to the item shop and then into the game, waiting on iResult_
 * after each network send. Before a game starts, static caches on LobbyUser and MessageItem are
 * cleared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class UIMenuMgr : UIMgrBase
{
	private bool optionProcessing_;

	private UIMenuMgr.StateMgr.State giftSendType_;

	private ShopInfo giftInfo_;

	private string giftSpriteName_;

	private int giftSendBuddyCount_;

	private Dictionary<ulong, Database.Buddy> giftBuddyList_;

	private GameObject go_;

	private GameObject uiRoot_;

	private GameObject uiMenuXML_;

	private GameObject uiTutorialXML_;

	private GameObject uiLobbyXML_;

	private GameObject uiResultXML_;

	public UIMenuMgr.GameObjectMenu goMenu;

	public UIMenuMgr.GameObjectTutorial goTutorial;

	public UIMenuMgr.GameObjectLobby goLobby;

	public UIMenuMgr.GameObjectResult goResult;

	/// <summary>
	/// Shared result slot that onGameStart polls after each Send...REQ. -1 is the pending value its
	/// loops wait on. After the challenge check a positive value is an error, and after a purchase
	/// any non-zero value is.
	/// </summary>
	private int iResult_;

	private ushort error_;

	public UIMenuMgr.StateMgr stateMgr_;

	/// <summary>
	/// Handlers that read this flag return at once while it is true, so a click during a state
	/// change is dropped.
	/// </summary>
	private bool isSetStateWorking;

	/// <summary>
	/// Tab handlers store a tab coroutine here, and each new assignment replaces the one stored
	/// before.
	/// </summary>
	private UIMenuMgr.StateDelegator delState_;

	private UIMenuMgr.StateDelegator delStateLoop_;

	private ChallengeItem.ItemType itemType_ = ChallengeItem.ItemType.Buddy;

	/// <summary>
	/// Chooses which branch onAcceptAll runs; it starts as Seed.
	/// </summary>
	private MessageItem.MessageType messageType_ = MessageItem.MessageType.Seed;

	private bool Tween_Lobby_In_first = true;

	/// <summary>
	/// Opens the star shop from the lobby, the item shop, any shop or gift tab, or the challenge
	/// screen; any other state ignores the click. Unlike the tab handlers, this runs a full
	/// Cor_SetState transition.
	/// </summary>
	private void onStarShop()
	{
		if (this.isSetStateWorking)
		{
			return;
		}
		if (this.State == UIMenuMgr.StateMgr.State.Shop_Star)
		{
			return;
		}
		switch (this.State)
		{
		case UIMenuMgr.StateMgr.State.Lobby:
		case UIMenuMgr.StateMgr.State.ItemShop:
		case UIMenuMgr.StateMgr.State.Shop_Star:
		case UIMenuMgr.StateMgr.State.Shop_Gold:
		case UIMenuMgr.StateMgr.State.Shop_Seed:
		case UIMenuMgr.StateMgr.State.Gift_Star:
		case UIMenuMgr.StateMgr.State.Gift_Gold:
		case UIMenuMgr.StateMgr.State.Gift_Seed:
		case UIMenuMgr.StateMgr.State.Challenge:
			this.btnClickSound();
			base.StartCoroutine(this.Cor_SetState(UIMenuMgr.StateMgr.State.Shop_Star));
			return;
		default:
			return;
		}
	}

	/// <summary>
	/// Switches tabs inside the shop. The click sound and Cor_Shop_Star_Tab are set only from a
	/// shop state, but AddShopState runs for any state that passes the two guards.
	/// </summary>
	private void onStarTab()
	{
		if (this.isSetStateWorking)
		{
			return;
		}
		if (this.State == UIMenuMgr.StateMgr.State.Shop_Star)
		{
			return;
		}
		switch (this.State)
		{
		case UIMenuMgr.StateMgr.State.Shop_Star:
		case UIMenuMgr.StateMgr.State.Shop_Gold:
		case UIMenuMgr.StateMgr.State.Shop_Seed:
			this.btnClickSound();
			this.delState_ = new UIMenuMgr.StateDelegator(this.Cor_Shop_Star_Tab);
			break;
		}
		this.AddShopState(UIMenuMgr.StateMgr.State.Shop_Star, true);
	}

	/// <summary>
	/// Same entry rules as onStarShop, leading to the gold shop.
	/// </summary>
	private void onGoldShop()
	{
		if (this.isSetStateWorking)
		{
			return;
		}
		if (this.State == UIMenuMgr.StateMgr.State.Shop_Gold)
		{
			return;
		}
		switch (this.State)
		{
		case UIMenuMgr.StateMgr.State.Lobby:
		case UIMenuMgr.StateMgr.State.ItemShop:
		case UIMenuMgr.StateMgr.State.Shop_Star:
		case UIMenuMgr.StateMgr.State.Shop_Gold:
		case UIMenuMgr.StateMgr.State.Shop_Seed:
		case UIMenuMgr.StateMgr.State.Gift_Star:
		case UIMenuMgr.StateMgr.State.Gift_Gold:
		case UIMenuMgr.StateMgr.State.Gift_Seed:
		case UIMenuMgr.StateMgr.State.Challenge:
			this.btnClickSound();
			base.StartCoroutine(this.Cor_SetState(UIMenuMgr.StateMgr.State.Shop_Gold));
			return;
		default:
			return;
		}
	}

	/// <summary>
	/// Gold-tab version of onStarTab, storing Cor_Shop_Gold_Tab.
	/// </summary>
	private void onGoldTab()
	{
		if (this.isSetStateWorking)
		{
			return;
		}
		if (this.State == UIMenuMgr.StateMgr.State.Shop_Gold)
		{
			return;
		}
		switch (this.State)
		{
		case UIMenuMgr.StateMgr.State.Shop_Star:
		case UIMenuMgr.StateMgr.State.Shop_Gold:
		case UIMenuMgr.StateMgr.State.Shop_Seed:
			this.btnClickSound();
			this.delState_ = new UIMenuMgr.StateDelegator(this.Cor_Shop_Gold_Tab);
			break;
		}
		this.AddShopState(UIMenuMgr.StateMgr.State.Shop_Gold, true);
	}

	/// <summary>
	/// Same as onStarShop except that the three gift states are not listed, so clicking from
	/// Gift_Star, Gift_Gold or Gift_Seed does nothing.
	/// </summary>
	private void onSeedShop()
	{
		if (this.isSetStateWorking)
		{
			return;
		}
		if (this.State == UIMenuMgr.StateMgr.State.Shop_Seed)
		{
			return;
		}
		switch (this.State)
		{
		case UIMenuMgr.StateMgr.State.Lobby:
		case UIMenuMgr.StateMgr.State.ItemShop:
		case UIMenuMgr.StateMgr.State.Shop_Star:
		case UIMenuMgr.StateMgr.State.Shop_Gold:
		case UIMenuMgr.StateMgr.State.Shop_Seed:
		case UIMenuMgr.StateMgr.State.Challenge:
			this.btnClickSound();
			base.StartCoroutine(this.Cor_SetState(UIMenuMgr.StateMgr.State.Shop_Seed));
			return;
		default:
			return;
		}
	}

	/// <summary>
	/// Seed-tab version of onStarTab, storing Cor_Shop_Seed_Tab.
	/// </summary>
	private void onSeedTab()
	{
		if (this.isSetStateWorking)
		{
			return;
		}
		if (this.State == UIMenuMgr.StateMgr.State.Shop_Seed)
		{
			return;
		}
		switch (this.State)
		{
		case UIMenuMgr.StateMgr.State.Shop_Star:
		case UIMenuMgr.StateMgr.State.Shop_Gold:
		case UIMenuMgr.StateMgr.State.Shop_Seed:
			this.btnClickSound();
			this.delState_ = new UIMenuMgr.StateDelegator(this.Cor_Shop_Seed_Tab);
			break;
		}
		this.AddShopState(UIMenuMgr.StateMgr.State.Shop_Seed, true);
	}

	/// <summary>
	/// Maps the open shop tab to its gift counterpart: Shop_Star → Gift_Star, Shop_Gold →
	/// Gift_Gold, Shop_Seed → Gift_Seed. Outside those three tabs the click is ignored.
	/// </summary>
	private void onGift()
	{
		if (this.isSetStateWorking)
		{
			return;
		}
		switch (this.State)
		{
		case UIMenuMgr.StateMgr.State.Shop_Star:
			this.btnClickSound();
			base.StartCoroutine(this.Cor_SetState(UIMenuMgr.StateMgr.State.Gift_Star));
			return;
		case UIMenuMgr.StateMgr.State.Shop_Gold:
			this.btnClickSound();
			base.StartCoroutine(this.Cor_SetState(UIMenuMgr.StateMgr.State.Gift_Gold));
			return;
		case UIMenuMgr.StateMgr.State.Shop_Seed:
			this.btnClickSound();
			base.StartCoroutine(this.Cor_SetState(UIMenuMgr.StateMgr.State.Gift_Seed));
			return;
		default:
			return;
		}
	}

	/// <summary>
	/// Gift-screen counterpart of onStarTab: the delegate is set only from a gift tab, while
	/// AddGiftShopState runs for any state that passes the guards.
	/// </summary>
	private void onGiftStarTab()
	{
		if (this.isSetStateWorking)
		{
			return;
		}
		if (this.State == UIMenuMgr.StateMgr.State.Gift_Star)
		{
			return;
		}
		switch (this.State)
		{
		case UIMenuMgr.StateMgr.State.Gift_Star:
		case UIMenuMgr.StateMgr.State.Gift_Gold:
		case UIMenuMgr.StateMgr.State.Gift_Seed:
			this.btnClickSound();
			this.delState_ = new UIMenuMgr.StateDelegator(this.Cor_Gift_Star_Tab);
			break;
		}
		this.AddGiftShopState(UIMenuMgr.StateMgr.State.Gift_Star, true);
	}

	private void onGiftGoldTab()
	{
		if (this.isSetStateWorking)
		{
			return;
		}
		if (this.State == UIMenuMgr.StateMgr.State.Gift_Gold)
		{
			return;
		}
		switch (this.State)
		{
		case UIMenuMgr.StateMgr.State.Gift_Star:
		case UIMenuMgr.StateMgr.State.Gift_Gold:
		case UIMenuMgr.StateMgr.State.Gift_Seed:
			this.btnClickSound();
			this.delState_ = new UIMenuMgr.StateDelegator(this.Cor_Gift_Gold_Tab);
			break;
		}
		this.AddGiftShopState(UIMenuMgr.StateMgr.State.Gift_Gold, true);
	}

	private void onGiftSeedTab()
	{
		if (this.isSetStateWorking)
		{
			return;
		}
		if (this.State == UIMenuMgr.StateMgr.State.Gift_Seed)
		{
			return;
		}
		switch (this.State)
		{
		case UIMenuMgr.StateMgr.State.Gift_Star:
		case UIMenuMgr.StateMgr.State.Gift_Gold:
		case UIMenuMgr.StateMgr.State.Gift_Seed:
			this.btnClickSound();
			this.delState_ = new UIMenuMgr.StateDelegator(this.Cor_Gift_Seed_Tab);
			break;
		}
		this.AddGiftShopState(UIMenuMgr.StateMgr.State.Gift_Seed, true);
	}

	/// <summary>
	/// Opens the gift request screen, but only from one of the three gift tabs.
	/// </summary>
	private void onGiftRequest()
	{
		if (this.isSetStateWorking)
		{
			return;
		}
		switch (this.State)
		{
		case UIMenuMgr.StateMgr.State.Gift_Star:
		case UIMenuMgr.StateMgr.State.Gift_Gold:
		case UIMenuMgr.StateMgr.State.Gift_Seed:
			this.btnClickSound();
			base.StartCoroutine(this.Cor_SetState(UIMenuMgr.StateMgr.State.Gift_Request));
			return;
		default:
			return;
		}
	}

	private void onTutoPassIn()
	{
		this.goTutorial.wait = 2;
	}

	private void onTutoPassOut()
	{
		this.goTutorial.wait = 1;
	}

	private void onGetGift()
	{
		if (this.isSetStateWorking)
		{
			return;
		}
		this.btnClickSound();
		// Friend points are shown in whole hundreds; integer division drops the rest, so 350
		// points shows 3.
		uint num = Database.userInfo.FriendPoint / 100u;
		this.goLobby.popupGift.Get<UILabel>("count").text = num.ToString();
		base.StartCoroutine(UIPopupMgr.ShowPopup(this.goLobby.popupGift, false));
	}

	/// <summary>
	/// Reactivates the object and its collider so the box is visible and clickable again.
	/// </summary>
	private void EnableButton(GameObject btn)
	{
		btn.SetActive(true);
		btn.Get<BoxCollider>().enabled = true;
	}

	/// <summary>
	/// Turns off only the collider, so the object stays visible but stops taking clicks.
	/// </summary>
	private void DisableButton(GameObject btn)
	{
		btn.Get<BoxCollider>().enabled = false;
	}

	/// <summary>
	/// Resets the three-box picker before showing it. The boxes become clickable, and the result
	/// panels and selected/not-selected markers left from an earlier draw are hidden.
	/// </summary>
	private void onTake_popup()
	{
		this.btnClickSound();
		// Switches the music for the draw; onGiftSelected restores the menu track when the picker
		// closes.
		SoundMgr.Play(SoundMgr.Type.BGM, "SND_BGM_PRESENT", -2f);
		GameObject gameObject = this.goLobby.popupGiftSelect;
		this.EnableButton(gameObject.Get("item1"));
		this.EnableButton(gameObject.Get("item2"));
		this.EnableButton(gameObject.Get("item3"));
		gameObject.Get("result1").SetActive(false);
		gameObject.Get("result2").SetActive(false);
		gameObject.Get("result3").SetActive(false);
		gameObject.Get("Present_Selected").SetActive(false);
		gameObject.Get("Present_NotSelected1").SetActive(false);
		gameObject.Get("Present_NotSelected2").SetActive(false);
		base.StartCoroutine(UIPopupMgr.ShowPopup(gameObject, null, false, false));
	}

	/// <summary>
	/// Runs one draw for box uiSelected (1–3): it sends the request, waits for either callback,
	/// animates the reveal, applies the reward and closes the picker.
	/// </summary>
	private IEnumerator onGiftSelected(uint uiSelected)
	{
		GameObject popup = this.goLobby.popupGiftSelect;
		// All three boxes lose their colliders at once, so a second pick cannot send another draw
		// while this one is pending.
		this.DisableButton(popup.Get("item1"));
		this.DisableButton(popup.Get("item2"));
		this.DisableButton(popup.Get("item3"));
		// -1 marks the reply as pending. The success callback sets 0 and the error callback the
		// server's code, either of which ends the loop below.
		int result = -1;
		SHOPGiftDrawRES res = null;
		Network.Inst.SendSHOPGiftDrawREQ(uiSelected, delegate(SHOPGiftDrawRES r)
		{
			result = 0;
			res = r;
		}, delegate(ushort e)
		{
			result = e;
		});
		// Polls every 0.1 s with no timeout, so the coroutine waits until one of the callbacks
		// fires.
		while (result == -1)
		{
			yield return new WaitForSeconds(0.1f);
		}
		if (result == 0)
		{
			// The reveal runs to its end (a click or 5 s) before any reward is written to
			// Database.
			yield return base.StartCoroutine(this.PlayGiftSelection(popup, uiSelected, res));
			// An item is added only when both its id and count are positive. Gold is overwritten
			// with the server's total uiGold, not increased by uiAddGold.
			if (res.uiItemID > 0u && res.uiItemCnt > 0u)
			{
				Database.itemList.AddItem(res.uiItemID, res.uiItemCnt);
			}
			if (res.uiAddGold > 0u)
			{
				Database.userInfo.Gold = res.uiGold;
			}
			// Friend points always take the server value, and the draw count is recomputed as in
			// onGetGift. When no draws remain, the Take button's collider is turned off.
			Database.userInfo.FriendPoint = res.uiFriendPnt;
			uint count = Database.userInfo.FriendPoint / 100u;
			this.goLobby.popupGift.Get<UILabel>("count").text = count.ToString();
			if (count == 0u)
			{
				this.goLobby.popupGift.Get<BoxCollider>("btnTake").enabled = false;
			}
		}
		else
		{
			// On failure, table text with the error code in place of {0} is shown in a Yes popup,
			// and no Database value changes.
			string msg = string.Format(Table.GetText(1030015u, "선물 뽑기 실패\n(Error = {0})"), result);
			yield return base.StartCoroutine(UIPopupMgr.SetYes(msg));
		}
		// Both outcomes close the picker and return to the menu music.
		yield return base.StartCoroutine(UIPopupMgr.HidePopup(popup, false, false));
		SoundMgr.Play(SoundMgr.Type.BGM, "SND_BGM_MENU", -2f);
	}

	/// <summary>
	/// Each box button passes its slot number, which PlayGiftSelection uses to decide where the
	/// real reward appears.
	/// </summary>
	private void onGiftSelected1()
	{
		this.btnClickSound();
		base.StartCoroutine(this.onGiftSelected(1u));
	}

	private void onGiftSelected2()
	{
		this.btnClickSound();
		base.StartCoroutine(this.onGiftSelected(2u));
	}

	private void onGiftSelected3()
	{
		this.btnClickSound();
		base.StartCoroutine(this.onGiftSelected(3u));
	}

	/// <summary>
	/// Chooses what the drawn panel shows, and an item id wins over gold. A null reply, or one with
	/// neither, leaves the panel untouched and therefore still hidden after onTake_popup's reset.
	/// </summary>
	private void SetGiftInfo(GameObject go, SHOPGiftDrawRES res)
	{
		if (res == null)
		{
			return;
		}
		if (res.uiItemID > 0u)
		{
			this.SetGiftInfo(go, 1u, res.uiItemID, res.uiItemCnt);
		}
		else if (res.uiAddGold > 0u)
		{
			this.SetGiftInfo(go, 4u, res.uiAddGold, 0u);
		}
	}

	/// <summary>
	/// Type 1 looks value up in the shop item table and shows the item's name and count. Type 4
	/// treats value as gold with group separators, e.g. 12000 → "12,000". Other types, or an item
	/// id not in the table, set nothing.
	/// </summary>
	private void SetGiftInfo(GameObject go, uint type, uint value, uint count)
	{
		if (type == 1u)
		{
			ShopItemInfo shopItemInfoByID = Table.GetShopItemInfoByID(value);
			if (shopItemInfoByID != null)
			{
				this.SetGiftInfo(go, shopItemInfoByID.Icon, string.Format("{0} {1} 개", shopItemInfoByID.Name, count));
			}
		}
		else if (type == 4u)
		{
			this.SetGiftInfo(go, "Menu_Shop_IMG_Gold_04", string.Format("{0:N0} 골드", value));
		}
	}

	/// <summary>
	/// Activates the panel, sets its sprite and sizes it to the sprite's pixel size with
	/// MakePixelPerfect, then writes the text to its "desc" label.
	/// </summary>
	private void SetGiftInfo(GameObject go, string spriteName, string text)
	{
		go.SetActive(true);
		UISprite uISprite = go.Get<UISprite>();
		uISprite.spriteName = spriteName;
		uISprite.MakePixelPerfect();
		go.Get<UILabel>("desc").text = text;
	}

	/// <summary>
	/// Reveals the picked box with the server's reward, then the other two with random table
	/// entries that are used only for display here. The order is 1 → 3 → 2, 2 → 1 → 3 or 3 → 2 → 1,
	/// with 0.3 s between reveals.
	/// </summary>
	private IEnumerator PlayGiftSelection(GameObject popup, uint uiSelected, SHOPGiftDrawRES res)
	{
		SoundMgr.Play(SoundMgr.Type.Effect, "SND_EFT_PRESENT_RESULT", -2f);
		GameObject item1 = popup.Get("item1");
		GameObject item2 = popup.Get("item2");
		GameObject item3 = popup.Get("item3");
		GameObject selected = popup.Get("Present_Selected");
		GameObject notSelected1 = popup.Get("Present_NotSelected1");
		GameObject notSelected2 = popup.Get("Present_NotSelected2");
		GameObject result1 = popup.Get("result1");
		GameObject result2 = popup.Get("result2");
		GameObject result3 = popup.Get("result3");
		RandomInfo rand1 = Table.GetRandomItem();
		RandomInfo rand2 = Table.GetRandomItem();
		// Each marker sprite sits 50 units above the box it replaces.
		Vector3 offset = new Vector3(0f, 50f, 0f);
		// One WaitForSeconds instance is reused for every pause.
		WaitForSeconds wait = new WaitForSeconds(0.3f);
		switch (uiSelected)
		{
		case 1u:
			item1.SetActive(false);
			selected.SetActive(true);
			selected.transform.localPosition = item1.transform.localPosition + offset;
			this.SetGiftInfo(result1, res);
			yield return wait;
			item3.SetActive(false);
			notSelected1.SetActive(true);
			notSelected1.transform.localPosition = item3.transform.localPosition + offset;
			this.SetGiftInfo(result3, rand1.Type, rand1.Value, rand1.Count);
			yield return wait;
			item2.SetActive(false);
			notSelected2.SetActive(true);
			notSelected2.transform.localPosition = item2.transform.localPosition + offset;
			this.SetGiftInfo(result2, rand2.Type, rand2.Value, rand2.Count);
			break;
		case 2u:
			item2.SetActive(false);
			selected.SetActive(true);
			selected.transform.localPosition = item2.transform.localPosition + offset;
			this.SetGiftInfo(result2, res);
			yield return wait;
			item1.SetActive(false);
			notSelected1.SetActive(true);
			notSelected1.transform.localPosition = item1.transform.localPosition + offset;
			this.SetGiftInfo(result1, rand1.Type, rand1.Value, rand1.Count);
			yield return wait;
			item3.SetActive(false);
			notSelected2.SetActive(true);
			notSelected2.transform.localPosition = item3.transform.localPosition + offset;
			this.SetGiftInfo(result3, rand2.Type, rand2.Value, rand2.Count);
			break;
		case 3u:
			item3.SetActive(false);
			selected.SetActive(true);
			selected.transform.localPosition = item3.transform.localPosition + offset;
			this.SetGiftInfo(result3, res);
			yield return wait;
			item2.SetActive(false);
			notSelected1.SetActive(true);
			notSelected1.transform.localPosition = item2.transform.localPosition + offset;
			this.SetGiftInfo(result2, rand1.Type, rand1.Value, rand1.Count);
			yield return wait;
			item1.SetActive(false);
			notSelected2.SetActive(true);
			notSelected2.transform.localPosition = item1.transform.localPosition + offset;
			this.SetGiftInfo(result1, rand2.Type, rand2.Value, rand2.Count);
			break;
		}
		bool clicked = false;
		// The cover's handlers are cleared first, so its click only sets this wait's flag. The
		// loop ends on a click or after 5 s measured with Time.realtimeSinceStartup, which ignores
		// Time.timeScale.
		UIEventTrigger et = popup.Get("cover").Get<UIEventTrigger>();
		et.onClick.Clear();
		et.onClick.Add(new EventDelegate(delegate
		{
			clicked = true;
		}));
		clicked = false;
		float endTime = Time.realtimeSinceStartup + 5f;
		WaitForSeconds wait2 = new WaitForSeconds(0.1f);
		while (!clicked && Time.realtimeSinceStartup < endTime)
		{
			yield return wait2;
		}
	}

	/// <summary>
	/// Drives the start button, whose effect depends on the screen: from the menu screens it opens
	/// the item shop, and from the item shop it checks resources, buys the chosen items and
	/// launches the game.
	/// </summary>
	private IEnumerator onGameStart()
	{
		// Offline, the tutorial flag is set and the loading popup opens, with no shop or network
		// step.
		if (!Network.isNetwork)
		{
			this.btnClickSound();
			Database.userInfo.ucTutorial = 1;
			this.SetPopup(UIMenuMgr.StateMgr.Popup.Loading);
			yield break;
		}
		// From these four screens the button leads to the item shop; only the lobby plays the
		// click sound here.
		if (this.State == UIMenuMgr.StateMgr.State.Lobby || this.State == UIMenuMgr.StateMgr.State.Message || this.State == UIMenuMgr.StateMgr.State.Challenge || this.State == UIMenuMgr.StateMgr.State.EntireRank)
		{
			if (this.State == UIMenuMgr.StateMgr.State.Lobby)
			{
				this.btnClickSound();
			}
			// For game type 1, the server first checks the challenge count for the target game id.
			// Any positive result clears the pending start request and stops with a message, and
			// 20009 gets fixed text instead of the error table.
			if (Database.Inst.gameStartREQ.ucGameType == 1)
			{
				this.SendMSNGChallengeCountCheckREQ(Database.Inst.gameStartREQ.ullReqGameID);
				while (this.iResult_ == -1)
				{
					yield return new WaitForSeconds(0.2f);
				}
				if (this.iResult_ > 0)
				{
					Database.Inst.gameStartREQ = new USERGameStartREQ();
					string msg = string.Empty;
					if (this.iResult_ == 20009)
					{
						msg = "이 친구와 이미 진행중인 도전이 많아요.\n다른 친구에게 도전해보세요 ^^";
					}
					else
					{
						msg = Table.GetErr((uint)this.iResult_);
					}
					yield return base.StartCoroutine(UIPopupMgr.SetYes(msg));
					yield break;
				}
			}
			this.SendSHOPDailyMissionREQ();
			// Waits while iResult_ stays 0, then opens the item shop whatever value ended the
			// wait.
			while (this.iResult_ == 0)
			{
				yield return new WaitForSeconds(0.2f);
			}
			base.StartCoroutine(this.Cor_SetState(UIMenuMgr.StateMgr.State.ItemShop));
			yield break;
		}
		// Checks resources in order: seeds, then gold, then stars. The first shortfall shows a
		// message and jumps to that currency's shop.
		if (this.State == UIMenuMgr.StateMgr.State.ItemShop)
		{
			this.btnClickSound();
			string askMsg = string.Empty;
			Database.USERInfo dbu = Database.userInfo;
			if (dbu.Seed < 1u)
			{
				askMsg = string.Format(Table.GetText(1020005u, "씨앗이 부족합니다."));
				yield return base.StartCoroutine(UIPopupMgr.SetYes(askMsg));
				base.StartCoroutine(this.Cor_SetState(UIMenuMgr.StateMgr.State.Shop_Seed));
				yield break;
			}
			Database.SHOPItemBuy dbi = Database.itemBuy;
			List<SHOPItemBuyREQ.Item> list = ShopItem.GetItemBuyList();
			dbi.SetFlags(list);
			if (list.Count > 0 && Network.isNetwork)
			{
				// Costs are compared after CalcCost(list); Cash is the balance checked against
				// beforeStar, and a shortfall there leads to the star shop.
				dbi.CalcCost(list);
				if (dbu.Gold < dbi.beforeGold)
				{
					askMsg = string.Format(Table.GetText(1020004u, "골드가 부족합니다."));
					yield return base.StartCoroutine(UIPopupMgr.SetYes(askMsg));
					base.StartCoroutine(this.Cor_SetState(UIMenuMgr.StateMgr.State.Shop_Gold));
					yield break;
				}
				if (dbu.Cash < dbi.beforeStar)
				{
					askMsg = string.Format(Table.GetText(1020003u, "별이 부족합니다."));
					yield return base.StartCoroutine(UIPopupMgr.SetYes(askMsg));
					base.StartCoroutine(this.Cor_SetState(UIMenuMgr.StateMgr.State.Shop_Star));
					yield break;
				}
				float wait = 0.2f;
				this.SendSHOPItemBuyREQ(list);
				while (this.iResult_ == -1)
				{
					yield return new WaitForSeconds(wait);
				}
				// A failed purchase shows the error and stops before any seed is spent.
				if (this.iResult_ != 0)
				{
					yield return base.StartCoroutine(UIPopupMgr.ShowError((ushort)this.iResult_));
					yield break;
				}
			}
			// Game type 2 spends no seed; other types take one, which the Seed < 1 check above
			// ensures is there.
			if (Database.Inst.gameStartREQ.ucGameType != 2)
			{
				Database.userInfo.Seed--;
			}
			// The pause is longer when few seeds remain. For example, 5 seeds before a type 0
			// start leaves 4, so the 0.3 s wait runs.
			if (Database.userInfo.Seed < 5u)
			{
				yield return new WaitForSeconds(0.3f);
			}
			else
			{
				yield return new WaitForSeconds(0.1f);
			}
			LobbyUser.dicRank_ = null;
			MessageItem.gridMessage_ = null;
			MessageItem.gridChallenge_ = null;
			// Type 0 opens the loading popup directly; any other type goes through the VS_Start
			// screen first.
			if (Database.Inst.gameStartREQ.ucGameType != 0)
			{
				base.StartCoroutine(this.Cor_SetState(UIMenuMgr.StateMgr.State.VS_Start));
			}
			else
			{
				this.SetPopup(UIMenuMgr.StateMgr.Popup.Loading);
			}
		}
	}

	/// <summary>
	/// Only works from the lobby, and this handler does not read isSetStateWorking.
	/// </summary>
	private void onChallenge()
	{
		if (this.State == UIMenuMgr.StateMgr.State.Lobby)
		{
			this.btnClickSound();
			base.StartCoroutine(this.Cor_SetState(UIMenuMgr.StateMgr.State.Challenge));
		}
	}

	/// <summary>
	/// Challenge-screen tabs only store a coroutine in delState_; they do not call Cor_SetState.
	/// </summary>
	private void onChallengeBuddyListTab()
	{
		if (this.isSetStateWorking)
		{
			return;
		}
		switch (this.State)
		{
		case UIMenuMgr.StateMgr.State.Challenge:
			this.btnClickSound();
			this.delState_ = new UIMenuMgr.StateDelegator(this.Cor_Challenge_BuddyList_Tab);
			break;
		}
	}

	private void onChallengeChallengeListTab()
	{
		if (this.isSetStateWorking)
		{
			return;
		}
		switch (this.State)
		{
		case UIMenuMgr.StateMgr.State.Challenge:
			this.btnClickSound();
			this.delState_ = new UIMenuMgr.StateDelegator(this.Cor_Challenge_ChallengeList_Tab);
			break;
		}
	}

	/// <summary>
	/// Reachable only from Lobby or Challenge, as are onOption, onInvite and onMessage.
	/// </summary>
	private void onEntireRank()
	{
		switch (this.State)
		{
		case UIMenuMgr.StateMgr.State.Lobby:
		case UIMenuMgr.StateMgr.State.Challenge:
			this.btnClickSound();
			base.StartCoroutine(this.Cor_SetState(UIMenuMgr.StateMgr.State.EntireRank));
			break;
		}
	}

	private void onBlog()
	{
		this.btnClickSound();
		// Opens the address held in text table entry 4000001 with Application.OpenURL.
		Application.OpenURL(Table.GetText(4000001u));
	}

	private void onOption()
	{
		switch (this.State)
		{
		case UIMenuMgr.StateMgr.State.Lobby:
		case UIMenuMgr.StateMgr.State.Challenge:
			this.btnClickSound();
			base.StartCoroutine(this.Cor_SetState(UIMenuMgr.StateMgr.State.Option));
			break;
		}
	}

	private void onInvite()
	{
		switch (this.State)
		{
		case UIMenuMgr.StateMgr.State.Lobby:
		case UIMenuMgr.StateMgr.State.Challenge:
			this.btnClickSound();
			base.StartCoroutine(this.Cor_SetState(UIMenuMgr.StateMgr.State.Invite));
			break;
		}
	}

	private void onMessage()
	{
		switch (this.State)
		{
		case UIMenuMgr.StateMgr.State.Lobby:
		case UIMenuMgr.StateMgr.State.Challenge:
			this.btnClickSound();
			base.StartCoroutine(this.Cor_SetState(UIMenuMgr.StateMgr.State.Message));
			break;
		}
	}

	/// <summary>
	/// Message-screen tabs act only while State is Message and only replace delState_.
	/// </summary>
	private void onMessageSeedTab()
	{
		if (this.isSetStateWorking)
		{
			return;
		}
		switch (this.State)
		{
		case UIMenuMgr.StateMgr.State.Message:
			this.btnClickSound();
			this.delState_ = new UIMenuMgr.StateDelegator(this.Cor_Message_Seed_Tab);
			break;
		}
	}

	private void onMessageGiftTab()
	{
		if (this.isSetStateWorking)
		{
			return;
		}
		switch (this.State)
		{
		case UIMenuMgr.StateMgr.State.Message:
			this.btnClickSound();
			this.delState_ = new UIMenuMgr.StateDelegator(this.Cor_Message_Gift_Tab);
			break;
		}
	}

	private void onMessageChallengeTab()
	{
		if (this.isSetStateWorking)
		{
			return;
		}
		switch (this.State)
		{
		case UIMenuMgr.StateMgr.State.Message:
			this.btnClickSound();
			this.delState_ = new UIMenuMgr.StateDelegator(this.Cor_Message_Challenge_Tab);
			break;
		}
	}

	/// <summary>
	/// Accepts every unread message on the current message tab, one at a time: each ClickButton
	/// coroutine finishes before the next starts. The cover blocks other input for the whole run.
	/// Only the Seed and Gift tabs act, and a zero count returns before the cover is shown.
	/// </summary>
	private IEnumerator onAcceptAll()
	{
		if (this.isSetStateWorking)
		{
			yield break;
		}
		UIMenuMgr.StateMgr.State state = this.State;
		if (state == UIMenuMgr.StateMgr.State.Message)
		{
			switch (this.messageType_)
			{
			case MessageItem.MessageType.Seed:
			{
				if (Database.Inst.MessageSeedCount == 0)
				{
					yield break;
				}
				UIPopupMgr.Cover_On();
				// Read messages and messages of other types are skipped.
				foreach (MessageItem msg in MessageItem.gridMessage_.Values)
				{
					if (msg.msgType_ != MessageItem.MessageType.Seed)
					{
						continue;
					}
					if (msg.read_)
					{
						continue;
					}
					yield return base.StartCoroutine(msg.ClickButton_Seed());
				}
				UIPopupMgr.Cover_Off();
				yield break;
			}
			case MessageItem.MessageType.Gift:
			{
				if (Database.Inst.MessageGiftCount == 0)
				{
					yield break;
				}
				UIPopupMgr.Cover_On();
				foreach (MessageItem msg in MessageItem.gridMessage_.Values)
				{
					if (msg.msgType_ != MessageItem.MessageType.Gift)
					{
						continue;
					}
					if (msg.read_)
					{
						continue;
					}
					yield return base.StartCoroutine(msg.ClickButton_Gift());
				}
				UIPopupMgr.Cover_Off();
				yield break;
			}
			}
		}
	}
}
