/*
 * Drives the menu's screen changes. Each Cor_SetState_ coroutine reads State as the screen being
 * left and slides that screen's panel off to the left or right, often along with the Seed bar and
 * the top menu. It then either slides the new panel in directly or stores a setup coroutine in
 * delState_ to run later. StateList works as a back-stack of screens: entering a screen appends
 * it, returning to one removes the entries above it, and entering Lobby resets the list to Lobby
 * alone. Tweens that are started but not yielded run alongside the awaited one, so each step waits
 * only for the main panel. Shop and gift tabs record themselves through AddShopState and
 * AddGiftShopState rather than StateList.Add.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public partial class UIMenuMgr : UIMgrBase
{
	/// <summary>
	/// Returns to the lobby in four steps. It slides the old panel out to the right, resets the
	/// pending game-start request unless a challenge retry is running, and slides the lobby in from
	/// the left or defers full setup. Last, it makes Lobby the only entry in StateList.
	/// </summary>
	private IEnumerator Cor_SetState_Lobby()
	{
		switch(State)
		{
		case StateMgr.State.ItemShop :
		    // The Seed bar tween is started but not awaited, so it runs in parallel with the item
		    // shop slide; only the item shop slide gates the next step.
		    StartCoroutine(Tween_Out_Right(goLobby.Seed));
            yield return StartCoroutine(Tween_Out_Right(goLobby.itemShop));			
			break;
			
		case StateMgr.State.Shop_Star :
		case StateMgr.State.Shop_Gold :
		case StateMgr.State.Shop_Seed :		
		    yield return StartCoroutine(Tween_Out_Right(goLobby.shop));			
			break;
			
		case StateMgr.State.Gift_Star :
		case StateMgr.State.Gift_Gold :
		case StateMgr.State.Gift_Seed :	
		    yield return StartCoroutine(Tween_Out_Right(goLobby.gift));			
			break;
			
		case StateMgr.State.Challenge :			
			StartCoroutine(Tween_Out_Right(goLobby.Seed));
		    yield return StartCoroutine(Tween_Out_Right(goLobby.challenge));
			// When leaving Challenge, the lobby menu is put back under the lobby panel at local x
			// 0 and its challenge button is shown again, so it sits with the lobby panel once
			// more.
			goLobby.lobbyMenu.transform.parent = goLobby.lobby.transform;
			goLobby.lobbyMenu.transform.SetLocalX(0);
			goLobby.lobbyMenu.Get("btnChallenge").SetActive(true);
		    break;
		case StateMgr.State.EntireRank :
		    yield return StartCoroutine(Tween_Out_Right(goLobby.entireRank));	
			break;
			
		case StateMgr.State.Option :
		    yield return StartCoroutine(Tween_Out_Right(goLobby.option));	
			break;
			
		case StateMgr.State.Invite :
		    yield return StartCoroutine(Tween_Out_Right(goLobby.invite));	
			break;
			
		case StateMgr.State.Message :
		    yield return StartCoroutine(Tween_Out_Right(goLobby.message));
			// This runs only after the slide-out completes, so read messages are removed once the
			// panel is off screen.
			MessageItem.DeleteReadMessage(goLobby);
			break;			
				
		// These states have no panel of their own to slide out.
		case StateMgr.State.None :
		case StateMgr.State.Result :
		case StateMgr.State.LevelUp :
		case StateMgr.State.RankUp:
			break;
		}
				
		// A fresh USERGameStartREQ is made on every lobby entry except a challenge retry. In that
		// case the existing request is kept until onGameStart is sent at the end of this method.
		if(!Database.Inst.retryChallenge)
		{
			Database.Inst.gameStartREQ = new USERGameStartREQ();		
		}
		
		switch(State)
		{
		case StateMgr.State.ItemShop :
		case StateMgr.State.Shop_Star :
		case StateMgr.State.Shop_Gold :
		case StateMgr.State.Shop_Seed :
		case StateMgr.State.Gift_Star :
		case StateMgr.State.Gift_Gold :
		case StateMgr.State.Gift_Seed :
		case StateMgr.State.Challenge :				
			// Cor_SetState_Challenge switches the BGM to SND_BGM_VSMENU, so leaving Challenge
			// restores SND_BGM_MENU.
			if(State == StateMgr.State.Challenge)
			{
				SoundMgr.Play(SoundMgr.Type.Bgm, "SND_BGM_MENU", -2f);
			}
		
			// The lobby grid's virtual list is invalidated before the slide-in, so its rows are
			// rebuilt before the lobby becomes visible.
			goLobby.lobbyGrid.Get<UIVirtualList>().Invalidate();
			
		    StartCoroutine(Tween_In_Left(goLobby.Seed));
		    yield return StartCoroutine(Tween_Lobby_In());
		    break;
		    
		case StateMgr.State.EntireRank :	
		case StateMgr.State.Option :	
		case StateMgr.State.Invite :	
		case StateMgr.State.Message :
			if(State == StateMgr.State.EntireRank)
			{
				SoundMgr.Play(SoundMgr.Type.Bgm, "SND_BGM_MENU", -2f);
			}
		
			goLobby.lobbyGrid.Get<UIVirtualList>().Invalidate();

		    // EntireRank, Option and Invite slide the top menu out when entered from the lobby, so
		    // returning from this group slides it back in.
		    StartCoroutine(Tween_Menu_Top_In());			
		    StartCoroutine(Tween_In_Left(goLobby.Seed));
		    yield return StartCoroutine(Tween_Lobby_In());
		    break;

		case StateMgr.State.None :	
		case StateMgr.State.Result :
		case StateMgr.State.LevelUp :
		case StateMgr.State.RankUp:
		    // Coming from no screen, a result or a level or rank up, there is no panel to slide.
		    // Full lobby setup is deferred through delState_ to Cor_LobbyUIInit, which builds the
		    // lobby and runs Cor_LobbyGroupInit.
		    delState_ = new StateDelegator(Cor_LobbyUIInit);
		    break;
		}
		
		// The back-stack is reset to Lobby alone, discarding any deeper history.
		StateList.Clear();
		StateList.Add(StateMgr.State.Lobby);
		
		// A pending challenge retry is consumed here. The flag is cleared before onGameStart is
		// sent to this GameObject's components, so the retry fires once and the next lobby entry
		// builds a fresh request again.
		if(Database.Inst.retryChallenge)
		{
			Database.Inst.retryChallenge = false;
			SendMessage("onGameStart");
		}
	}
	
	/// <summary>
	/// Opens the item shop. It slides out the old screen, sets up the start button for a normal
	/// game or a challenge, and slides the item shop in, or defers to Cor_ItemShop_Set when its
	/// grid is missing. It then shows any pending mission-complete popup.
	/// </summary>
	private IEnumerator Cor_SetState_ItemShop()
	{
		switch(State)
		{
		case StateMgr.State.Lobby :
		    StartCoroutine(Tween_Out_Left(goLobby.Seed));
            yield return StartCoroutine(Tween_Out_Left(goLobby.lobby));			
			break;
			
		case StateMgr.State.Shop_Star :
		case StateMgr.State.Shop_Gold :
		case StateMgr.State.Shop_Seed :		
		    yield return StartCoroutine(Tween_Out_Right(goLobby.shop));			
			break;
			
		case StateMgr.State.Message :
		    yield return StartCoroutine(Tween_Out_Left(goLobby.message));	
			break;
			
		case StateMgr.State.Challenge :			
			StartCoroutine(Tween_Out_Left(goLobby.Seed));
		    yield return StartCoroutine(Tween_Out_Left(goLobby.challenge));
		    break;
		    
		case StateMgr.State.EntireRank :
		    yield return StartCoroutine(Tween_Out_Left(goLobby.entireRank));	
			break;
			
		// Entering the item shop from itself has nothing to slide out.
		case StateMgr.State.ItemShop :
			break;			
		}
		
		// The start button is configured only when both the lobby and its itemShopStart object
		// exist.
		if(goLobby != null && goLobby.itemShopStart)
		{
			// A ucGameType of 0 shows the normal start sprite and hides the challenge target. Any
			// other value shows the challenge sprite and puts the request's szReqNickName, passed
			// through CheckWidth with 80, into the target label.
			if(Database.Inst.gameStartREQ.ucGameType == 0)
			{
				goLobby.itemShopStart.Get<UISprite>().spriteName = "Menu_B_GameStart";
				goLobby.itemShopStart.Get("challengeTarget").SetActive(false);
			}
			else
			{
				goLobby.itemShopStart.Get<UISprite>().spriteName = "Menu_B_ChallengeStart";
				goLobby.itemShopStart.Get("challengeTarget").SetActive(true);
				UILabel label = goLobby.itemShopStart.Get<UILabel>("challengeTarget/text");
				label.text = label.CheckWidth(Database.Inst.gameStartREQ.szReqNickName, 80);
			}
		}
		
		switch(State)
		{					
		case StateMgr.State.Challenge :	
		case StateMgr.State.Lobby :	
			if(State == StateMgr.State.Challenge)
			{
				SoundMgr.Play(SoundMgr.Type.Bgm, "SND_BGM_MENU", -2f);
			}
				
			// When itemShopGrid exists, the shop is refreshed by Cor_ItemShop_Update and slid in
			// from the right here. When it does not, the whole setup is left to Cor_ItemShop_Set
			// through delState_.
			if(goLobby != null && goLobby.itemShopGrid)
			{ 
				StartCoroutine(Cor_ItemShop_Update());						
		        StartCoroutine(Tween_In_Right(goLobby.Seed));	
				StartCoroutine(Tween_Btn_In(goLobby.itemShop.Get("btnStart")));			
			    yield return StartCoroutine(Tween_In_Right(goLobby.itemShop));							
			}
			else
			{
				delState_ = new StateDelegator(Cor_ItemShop_Set);				
			}
		    break;
		    
		case StateMgr.State.Shop_Star :
		case StateMgr.State.Shop_Gold :
		case StateMgr.State.Shop_Seed :
		    // Coming back from a shop tab slides the item shop in from the left, removes that tab
		    // from StateList and exits early. As a result, ItemShop is not appended again and the
		    // mission popup below is skipped.
		    StartCoroutine(Tween_In_Left(goLobby.Seed));	
			StartCoroutine(Tween_Btn_In(goLobby.itemShop.Get("btnStart")));			
		    yield return StartCoroutine(Tween_In_Left(goLobby.itemShop));				
			StateList.Remove(State);
		    yield break;			
		    
		case StateMgr.State.EntireRank :
		case StateMgr.State.Message :
			if(State == StateMgr.State.EntireRank)
			{
				SoundMgr.Play(SoundMgr.Type.Bgm, "SND_BGM_MENU", -2f);
			}	
			
		    // The top menu is slid back in for these sources; Cor_SetState_EntireRank hides it
		    // when entered from ItemShop.
		    StartCoroutine(Tween_Menu_Top_In());		
			
			if(goLobby != null && goLobby.itemShopGrid)
			{ 
				StartCoroutine(Cor_ItemShop_Update());						
		        StartCoroutine(Tween_In_Right(goLobby.Seed));	
				StartCoroutine(Tween_Btn_In(goLobby.itemShop.Get("btnStart")));			
			    yield return StartCoroutine(Tween_In_Right(goLobby.itemShop));							
			}
			else
			{
				delState_ = new StateDelegator(Cor_ItemShop_Set);			
			}
		    break;	
			
		case StateMgr.State.ItemShop :		    
			break;		
		}
			
		// Every path that reaches this line appends ItemShop; only the return from a shop tab
		// exits before it.
		StateList.Add(StateMgr.State.ItemShop);
		
		// A non-empty missionComplete_ holds popup text. It is shown with a yes button and
		// awaited, then cleared so it appears once, and the stored missionPay_ response is
		// applied.
		if(Database.Inst.missionComplete_.Length > 0)
		{
			yield return StartCoroutine(UIPopupMgr.SetYes(Database.Inst.missionComplete_));
			Database.Inst.missionComplete_ = string.Empty;
			
			SHOPDailyMissionPayRES res = Database.Inst.missionPay_;
			
			// Cash is updated only when the earned amount is positive and the local value plus
			// that amount equals the response's owned total. For example, Cash 100, uiEarnCash 20
			// and uiOwnCash 120 sets Cash to 120, while uiOwnCash 130 leaves it at 100. Gold uses
			// the same check.
			if(res.uiEarnCash > 0 && Database.userInfo.Cash + res.uiEarnCash == res.uiOwnCash)
			{
				Database.userInfo.Cash = res.uiOwnCash;
			}
			
			if(res.uiEarnGold > 0 && Database.userInfo.Gold + res.uiEarnGold == res.uiOwnGold)
			{
				Database.userInfo.Gold = res.uiOwnGold;
			}
		}
	}
	
	/// <summary>
	/// Opens the star shop tab. After sliding out the old screen, it picks a setup coroutine for
	/// delState_ by source: Cor_Shop_Star_Set from Lobby, ItemShop or Challenge, Cor_Shop_Star_Tab
	/// from another shop tab, or Cor_Shop_Star_Set_Left from a gift screen.
	/// </summary>
	private IEnumerator Cor_SetState_Shop_Star()
	{		
		switch(State)
		{
		case StateMgr.State.Lobby :			
		    StartCoroutine(Tween_Out_Left(goLobby.Seed));
            yield return StartCoroutine(Tween_Out_Left(goLobby.lobby));			
			break;
		
		case StateMgr.State.ItemShop :			
		    StartCoroutine(Tween_Out_Left(goLobby.Seed));
            yield return StartCoroutine(Tween_Out_Left(goLobby.itemShop));			
			break;
			
		case StateMgr.State.Gift_Star :
		case StateMgr.State.Gift_Gold :
		case StateMgr.State.Gift_Seed :		
		    yield return StartCoroutine(Tween_Out_Right(goLobby.gift));			
			break;

		// Of the three shop tabs, only the star tab handles a return from Gift_Send.
		case StateMgr.State.Gift_Send :		
		    yield return StartCoroutine(Tween_Out_Right(goLobby.giftSend));			
			break;
			
		case StateMgr.State.Challenge :			
			 StartCoroutine(Tween_Out_Left(goLobby.Seed));
		     yield return StartCoroutine(Tween_Out_Left(goLobby.challenge));
		     break;
		}
		
		switch(State)
		{					
		case StateMgr.State.Lobby :		    
		case StateMgr.State.ItemShop :		    
		case StateMgr.State.Challenge :
			if(State == StateMgr.State.Challenge)
			{
				SoundMgr.Play(SoundMgr.Type.Bgm, "SND_BGM_MENU", -2f);
			}
			
			delState_ = new StateDelegator(Cor_Shop_Star_Set);
		    break;
		    
		case StateMgr.State.Shop_Star :
		case StateMgr.State.Shop_Gold :
		case StateMgr.State.Shop_Seed :	
			// Switching between shop tabs slides nothing out above, so only the tab content is set
			// through Cor_Shop_Star_Tab.
			delState_ = new StateDelegator(Cor_Shop_Star_Tab);
		    break;
		    
		case StateMgr.State.Gift_Star :
		case StateMgr.State.Gift_Gold :
		case StateMgr.State.Gift_Seed :
			delState_ = new StateDelegator(Cor_Shop_Star_Set_Left);
			// Returning from a gift tab drops that gift entry from StateList, so it is no longer
			// in the back-stack.
			StateList.Remove(State);
		    break;	
		    
		case StateMgr.State.Gift_Send :
		    // Gift_Send slides the top menu out when entered, so it is shown again here.
		    StartCoroutine(Tween_Menu_Top_In());
			delState_ = new StateDelegator(Cor_Shop_Star_Set_Left);
			StateList.Remove(State);		
			// This walks StateList from the end so that removals do not shift entries not yet
			// visited, and drops every Gift_Star, Gift_Gold or Gift_Seed entry. For example,
			// [Lobby, Shop_Star, Gift_Star, Gift_Send] loses Gift_Send above and Gift_Star here,
			// leaving [Lobby, Shop_Star].
			for(int i = StateList.Count - 1; i > -1; i--)
			{
				switch(StateList[i])
				{
				case StateMgr.State.Gift_Star :
				case StateMgr.State.Gift_Gold :
				case StateMgr.State.Gift_Seed :
					StateList.Remove(StateList[i]);
					break;
				}
			}
		    break;
		}
		
		AddShopState(StateMgr.State.Shop_Star, false);
	}
	
	/// <summary>
	/// Follows the same flow as Cor_SetState_Shop_Star for the gold tab, using the Cor_Shop_Gold_
	/// setup coroutines; a return from Gift_Send has no case here.
	/// </summary>
	private IEnumerator Cor_SetState_Shop_Gold()
	{		
		switch(State)
		{
		case StateMgr.State.Lobby :			
		    StartCoroutine(Tween_Out_Left(goLobby.Seed));
            yield return StartCoroutine(Tween_Out_Left(goLobby.lobby));			
			break;
		
		case StateMgr.State.ItemShop :			
		    StartCoroutine(Tween_Out_Left(goLobby.Seed));
            yield return StartCoroutine(Tween_Out_Left(goLobby.itemShop));			
			break;
			
		case StateMgr.State.Gift_Star :
		case StateMgr.State.Gift_Gold :
		case StateMgr.State.Gift_Seed :		
		    yield return StartCoroutine(Tween_Out_Right(goLobby.gift));			
			break;
			
		case StateMgr.State.Challenge :			
			 StartCoroutine(Tween_Out_Left(goLobby.Seed));
		     yield return StartCoroutine(Tween_Out_Left(goLobby.challenge));
		     break;
		}
		
		switch(State)
		{					
		case StateMgr.State.Lobby :
		case StateMgr.State.ItemShop :
		case StateMgr.State.Challenge :
			if(State == StateMgr.State.Challenge)
			{
				SoundMgr.Play(SoundMgr.Type.Bgm, "SND_BGM_MENU", -2f);
			}
			
			delState_ = new StateDelegator(Cor_Shop_Gold_Set);
		    break;
		    
		case StateMgr.State.Shop_Star :
		case StateMgr.State.Shop_Gold :
		case StateMgr.State.Shop_Seed :	
			delState_ = new StateDelegator(Cor_Shop_Gold_Tab);
		    break;
		    
		case StateMgr.State.Gift_Star :
		case StateMgr.State.Gift_Gold :
		case StateMgr.State.Gift_Seed :
			delState_ = new StateDelegator(Cor_Shop_Gold_Set_Left);
			StateList.Remove(State);
		    break;
		}

		AddShopState(StateMgr.State.Shop_Gold, false);
	}
	
	/// <summary>
	/// Follows the same flow as Cor_SetState_Shop_Gold for the seed tab, with the Cor_Shop_Seed_
	/// setup coroutines.
	/// </summary>
	private IEnumerator Cor_SetState_Shop_Seed()
	{		
		switch(State)
		{
		case StateMgr.State.Lobby :			
		    StartCoroutine(Tween_Out_Left(goLobby.Seed));
            yield return StartCoroutine(Tween_Out_Left(goLobby.lobby));			
			break;
		
		case StateMgr.State.ItemShop :			
		    StartCoroutine(Tween_Out_Left(goLobby.Seed));
            yield return StartCoroutine(Tween_Out_Left(goLobby.itemShop));			
			break;
			
		case StateMgr.State.Gift_Star :
		case StateMgr.State.Gift_Gold :
		case StateMgr.State.Gift_Seed :		
		    yield return StartCoroutine(Tween_Out_Right(goLobby.gift));			
			break;
			
		case StateMgr.State.Challenge :			
			 StartCoroutine(Tween_Out_Left(goLobby.Seed));
		     yield return StartCoroutine(Tween_Out_Left(goLobby.challenge));
		     break;
		}
		
		switch(State)
		{					
		case StateMgr.State.Lobby :
		case StateMgr.State.ItemShop :
		case StateMgr.State.Challenge :
			if(State == StateMgr.State.Challenge)
			{
				SoundMgr.Play(SoundMgr.Type.Bgm, "SND_BGM_MENU", -2f);
			}
			
			delState_ = new StateDelegator(Cor_Shop_Seed_Set);
		    break;
		    
		case StateMgr.State.Shop_Star :
		case StateMgr.State.Shop_Gold :
		case StateMgr.State.Shop_Seed :	
			delState_ = new StateDelegator(Cor_Shop_Seed_Tab);
		    break;
		    
		case StateMgr.State.Gift_Star :
		case StateMgr.State.Gift_Gold :
		case StateMgr.State.Gift_Seed :
			delState_ = new StateDelegator(Cor_Shop_Seed_Set_Left);	
			StateList.Remove(State);
		    break;
		}

		AddShopState(StateMgr.State.Shop_Seed, false);
	}
	
	/// <summary>
	/// Opens the star gift tab. From Lobby, Challenge or Shop_Star, setup is deferred to
	/// Cor_Gift_Star_Set. From Gift_Send or Gift_Request, which slid the gift panel out to the
	/// left, the panel and top menu slide back in and that sub-screen is removed from StateList.
	/// </summary>
	private IEnumerator Cor_SetState_Gift_Star()
	{
		switch(State)
		{
		case StateMgr.State.Lobby :			
		    StartCoroutine(Tween_Out_Left(goLobby.Seed));
            yield return StartCoroutine(Tween_Out_Left(goLobby.lobby));			
			break;
		
		case StateMgr.State.Challenge :			
			 StartCoroutine(Tween_Out_Left(goLobby.Seed));
		     yield return StartCoroutine(Tween_Out_Left(goLobby.challenge));
		     break;
		     
		case StateMgr.State.Shop_Star :	
		    yield return StartCoroutine(Tween_Out_Left(goLobby.shop));			
			break;
			
		case StateMgr.State.Gift_Send :		
		    yield return StartCoroutine(Tween_Out_Right(goLobby.giftSend));			
			break;
			
		case StateMgr.State.Gift_Request :		
		    yield return StartCoroutine(Tween_Out_Right(goLobby.giftRequest));			
			break;
		}
		
		switch(State)
		{					
		case StateMgr.State.Lobby :	
		case StateMgr.State.Shop_Star :
		case StateMgr.State.Challenge :
			if(State == StateMgr.State.Challenge)
			{
				SoundMgr.Play(SoundMgr.Type.Bgm, "SND_BGM_MENU", -2f);
			}
			
			delState_ = new StateDelegator(Cor_Gift_Star_Set);
		    break;
			
		case StateMgr.State.Gift_Send :
		case StateMgr.State.Gift_Request :
			StartCoroutine(Tween_Menu_Top_In());
		    yield return StartCoroutine(Tween_In_Left(goLobby.gift));
			StateList.Remove(State);
			break;
		}	

		AddGiftShopState(StateMgr.State.Gift_Star, false);
	}
	
	/// <summary>
	/// Gold counterpart of Cor_SetState_Gift_Star, with cases only for Shop_Gold, Gift_Send and
	/// Gift_Request. Any other State slides and defers nothing but still records Gift_Gold.
	/// </summary>
	private IEnumerator Cor_SetState_Gift_Gold()
	{
		switch(State)
		{
		case StateMgr.State.Shop_Gold :	
		    yield return StartCoroutine(Tween_Out_Left(goLobby.shop));			
			break;
			
		case StateMgr.State.Gift_Send :		
		    yield return StartCoroutine(Tween_Out_Right(goLobby.giftSend));			
			break;
			
		case StateMgr.State.Gift_Request :		
		    yield return StartCoroutine(Tween_Out_Right(goLobby.giftRequest));			
			break;			
		}

		switch(State)
		{	
		case StateMgr.State.Shop_Gold :	
			delState_ = new StateDelegator(Cor_Gift_Gold_Set);
			break;
			
		case StateMgr.State.Gift_Send :
		case StateMgr.State.Gift_Request :
			StartCoroutine(Tween_Menu_Top_In());
		    yield return StartCoroutine(Tween_In_Left(goLobby.gift));
			StateList.Remove(State);
			break;
		}	

		AddGiftShopState(StateMgr.State.Gift_Gold, false);
	}
	
	/// <summary>
	/// Seed counterpart of Cor_SetState_Gift_Gold, with cases only for Shop_Seed, Gift_Send and
	/// Gift_Request.
	/// </summary>
	private IEnumerator Cor_SetState_Gift_Seed()
	{
		switch(State)
		{		
		case StateMgr.State.Shop_Seed :	
		    yield return StartCoroutine(Tween_Out_Left(goLobby.shop));			
			break;
			
		case StateMgr.State.Gift_Send :		
		    yield return StartCoroutine(Tween_Out_Right(goLobby.giftSend));			
			break;
			
		case StateMgr.State.Gift_Request :		
		    yield return StartCoroutine(Tween_Out_Right(goLobby.giftRequest));			
			break;			
		}

		switch(State)
		{	
		case StateMgr.State.Shop_Seed :	
			delState_ = new StateDelegator(Cor_Gift_Seed_Set);
			break;
			
		case StateMgr.State.Gift_Send :
		case StateMgr.State.Gift_Request :
			StartCoroutine(Tween_Menu_Top_In());
		    yield return StartCoroutine(Tween_In_Left(goLobby.gift));
			StateList.Remove(State);
			break;
		}
		
		AddGiftShopState(StateMgr.State.Gift_Seed, false);
	}
	
	/// <summary>
	/// Opens the gift send screen from a gift tab: the top menu and gift panel slide out to the
	/// left, and setup is deferred to Cor_Gift_Send_Set.
	/// </summary>
	private IEnumerator Cor_SetState_Gift_Send()
	{
		switch(State)
		{
		case StateMgr.State.Gift_Star :	
		case StateMgr.State.Gift_Gold :	
		case StateMgr.State.Gift_Seed :	
			StartCoroutine(Tween_Menu_Top_Out());			
		    yield return StartCoroutine(Tween_Out_Left(goLobby.gift));		
			break;
		}		
		
		switch(State)
		{
		case StateMgr.State.Gift_Star :
		case StateMgr.State.Gift_Gold :
		case StateMgr.State.Gift_Seed :
			delState_ = new StateDelegator(Cor_Gift_Send_Set);
			break;
		}	
		
		// Gift_Send is appended above the gift tab; Cor_SetState_Gift_Star, Gift_Gold and
		// Gift_Seed remove it when returning.
		StateList.Add(StateMgr.State.Gift_Send);
	}
	
	/// <summary>
	/// Mirrors Cor_SetState_Gift_Send for the gift request screen, deferring to
	/// Cor_Gift_Request_Set.
	/// </summary>
	private IEnumerator Cor_SetState_Gift_Request()
	{
		switch(State)
		{
		case StateMgr.State.Gift_Star :	
		case StateMgr.State.Gift_Gold :	
		case StateMgr.State.Gift_Seed :	
			StartCoroutine(Tween_Menu_Top_Out());			
		    yield return StartCoroutine(Tween_Out_Left(goLobby.gift));		
			break;
		}		

		switch(State)
		{
		case StateMgr.State.Gift_Star :
		case StateMgr.State.Gift_Gold :
		case StateMgr.State.Gift_Seed :
			delState_ = new StateDelegator(Cor_Gift_Request_Set);
			break;
		}	
		
		StateList.Add(StateMgr.State.Gift_Request);
	}
	
	/// <summary>
	/// Opens the challenge screen and switches the BGM to SND_BGM_VSMENU. From Lobby, setup is
	/// deferred to Cor_Challenge_Set; from the other handled screens, the challenge panel slides in
	/// from the left with no deferred setup.
	/// </summary>
	private IEnumerator Cor_SetState_Challenge()
	{
		switch(State)
		{
		case StateMgr.State.Lobby :
			StartCoroutine(Tween_Out_Left(goLobby.Seed));
		    yield return StartCoroutine(Tween_Out_Left(goLobby.lobby));			
			break;
			
		case StateMgr.State.ItemShop :
		    StartCoroutine(Tween_Out_Right(goLobby.Seed));
            yield return StartCoroutine(Tween_Out_Right(goLobby.itemShop));			
			break;
		
		case StateMgr.State.Shop_Star :
		case StateMgr.State.Shop_Gold :
		case StateMgr.State.Shop_Seed :
		    yield return StartCoroutine(Tween_Out_Right(goLobby.shop));			
			break;
			
		case StateMgr.State.Gift_Star :
		case StateMgr.State.Gift_Gold :
		case StateMgr.State.Gift_Seed :
		    yield return StartCoroutine(Tween_Out_Right(goLobby.gift));			
			break;
						
		case StateMgr.State.EntireRank :
		    yield return StartCoroutine(Tween_Out_Right(goLobby.entireRank));			
			break;

		case StateMgr.State.Option :
		    yield return StartCoroutine(Tween_Out_Right(goLobby.option));			
			break;
			
		case StateMgr.State.Invite :
		    yield return StartCoroutine(Tween_Out_Right(goLobby.invite));			
			break;
			
		case StateMgr.State.Message :
		    yield return StartCoroutine(Tween_Out_Right(goLobby.message));			
			MessageItem.DeleteReadMessage(goLobby);
			break;
		}
		
		switch(State)
		{
		case StateMgr.State.Lobby :			
			SoundMgr.Play(SoundMgr.Type.Bgm, "SND_BGM_VSMENU", -2f);
			delState_ = new StateDelegator(Cor_Challenge_Set);
			break;
			
		case StateMgr.State.ItemShop :			
		case StateMgr.State.Shop_Star :
		case StateMgr.State.Shop_Gold :
		case StateMgr.State.Shop_Seed :
		case StateMgr.State.Gift_Star :
		case StateMgr.State.Gift_Gold :
		case StateMgr.State.Gift_Seed :
				SoundMgr.Play(SoundMgr.Type.Bgm, "SND_BGM_VSMENU", -2f);
			StartCoroutine(Tween_In_Left(goLobby.Seed));
		    yield return StartCoroutine(Tween_In_Left(goLobby.challenge));	
			// Both the screen being left and the earlier Challenge entry are removed before
			// Challenge is appended below. For example, [Lobby, Challenge, ItemShop] becomes
			// [Lobby], then [Lobby, Challenge].
			StateList.Remove(State);
			StateList.Remove(StateMgr.State.Challenge);
			break;
			
		case StateMgr.State.EntireRank :	
		case StateMgr.State.Option :	
		case StateMgr.State.Invite :	
		case StateMgr.State.Message :				
			SoundMgr.Play(SoundMgr.Type.Bgm, "SND_BGM_VSMENU", -2f);
			// These screens left the top menu hidden, so it slides back in with the Seed bar.
			StartCoroutine(Tween_Menu_Top_In());
		    StartCoroutine(Tween_In_Left(goLobby.Seed));
		    yield return StartCoroutine(Tween_In_Left(goLobby.challenge));					
			StateList.Remove(State);
			StateList.Remove(StateMgr.State.Challenge);
			break;
		}	
		
		StateList.Add(StateMgr.State.Challenge);
	}		

	
	/// <summary>
	/// Opens the EntireRank screen with SND_BGM_RANKLIST, sliding the top menu out. From Lobby or
	/// Challenge, setup goes through Cor_EntireRank_Set; from ItemShop, the panel slides in from
	/// the left and the back-stack is trimmed.
	/// </summary>
	private IEnumerator Cor_SetState_EntireRank()
	{
		switch(State)
		{
		case StateMgr.State.Lobby :
			StartCoroutine(Tween_Menu_Top_Out());			
			StartCoroutine(Tween_Out_Left(goLobby.Seed));
		    yield return StartCoroutine(Tween_Out_Left(goLobby.lobby));
			break;

		case StateMgr.State.ItemShop :
			StartCoroutine(Tween_Menu_Top_Out());			
			StartCoroutine(Tween_Out_Right(goLobby.Seed));
            yield return StartCoroutine(Tween_Out_Right(goLobby.itemShop));
			break;	
			
		case StateMgr.State.Challenge :
			StartCoroutine(Tween_Menu_Top_Out());			
			StartCoroutine(Tween_Out_Left(goLobby.Seed));
		    yield return StartCoroutine(Tween_Out_Left(goLobby.challenge));
			break;	
		}
		
		switch(State)
		{
		case StateMgr.State.Lobby :		
		case StateMgr.State.Challenge :		
			SoundMgr.Play(SoundMgr.Type.Bgm, "SND_BGM_RANKLIST", -2f);
			delState_ = new StateDelegator(Cor_EntireRank_Set);
			break;
			
		case StateMgr.State.ItemShop :	
			SoundMgr.Play(SoundMgr.Type.Bgm, "SND_BGM_RANKLIST", -2f);		
		    yield return StartCoroutine(Tween_In_Left(goLobby.entireRank));
			// Removing ItemShop and the earlier EntireRank entry before the append below turns
			// [Lobby, EntireRank, ItemShop] into [Lobby, EntireRank].
			StateList.Remove(State);
			StateList.Remove(StateMgr.State.EntireRank);
			break;
		}	
		
		StateList.Add(StateMgr.State.EntireRank);
	}		

	
	/// <summary>
	/// Opens the option screen from Lobby or Challenge. The top menu, Seed bar and old panel slide
	/// out to the left, setup is deferred to Cor_Option_Set, and the menu BGM is restored when
	/// leaving Challenge.
	/// </summary>
	private IEnumerator Cor_SetState_Option()
	{
		switch(State)
		{
		case StateMgr.State.Lobby :
			StartCoroutine(Tween_Menu_Top_Out());			
			StartCoroutine(Tween_Out_Left(goLobby.Seed));
		    yield return StartCoroutine(Tween_Out_Left(goLobby.lobby));
			break;
			
		case StateMgr.State.Challenge :
			StartCoroutine(Tween_Menu_Top_Out());			
			StartCoroutine(Tween_Out_Left(goLobby.Seed));
		    yield return StartCoroutine(Tween_Out_Left(goLobby.challenge));
			break;			
		}
		
		switch(State)
		{
		case StateMgr.State.Lobby :		
		case StateMgr.State.Challenge :	
			if(State == StateMgr.State.Challenge)
			{
				SoundMgr.Play(SoundMgr.Type.Bgm, "SND_BGM_MENU", -2f);
			}
			
			delState_ = new StateDelegator(Cor_Option_Set);
			break;
		}	
		
		// Option is appended whatever State was, even when no case above matched.
		StateList.Add(StateMgr.State.Option);
	}		
	
	/// <summary>
	/// Follows the same flow as Cor_SetState_Option for the invite screen, deferring setup to
	/// Cor_Invite_Set.
	/// </summary>
	private IEnumerator Cor_SetState_Invite()
	{
		switch(State)
		{
		case StateMgr.State.Lobby :
			StartCoroutine(Tween_Menu_Top_Out());			
			StartCoroutine(Tween_Out_Left(goLobby.Seed));
		    yield return StartCoroutine(Tween_Out_Left(goLobby.lobby));
			break;
			
		case StateMgr.State.Challenge :
			StartCoroutine(Tween_Menu_Top_Out());			
			StartCoroutine(Tween_Out_Left(goLobby.Seed));
		    yield return StartCoroutine(Tween_Out_Left(goLobby.challenge));
			break;			
		}
		
		switch(State)
		{
		case StateMgr.State.Lobby :		
		case StateMgr.State.Challenge :	
			if(State == StateMgr.State.Challenge)
			{
				SoundMgr.Play(SoundMgr.Type.Bgm, "SND_BGM_MENU", -2f);
			}
			
			delState_ = new StateDelegator(Cor_Invite_Set);
			break;
		}	
		
		StateList.Add(StateMgr.State.Invite);
	}		
}
