/*
 * Builds the lobby's buddy list, its popups and the challenge-result screens, reading shared state
 * from Database and the current State. Cor_Lobby_Set fills the buddy grid and tweens the lobby in.
 * It then shows the weekly-rank popup and the attendance popup in that order, each only when its
 * received flag is set, and clears each flag after its popup closes. Challenge results use two
 * sets of views: goResult views filled from Database.result.res, and goLobby views filled from a
 * MSNGChallengeResultRES that is also stored in Database.result.vsres. The end and retry handlers
 * pick a view from State, hide it and remove that State from StateList; the retry handlers also
 * rebuild Database.Inst.gameStartREQ. The nested classes hold scene objects looked up by child
 * path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using UnityEngine;

public partial class UIMenuMgr : UIMgrBase
{

	/// <summary>
	/// Stops any running iTween on all five SeedTemp objects and puts each back at local zero.
	/// After one frame it starts a looping local y bob on the first min(5, curr) of them, counting
	/// down from the highest index, with 0.2 s between starts. For curr = 3, slots 3, 2 and 1 start
	/// at 0, 0.2 and 0.4 s, and slots 4 and 5 stay still. A curr of 0 starts nothing.
	/// </summary>
	IEnumerator Cor_Seed_Animation_Set( uint curr )
	{
		GameObject heart = goLobby.Seed;
		for( int i = 5; i > 0; i-- )
		{
			GameObject go = heart.Get( "Seed_" + i + "/SeedTemp" );
			if( go.Get<iTween>() ) iTween.Stop( go );
			go.transform.localPosition = Vector3.zero;
		}
		// The stop and reset happen on one frame, and the new MoveTo tweens only begin after this
		// yield.
		yield return new WaitForEndOfFrame();
		int count = Mathf.Min( 5, (int)curr );
		for( int i = count; i > 0; i-- )
		{
			GameObject go = heart.Get( "Seed_" + i + "/SeedTemp" );
			iTween.MoveTo( go, iTween.Hash( "y", 5f, "time", 0.5f, "looptype", "pingPong", "islocal", true, "easetype", "easeOutQuad" ) );
			yield return new WaitForSeconds( 0.2f );
		}
	}

	/// <summary>
	/// Creates at most five row objects, each initialised with its own index, while the virtual
	/// list's itemCount is set to the full buddy count. For 12 buddies, that means five rows for an
	/// itemCount of 12.
	/// </summary>
	IEnumerator Cor_Lobby_Set()
	{
		goLobby.lobbyGrid = goLobby.lobby.Get( "Grid/List" );
		GameObject load = Resources.Load( "UI/Grid/420_86_lobby" ) as GameObject;
		int center = -1;
		int count = Mathf.Min( 5, Database.buddyList.list.Count );
		for( int i = 0; i < count; i++ )
		{
			GameObject go = NGUITools.AddChild( goLobby.lobbyGrid, load );
			go.Add<LobbyUser>().Init( i );
		}
		goLobby.lobbyGrid.Get<UIVirtualList>().itemCount = Database.buddyList.list.Count;
		goLobby.lobbyGrid.Get<UIVirtualList>().itemSize = 90;
		goLobby.lobbyGrid.Get<UIVirtualList>().SortAlphabetically();
		if( center != -1 )
		{
			UICenterOnChild2 coc = goLobby.lobbyGrid.Get<UICenterOnChild2>();
			if( coc )
			{
				int visibleCount = coc.visibleCount;
				int buddyCount = Database.buddyList.list.Count;
				if( center + visibleCount >= buddyCount )
				{
					if( buddyCount > visibleCount )
						center = buddyCount - visibleCount;
					else
						center = 0;
				}
				Transform trans = goLobby.lobbyGrid.transform.GetChild( center );
				coc.CenterOn( trans );
			}
		}
		// Started without waiting, so the grid reposition runs alongside the lobby tween-in below.
		StartCoroutine( UI_Reposition( goLobby.lobbyGrid, 0f ) );

		// The popups below wait until the lobby has finished tweening in.
		yield return StartCoroutine( Tween_Lobby_In() );

		// 주간 랭킹
		if( Database.weeklyRank.received )
		{
			yield return StartCoroutine( Cor_Weekly_Rank() );
			// The flag is cleared only after the popup coroutine ends, so each receipt of
			// weekly-rank data shows the popup once.
			Database.weeklyRank.received = false;
		}

		// 출석 체크
		if( Database.attendCheck.received )
		{
			yield return StartCoroutine( Cor_Attend_Check() );
			// Runs after the weekly-rank popup has closed, because the yields above chain the two
			// popups one after the other.
			Database.attendCheck.received = false;
		}
	}

	/// <summary>
	/// Fills the player's own block first: class name, photo, score and three counters. It then
	/// adds one row per ranked buddy, up to five rows and never more than uiCount, before showing
	/// the popup and waiting for it to finish.
	/// </summary>
	IEnumerator Cor_Weekly_Rank()
	{
		GameObject popup = goLobby.popupWeeklyRank;
		popup.SetActive( true );

		popup.Get<UILabel>( "inFrame/nickName" ).text = Database.buddyList.GetClassName( Database.userInfo.ullGameID );
		Database.Inst.CreatePhoto( popup.Get<UISprite>( "inFrame/photoFrame" ), Database.userInfo.LoginID, false );
		popup.Get<UILabel>( "inFrame/score" ).text = Database.weeklyRank.uiMyScore.ToString( "N0" );
		popup.Get<UILabel>( "inFrame/info/info1" ).text = Database.weeklyRank.usMyRank.ToString();
		popup.Get<UILabel>( "inFrame/info/info2" ).text = Database.weeklyRank.usDefeatCount.ToString();
		popup.Get<UILabel>( "inFrame/info/info3" ).text = Database.weeklyRank.uiChallengeWin.ToString();

		GameObject grid = popup.Get( "Grid" );
		GameObject load = Resources.Load( "UI/Grid/380_86_weekly_buddy" ) as GameObject;
		for( int i = 0; i < 5; i++ )
		{
			// With uiCount = 3, rows 0 to 2 are built and the loop stops, so list entries 3 and 4
			// are never read.
			if( i >= Database.weeklyRank.uiCount )
				break;

			GameObject go = NGUITools.AddChild( grid, load );
			// Rows are named 0001 to 0005 in rank order. The zero padding keeps a name sort in the
			// same order as the ranks.
			go.name = string.Format( "{0:0000}", i + 1 );
			switch( i)
			{
			case 0: go.Get<UISprite>( "rank" ).spriteName = "Menu_IMG_WeekRank_06"; break;
			case 1: go.Get<UISprite>( "rank" ).spriteName = "Menu_IMG_WeekRank_07"; break;
			case 2: go.Get<UISprite>( "rank" ).spriteName = "Menu_IMG_WeekRank_08"; break;
			case 3: go.Get<UISprite>( "rank" ).spriteName = "Menu_IMG_WeekRank_09"; break;
			case 4: go.Get<UISprite>( "rank" ).spriteName = "Menu_IMG_WeekRank_10"; break;
			}
			MSNGWeeklyRankNotify.Buddy buddy = Database.weeklyRank.list[i];
			Database.Inst.CreatePhoto( go.Get<UISprite>( "photoFrame" ), buddy.ullGameID, false );
			go.Get<UILabel>( "level" ).text = buddy.ucLevel.ToString();
			go.Get<UILabel>( "nickName" ).text = buddy.szNickName;
			go.Get<UILabel>( "score" ).text = buddy.uiLastScore.ToString( "N0" );
		}
		StartCoroutine( UI_Reposition( grid, 0f ) );

		// These static boast settings are set before the popup opens, so they are already in place
		// while the popup is shown.
		BoastItem.boastType_ = BoastItem.BoastType.WeeklyRank;
		BoastItem.boastRank_ = Database.weeklyRank.usMyRank;
		yield return StartCoroutine( UIPopupMgr.ShowPopup( popup ) );
	}

	/// <summary>
	/// Fills the seven day slots from indexes 1 to 7 of the reward arrays; index 0 is not read by
	/// this loop. The loop stamps every day up to uiAttendCnt, writes the description for the
	/// current day, waits for the popup, and then applies the rewards to local user data.
	/// </summary>
	IEnumerator Cor_Attend_Check()
	{
		uint dayNum = Database.attendCheck.uiAttendCnt;

		GameObject popup = goLobby.popupAttendCheck;

		for( int i = 1; i < 8; i++ )
		{
			uint type = Database.attendCheck.uiRewardType[i];
			uint value = Database.attendCheck.uiRewardValue[i];
			uint count = Database.attendCheck.uiRewardCount[i];

			string spriteName = string.Empty;
			// Item and cash rewards map only their listed values to a sprite. Any other value
			// leaves spriteName empty, and that day's slot is left untouched. Gold maps by range:
			// up to 300 gives _03, 301 to 600 gives _04, and anything higher gives _05. For
			// example, 500 gives _04.
			switch( type )
			{
			case (uint)eREWARD_TYPE.ITEM:
				switch( value )
				{
				case 10000: spriteName = "Menu_Item_01"; break;
				case 10001: spriteName = "Menu_Item_17"; break;
				case 10006: spriteName = "Menu_Item_11"; break;
				case 10007: spriteName = "Menu_Item_13"; break;
				}
				break;
			case (uint)eREWARD_TYPE.CASH:
				switch( value )
				{
				case 1: spriteName = "Menu_Shop_IMG_Cash_01"; break;
				case 2: spriteName = "Menu_Shop_IMG_Cash_02"; break;
				case 3: spriteName = "Menu_Shop_IMG_Cash_03"; break;
				case 7: spriteName = "Menu_Shop_IMG_Cash_04"; break;
				case 10: spriteName = "Menu_Shop_IMG_Cash_05"; break;
				}
				break;
			case (uint)eREWARD_TYPE.GOLD:
				if( value <= 300 )
					spriteName = "Menu_Shop_IMG_Gold_03";
				else if( value <= 600 )
					spriteName = "Menu_Shop_IMG_Gold_04";
				else
					spriteName = "Menu_Shop_IMG_Gold_05";
				break;
			}

			if( spriteName != string.Empty )
			{
				GameObject day = popup.Get( "inFrame/day" + i );
				day.Get<UISprite>( "Sprite" ).spriteName = spriteName;
				// With dayNum = 3, days 1 and 2 get a still stamp at scale 0.7. Day 3's stamp
				// starts at scale 2 and alpha 0, then tweens to scale 1 and alpha 1 over 0.5 s.
				// This loop does not touch the stamps for days 4 to 7.
				if( i <= dayNum )
				{
					GameObject stamp = day.Get( "stamp" );
					stamp.SetActive( true );
					if( i == dayNum )
					{
						stamp.transform.localScale = Vector3.one * 2f;
						TweenScale.Begin( stamp, 0.5f, Vector3.one );
						stamp.Get<UISprite>().alpha = 0f;
						TweenAlpha.Begin( stamp, 0.5f, 1f );
					}
					else
					{
						stamp.transform.localScale = Vector3.one * 0.7f;
					}
				}
			}
		}

		// The description uses the reward at index dayNum. Only item rewards include a count, and
		// the item name comes from the shop table, looked up by the reward value. For any other
		// type, desc stays empty and the label keeps whatever text it had.
		string desc = string.Empty;
		{
			uint type = Database.attendCheck.uiRewardType[dayNum];
			uint value = Database.attendCheck.uiRewardValue[dayNum];
			uint count = 0;
			switch( type )
			{
			case (uint)eREWARD_TYPE.ITEM:
				count = Database.attendCheck.uiRewardCount[dayNum];
				// GetText takes a text ID and a fallback format string; the result is then filled
				// by string.Format.
				desc = string.Format( Table.GetText( 1020006u, "{0} 아이템 {1} 개" ), Table.GetShopItemInfoByID()[value].Name, count );
				break;
			case (uint)eREWARD_TYPE.CASH:
				desc = string.Format( Table.GetText( 1020007u, "별 {0} 개" ), value );
				break;
			case (uint)eREWARD_TYPE.GOLD:
				desc = string.Format( Table.GetText( 1020008u, "{0} 골드" ), value );
				break;
			}
		}
		if( desc != string.Empty )
		{
			popup.Get<UILabel>( "inFrame/desc" ).text = string.Format( Table.GetText( 1020009u, "{0} 일차 보상: {1}" ), dayNum, desc );
		}

		// Rewards are applied only after the popup coroutine returns.
		yield return StartCoroutine( UIPopupMgr.ShowPopup( popup ) );

		// 보상 처리
		if( Database.attendCheck.uiAddCash > 0 && Database.attendCheck.uiAddCash + Database.userInfo.Cash == Database.attendCheck.uiCash )
		{
			// Local cash is replaced by the server total only when the added amount, plus local
			// cash, equals that total. For example, local 100 plus 20 added against a server total
			// of 120 sets 120. With local 90, nothing changes.
			Database.userInfo.Cash = Database.attendCheck.uiCash;
		}
		if( Database.attendCheck.uiAddGold > 0 && Database.attendCheck.uiAddGold + Database.userInfo.Gold == Database.attendCheck.uiGold )
		{
			// Uses the same check as for cash: gold is only overwritten when local gold plus
			// uiAddGold matches uiGold.
			Database.userInfo.Gold = Database.attendCheck.uiGold;
		}
		if( Database.attendCheck.uiItemID > 0 && Database.attendCheck.uiItemCnt > 0 )
		{
			// The item is added only when both the ID and the count are non-zero.
			Database.itemList.AddItem( Database.attendCheck.uiItemID, Database.attendCheck.uiItemCnt );
		}
	}

	/// <summary>
	/// Fills the waiting view for a challenge. The player's photo, class name and final score go on
	/// the left, and the opponent from gameStartREQ goes on the right. The reward labels show the
	/// win rewards stored in userInfo, not values from the result.
	/// </summary>
	void SetupVSResultWait()
	{
		SoundMgr.Play( SoundMgr.Type.BGM, "SND_BGM_VSRESULT" );
		Database.Inst.CreatePhoto( goResult.vsWait.Get<UISprite>("left"), Database.userInfo.LoginID, true );
		goResult.vsWait.Get<UILabel>( "left/Label" ).text = Database.buddyList.GetClassName( Database.userInfo.ullGameID );
		goResult.vsWait.Get<UILabel>( "left/Score" ).text = Database.result.res.uiFinalScore.ToString( "N0" );
		Database.Inst.CreatePhoto( goResult.vsWait.Get<UISprite>("right"), Database.Inst.gameStartREQ.ullReqGameID, true );
		// A buddy's right-hand label gets the class name. A non-buddy gets the nickname carried in
		// the start request instead.
		if( Database.buddyList.IsExistByGID( Database.Inst.gameStartREQ.ullReqGameID ) )
		{
			goResult.vsWait.Get<UILabel>( "right/Label" ).text = Database.buddyList.GetClassName( Database.Inst.gameStartREQ.ullReqGameID );
		}
		else
		{
			goResult.vsWait.Get<UILabel>( "right/Label" ).text = Database.Inst.gameStartREQ.szReqNickName;
		}

		// 보상
		goResult.vsWait.Get<UILabel>( "reward/gold" ).text = "+" + Database.userInfo.usWinRewardGold.ToString("N0");
		goResult.vsWait.Get<UILabel>( "reward/trophy" ).text = "+" + Database.userInfo.usWinRewardTrophy.ToString( "N0" );
	}

	/// <summary>
	/// The opponent's label is built from the score and nickname in the result, not from the buddy
	/// list.
	/// </summary>
	void SetupVSResultWin()
	{
		SoundMgr.Play( SoundMgr.Type.EFX, "SND_EFT_VSWIN" );

		USERGameStopRES res = Database.result.res;
		Database.Inst.CreatePhoto( goResult.vsWin.Get<UISprite>("left"), Database.userInfo.LoginID, true );
		goResult.vsWin.Get<UILabel>( "left/Sprite/Label" ).text = Database.buddyList.GetClassName( Database.userInfo.ullGameID );
		goResult.vsWin.Get<UILabel>( "left/Score" ).text = res.uiFinalScore.ToString( "N0" );
		Database.Inst.CreatePhoto( goResult.vsWin.Get<UISprite>("right"), Database.Inst.gameStartREQ.ullReqGameID, true );
		goResult.vsWin.Get<UILabel>( "right/Sprite/Label" ).text = Database.Inst.GetClassName( res.uiReqScore, res.szReqNick );
		goResult.vsWin.Get<UILabel>( "right/Score" ).text = res.uiReqScore.ToString( "N0" );

		// 보상
		goResult.vsWin.Get<UILabel>( "reward/gold" ).text = "+" + res.uiChallengeGold.ToString("N0");
		goResult.vsWin.Get<UILabel>( "reward/trophy" ).text = "+" + res.uiGetTrophy.ToString( "N0" );
	}

	/// <summary>
	/// Sets only the gold reward label; no trophy label is written for a loss.
	/// </summary>
	void SetupVSResultLose()
	{
		SoundMgr.Play( SoundMgr.Type.EFX, "SND_EFT_VSLOSE" );

		USERGameStopRES res = Database.result.res;
		Database.Inst.CreatePhoto( goResult.vsLose.Get<UISprite>("left"), Database.userInfo.LoginID, true );
		goResult.vsLose.Get<UILabel>( "left/Sprite/Label" ).text = Database.buddyList.GetClassName( Database.userInfo.ullGameID );
		goResult.vsLose.Get<UILabel>( "left/Score" ).text = res.uiFinalScore.ToString( "N0" );
		Database.Inst.CreatePhoto( goResult.vsLose.Get<UISprite>("right"), Database.Inst.gameStartREQ.ullReqGameID, true );
		goResult.vsLose.Get<UILabel>( "right/Sprite/Label" ).text = Database.Inst.GetClassName( res.uiReqScore, res.szReqNick );
		goResult.vsLose.Get<UILabel>( "right/Score" ).text = res.uiReqScore.ToString( "N0" );

		// 보상
		goResult.vsLose.Get<UILabel>( "reward/gold" ).text = "+" + res.uiChallengeGold.ToString("N0");
	}


	/// <summary>
	/// Lobby version of the win view. Storing res in vsres is what onLobbyChallengeRetry later
	/// reads to rebuild the start request.
	/// </summary>
	void SetupVSResultWin( MSNGChallengeResultRES res )
	{
		SoundMgr.Play( SoundMgr.Type.EFX, "SND_EFT_VSWIN" );

		Database.result.vsres = res;
		Database.Inst.CreatePhoto( goLobby.vsWin.Get<UISprite>("left"), Database.userInfo.LoginID, true );
		goLobby.vsWin.Get<UILabel>( "left/Sprite/Label" ).text = Database.buddyList.GetClassName( Database.userInfo.ullGameID );
		goLobby.vsWin.Get<UILabel>( "left/Score" ).text = res.uiMyScore.ToString( "N0" );
		Database.Inst.CreatePhoto( goLobby.vsWin.Get<UISprite>("right"), res.ullReqGameID, true );
		goLobby.vsWin.Get<UILabel>( "right/Sprite/Label" ).text = Database.Inst.GetClassName( res.uiReqScore, res.szReqNickName );
		goLobby.vsWin.Get<UILabel>( "right/Score" ).text = res.uiReqScore.ToString( "N0" );

		// 보상
		goLobby.vsWin.Get<UILabel>( "reward/gold" ).text = "+" + res.uiGetGold.ToString("N0");
		goLobby.vsWin.Get<UILabel>( "reward/trophy" ).text = "+" + res.uiGetTrophy.ToString( "N0" );
	}

	/// <summary>
	/// Stores res in vsres, just like the win overload, so a retry from the lobby loss view can
	/// read it.
	/// </summary>
	void SetupVSResultLose( MSNGChallengeResultRES res )
	{
		SoundMgr.Play( SoundMgr.Type.EFX, "SND_EFT_VSLOSE" );

		Database.result.vsres = res;
		Database.Inst.CreatePhoto( goLobby.vsLose.Get<UISprite>("left"), Database.userInfo.LoginID, true );
		goLobby.vsLose.Get<UILabel>( "left/Sprite/Label" ).text = Database.buddyList.GetClassName( Database.userInfo.ullGameID );
		goLobby.vsLose.Get<UILabel>( "left/Score" ).text = res.uiMyScore.ToString( "N0" );
		Database.Inst.CreatePhoto( goLobby.vsLose.Get<UISprite>("right"), res.ullReqGameID, true );
		goLobby.vsLose.Get<UILabel>( "right/Sprite/Label" ).text = Database.Inst.GetClassName( res.uiReqScore, res.szReqNickName );
		goLobby.vsLose.Get<UILabel>( "right/Score" ).text = res.uiReqScore.ToString( "N0" );

		// 보상
		goLobby.vsLose.Get<UILabel>( "reward/gold" ).text = "+" + res.uiGetGold.ToString("N0");
	}

	/// <summary>
	/// A uiResult of 1 shows the win view; every other value shows the loss view. Gold and trophies
	/// are then added whatever the result, so a loss with uiGetTrophy 0 adds no trophies. The
	/// coroutine ends at once, without waiting for the view to close.
	/// </summary>
	public IEnumerator ShowChallengeResult( MSNGChallengeResultRES res )
	{
		if( res.uiResult == 1 )
		{
			SetupVSResultWin( res );

			UIPopupMgr.Cover_On();
			goLobby.vsWin.SetActive( true );
			// The pushed state is what onLobbyChallengeEnd and onLobbyChallengeRetry later switch
			// on and remove.
			StateList.Add( StateMgr.State.VS_Win );
		}
		else
		{
			SetupVSResultLose( res );

			UIPopupMgr.Cover_On();
			goLobby.vsLose.SetActive( true );
			StateList.Add( StateMgr.State.VS_Lose );
		}

		Database.userInfo.Gold += res.uiGetGold;
		Database.userInfo.uiTrophy += res.uiGetTrophy;

		yield break;
	}

	/// <summary>
	/// Handles only the Wait, Win and Lose states; any other State does nothing. Only the Wait view
	/// restores the menu music. State is read before the matching entry is removed from StateList.
	/// </summary>
	IEnumerator onResultChallengeEnd()
	{
		GameObject view = null;
		switch( State )
		{
		case StateMgr.State.VS_Wait:
			SoundMgr.Play( SoundMgr.Type.BGM, "SND_BGM_MENU" );
			view = goResult.vsWait;
			break;
		case StateMgr.State.VS_Win:
			view = goResult.vsWin;
			break;
		case StateMgr.State.VS_Lose:
			view = goResult.vsLose;
			break;
		}

		if( view )
		{
			btnClickSound();
			UIPopupMgr.Cover_Off();
			view.SetActive( false );
			// Unlike the lobby end handler, this one assigns onGoLobby to delState_.
			delState_ = onGoLobby;
			StateList.Remove( State );
		}
		yield break;
	}

	/// <summary>
	/// Hides the Wait or Lose view; from the Win state no view is hidden. In every case it then
	/// replaces gameStartREQ with a type-1 request. That request takes its level and nickname from
	/// result.res and the game ID from the previous request, and the retryChallenge flag is set.
	/// </summary>
	IEnumerator onResultChallengeRetry()
	{
		GameObject view = null;
		switch( State )
		{
		case StateMgr.State.VS_Wait:
			SoundMgr.Play( SoundMgr.Type.BGM, "SND_BGM_MENU" );
			view = goResult.vsWait;
			break;
		case StateMgr.State.VS_Lose:
			view = goResult.vsLose;
			break;
		}

		if( view )
		{
			btnClickSound();
			UIPopupMgr.Cover_Off();
			view.SetActive( false );
			delState_ = onGoLobby;
			StateList.Remove( State );
		}

		USERGameStartREQ vsStart = new USERGameStartREQ();
		vsStart.ucGameType = 1;
		vsStart.uiReqLevel = Database.result.res.uiReqLevel;
		vsStart.ullMsgIdx = 0;
		vsStart.ullReqGameID = Database.Inst.gameStartREQ.ullReqGameID;
		vsStart.szReqNickName = Database.result.res.szReqNick;
		Database.Inst.gameStartREQ = vsStart;

		Database.Inst.retryChallenge = true;

		yield break;
	}

	/// <summary>
	/// Hides the lobby win or loss view for the current State and pops that State. It does not set
	/// delState_.
	/// </summary>
	IEnumerator onLobbyChallengeEnd()
	{
		GameObject view = null;
		switch( State )
		{
		case StateMgr.State.VS_Win:
			view = goLobby.vsWin;
			break;
		case StateMgr.State.VS_Lose:
			view = goLobby.vsLose;
			break;
		}

		if( view )
		{
			btnClickSound();
			UIPopupMgr.Cover_Off();
			view.SetActive( false );
			StateList.Remove( State );
		}
		yield break;
	}

	/// <summary>
	/// Rebuilds the start request from vsres, which was saved by SetupVSResultWin or
	/// SetupVSResultLose taking res. Unity's SendMessage then calls onGameStart on this
	/// GameObject's components. This happens even when State is not VS_Lose.
	/// </summary>
	IEnumerator onLobbyChallengeRetry()
	{
		if( State == StateMgr.State.VS_Lose )
		{
			btnClickSound();
			UIPopupMgr.Cover_Off();
			goLobby.vsLose.SetActive( false );
			StateList.Remove( State );
		}

		USERGameStartREQ vsStart = new USERGameStartREQ();
		vsStart.ucGameType = 1;
		vsStart.uiReqLevel = Database.result.vsres.uiReqLevel;
		vsStart.ullMsgIdx = 0;
		vsStart.ullReqGameID = Database.result.vsres.ullReqGameID;
		vsStart.szReqNickName = Database.result.vsres.szReqNickName;
		Database.Inst.gameStartREQ = vsStart;
		SendMessage( "onGameStart" );

		yield break;
	}

	/// <summary>
	/// The current State is kept in giftSendType_ before the switch to Gift_Send, together with the
	/// chosen item and sprite name.
	/// </summary>
	public void ShowShopGiftSend( ShopInfo info, string spriteName )
	{
		giftSendType_ = State;
		giftInfo_ = info;
		giftSpriteName_ = spriteName;

		StartCoroutine( Cor_SetState( StateMgr.State.Gift_Send ) );
	}

	/// <summary>
	/// Keeps the cover on while waiting. result starts at -1 to mean pending; the success callback
	/// sets 0, and the error callback sets the error code. The loop checks every 0.1 s, so it only
	/// ends once a callback has set something other than -1.
	/// </summary>
	public IEnumerator ShowUserInfo( ulong ullGameID )
	{
		UIPopupMgr.Cover_On();

		int result = -1;
		USERBuddyInfoRES res = null;
		Network.Inst.SendUSERBuddyInfoREQ( ullGameID, r => { result = 0; res = r; }, e => { result = e; } );
		while( result == -1 )
		{
			yield return new WaitForSeconds( 0.1f );
		}

		if( result == 0 )
		{
			GameObject popup = goLobby.popupUserInfo;

			// 등급
			NameInfo nameInfo = Table.GetNameInfo( res.uiLastGameScore );
			if( nameInfo != null )
			{
				UISprite sprite = popup.Get<UISprite>( "rank" );
				sprite.spriteName = nameInfo.Sprite;
				sprite.MakePixelPerfect();
				sprite = popup.Get<UISprite>( "rank/back" );
				sprite.spriteName = nameInfo.Back;
				sprite.MakePixelPerfect();
			}

			CreateAnimal( popup, (byte)res.uiLevel );

			// The button sprite depends on whether the profile shown is the local player's.
			if( ullGameID == Network.Inst.GameID )
				popup.Get<UISprite>( "btnClick" ).spriteName = "Menu_B_Boast_Normal_1";
			else
				popup.Get<UISprite>( "btnClick" ).spriteName = "Menu_B_OK_Send_Normal";
			popup.Get<UISprite>( "btnClick" ).MakePixelPerfect();
			// The button is always shown on the player's own profile. On other profiles it is
			// hidden only while State is EntireRank.
			popup.Get( "btnClick" ).SetActive( ullGameID == Network.Inst.GameID || State != StateMgr.State.EntireRank );

			popup.Get<UILabel>( "nickName" ).text = res.szNickName;

			popup.Get<UILabel>( "inFrame1/level" ).text = res.uiLevel.ToString();
			popup.Get<UILabel>( "inFrame1/score" ).text = res.ullMaxScore.ToString( "N0" );
			popup.Get<UILabel>( "inFrame2/l01_maxCombo" ).text = res.uiCombo.ToString( "N0" );
			popup.Get<UILabel>( "inFrame2/l02_frog" ).text = res.uiFrog.ToString( "N0" );
			popup.Get<UILabel>( "inFrame2/l03_chick" ).text = res.uiChick.ToString( "N0" );
			popup.Get<UILabel>( "inFrame2/l04_randomBox" ).text = res.uiRandBox.ToString( "N0" );
			popup.Get<UILabel>( "inFrame2/r01" ).text = res.uiWeekly1st.ToString( "N0" );
			popup.Get<UILabel>( "inFrame2/r02" ).text = res.uiWeekly2nd.ToString( "N0" );
			popup.Get<UILabel>( "inFrame2/r03" ).text = res.uiWeekly3rd.ToString( "N0" );
			popup.Get<UILabel>( "inFrame2/r04" ).text = res.uiWeekly4th.ToString( "N0" );
			popup.Get<UILabel>( "inFrame2/r05" ).text = res.uiWeekly5th.ToString( "N0" );

			Database.Inst.CreatePhoto( popup.Get<UISprite>( "photoFrame" ), res.ullGameID, false );

			// The popup callback turns the cover off and starts hiding the popup.
			yield return StartCoroutine( UIPopupMgr.ShowPopup( popup, r => { UIPopupMgr.Cover_Off(); StartCoroutine( UIPopupMgr.HidePopup( popup, true ) ); } ) );
		}
		else
		{
			// On failure the error code is shown as a uint, and the cover is turned off after the
			// error popup returns.
			yield return StartCoroutine( UIPopupMgr.ShowError( (uint)result ) );
			UIPopupMgr.Cover_Off();
		}
	}

	/// <summary>
	/// A YesNo of 0 means no answer yet. The first OK sets it to 1, and further presses are ignored
	/// until YesNo is set back to 0.
	/// </summary>
	void onOk_g_popup()
	{
		if( UIPopupMgr.YesNo == 0 )
		{
			btnClickSound();
			UIPopupMgr.YesNo = 1;
		}
	}

	/// <summary>
	/// Sets -1 only while YesNo is still 0, so the first answer stands.
	/// </summary>
	void onNo_g_popup()
	{
		if( UIPopupMgr.YesNo == 0 )
		{
			btnClickSound();
			UIPopupMgr.YesNo = -1;
		}
	}

	/// <summary>
	/// Back is handled exactly as No.
	/// </summary>
	void onBack_g_popup()
	{
		onNo_g_popup();
	}

#region GameObject

	/// <summary>
	/// The constructor finds top, its pos child and loading by path under root. debug is not
	/// assigned here.
	/// </summary>
	public class GameObjectMenu
	{
		public GameObject root;
		public GameObject top;
		public GameObject topPos;
		public GameObject loading;

		public UILabel debug;

		public GameObjectMenu( GameObject go )
		{
			root = go;
			top = root.Get( "center/top" );
			topPos = top.Get( "pos" );
			loading = root.Get( "center/loading" );
		}

		/// <summary>
		/// The Conditional attribute drops calls to this method unless the SHOW_DEBUG_TEXT symbol
		/// is defined where the call is compiled. The null check covers debug, which the
		/// constructor leaves unset.
		/// </summary>
		[Conditional( "SHOW_DEBUG_TEXT" )]
		public void SetDebugText( string text )
		{
			if( debug )
				debug.text = text;
		}
	}

	public class GameObjectTutorial
	{
		public GameObject root;
		public GameObject tutorial;
		public GameObject cover;
		public GameObject coverT;
		public GameObject coverB;
		public GameObject angelPanel;
		public GameObject angel;
		public GameObject balloonR;
		public GameObject descR;
		public GameObject balloonL;
		public GameObject descL;
		public GameObject touch;
		public int wait;

		/// <summary>
		/// Each lookup starts from an object found earlier, so the order matters. For example,
		/// descR is found under balloonR, which is under angel, which is inside angelPanel.
		/// </summary>
		public GameObjectTutorial( GameObject go )
		{
			wait = 0;
			root = go;
			tutorial = root.Get( "center/tutorial" );
			cover = tutorial.Get( "cover" );
			coverT = tutorial.Get( "coverT" );
			coverB = tutorial.Get( "coverB" );
			angelPanel = tutorial.Get( "angel" );
			angel = angelPanel.Get( "angel" );
			balloonR = angel.Get( "balloonR" );
			descR = balloonR.Get( "descR" );
			balloonL = angel.Get( "balloonL" );
			descL = balloonL.Get( "descL" );
			touch = angelPanel.Get( "touch" );
		}
	}

	public partial class GameObjectLobby
	{
		public GameObject root;

		// 메인 로비
		public GameObject lobby;
		/// <summary>
		/// Assigned by Cor_Lobby_Set from the lobby's Grid/List child.
		/// </summary>
		public GameObject lobbyGrid;
		public GameObject lobbyGiftPoint;
		public GameObject lobbyGiftPointButton;
		public GameObject lobbyMenu;
		public GameObject scrollView;
		public GameObject giftList;
		public GameObject giftButton;
		public GameObject giftBox;

		public GameObject itemShop;
		public GameObject itemShopGrid;
		public GameObject itemShopStart;

		public GameObject challenge;
		public GameObject challengeGridBuddy;
		public GameObject challengeGridChallenge;

		/// <summary>
		/// Parent of Seed_1 to Seed_5, whose SeedTemp children are moved by Cor_Seed_Animation_Set.
		/// </summary>
		public GameObject Seed;
		public GameObject exhaustion;
		public GameObject action;

		public GameObject entireRank;
		public GameObject entireRankPos;
		public GameObject entireRankMyInfo;
		public GameObject entireRankGridBuddy;

		public GameObject option;
		public GameObject optionPos;

		public GameObject invite;
		public GameObject invitePos;
		public GameObject inviteGridBuddy;

		public GameObject message;
		public GameObject messagePos;
		public GameObject messageGridSeed;
		public GameObject messageGridGift;
		public GameObject messageGridChallenge;

		public GameObject shop;
		public GameObject shopPos;
		public GameObject shopGridStar;
		public GameObject shopGridGold;
		public GameObject shopGridSeed;

		public GameObject gift;
		public GameObject giftPos;
		public GameObject giftGridStar;
		public GameObject giftGridGold;
		public GameObject giftGridSeed;

		public GameObject giftSend;
		public GameObject giftSendPos;
		public GameObject giftSendTableBuddy;
		public GameObject giftSendDesc;

		public GameObject giftRequest;
		public GameObject giftRequestPos;
		public GameObject giftRequestTableBuddy;

		// 팝업
		public GameObject popupWeeklyRank;
		/// <summary>
		/// Needs inFrame/day1 to day7, each with a Sprite and a stamp child, and an inFrame/desc
		/// label, as used by Cor_Attend_Check.
		/// </summary>
		public GameObject popupAttendCheck;
		public GameObject popupUserInfo;
		public GameObject popupGift;
		public GameObject popupGiftSelect;
		public GameObject vsStart;
		/// <summary>
		/// Filled by the SetupVSResultWin overload that takes res, and hidden by the lobby end and
		/// retry handlers.
		/// </summary>
		public GameObject vsWin;
		public GameObject vsLose;
		public GameObject popupBoast;
		public GameObject popupBoastGrid;
		public GameObject popupProvideInfo;
		public GameObject popupCoupon;
	}
#endregion
}
