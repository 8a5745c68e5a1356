/*
 * Handles menu button actions, mostly as coroutines on the partial UIMenuMgr: gifting,
 * result-screen navigation, sharing a capture, options, account removal and game start.
 * Asynchronous calls report through callbacks that write captured locals, and each coroutine polls
 * those locals every tenth of a second or so until they change. Network requests use -1 as
 * pending, 0 as success and any other value as an error code. Billing, Kakao message and Kakao
 * account calls use 0 as pending, 1 as success and -1 as failure. Option handlers share
 * optionProcessing_ to refuse a second press, and they clear it on each exit path.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class UIMenuMgr : UIMgrBase
{
	/// <summary>
	/// Runs only in the Gift_Send state and does nothing while a state change is in progress.
	/// giftSendType_ chooses between a store purchase per buddy (Gift_Star) and spending the user's
	/// Cash balance (Gift_Gold, Gift_Seed); any other type does nothing.
	/// </summary>
	IEnumerator onSendGift()
	{
		if(isSetStateWorking){
			yield break;
		}

		if(State == StateMgr.State.Gift_Send){
			// With no buddy selected, only a short message is shown.
			if(giftSendBuddyCount_ == 0){
				yield return StartCoroutine(UIPopupMgr.SetMsg(Table.GetText(2001000, "보낼 친구를 선택해주세요."), 2.0f));	// "보낼 친구를 선택해주세요."
				yield break;
			}

			string msg;
			switch(giftSendType_){
			case StateMgr.State.Gift_Star:
				btnClickSound();

				// 구입 시작
				UIPopupMgr.Cover_On();
				UIPopupMgr.Wait_On();
				// Each selected buddy goes through purchase, receipt verification, an optional
				// Kakao message and the gift request, in that order. The charge ID returned by
				// verification is carried into the gift request.
				foreach(Database.Buddy buddy in giftBuddyList_.Values){
					int result = 0;
					string szChargeID = string.Empty;
					SimpleJSON.JSONNode json = null;
					{
						string prodId = Database.Inst.GetProdID(giftInfo_.ID.ToString());
						// There is one billing purchase per buddy; the wait loop below ends when
						// either callback moves result away from 0.
						MobileManager.Instance.BillingPurchase(prodId, (j)=>{
							result = 1;
							json = j;
						}, (j)=>{
							result = -1;
							json = j;
						});
						// 구입 대기
						while(result == 0){
							yield return new WaitForSeconds(0.1f);
						}
						if(result == -1){
							msg = "Purchase Error - " + MobileManager.Instance.GetPurchaseFailMessage(json);
							yield return StartCoroutine(UIPopupMgr.SetYes(msg));
							// This break leaves the buddy loop, so buddies after a failed purchase
							// are skipped, while the wait and cover indicators are still turned
							// off below.
							break;
						}
					}

					// 구입 검증
					result = -1;
					// result is reset to -1 first because this request reports success as 0. The
					// purchase JSON is passed for verification, and the returned string becomes
					// szChargeID.
					Network.Inst.VerifyReceipt(buddy.ullFriendGID, true, giftInfo_.ID, json, (s)=>{
							result = 0;
							szChargeID = s;
						}, (e)=>{
							result = e;
						});
					while(result == -1){
						yield return new WaitForSeconds(0.1f);
					}
					if(result != 0){
						yield return StartCoroutine(UIPopupMgr.ShowError((uint)result));
						// As with a purchase failure, the remaining buddies are skipped.
						break;
					}

					{
						string receiverId = buddy.ullLoginID.ToString();
						KakaoFriends.Friend friend = KakaoFriends.Instance.GetAppFriend(receiverId);
						// A Kakao message is only attempted when the buddy is found among the app
						// friends; otherwise only the in-game gift below is sent.
						if(friend != null){
							// 친구가 등록되었을때에만 전송함.
							if(buddy.ucKakaoFlag == 0 || friend.messageBlocked){
								// 받기 거부한 친구
								msg = "카카오톡 메시지 받기를 거부한 친구입니다.\n게임 내 메시지함으로만 전달됩니다.";
								yield return StartCoroutine(UIPopupMgr.SetYes(msg));
							}else{
								// 카카오톡 메세지 전송
								int timeLimit = 1;	// 1 = 카카오톡 메시지 전송 제한 시간(분)
								// The cooldown is kept in Settings per friend and per gift type,
								// and the stored value is the time when sending is allowed again.
								// Example: a send at 1000 stores 1060 with timeLimit 1, so an
								// attempt at 1030 is refused and one at 1060 proceeds.
								string key = string.Format("{0}_{1}_GiftSendTime", buddy.ullFriendGID, giftSendType_);
								int giftSendTime = Settings.GetInt(key);	// 마지막 전송시간 = 0 (Default)
								if(giftSendTime > 0 && Util.GetTimeT() < giftSendTime){	// 마지막 전송시간(초)이 현재시간(초)보다 크면 = 이전에 전송한 기록이 있으면
									msg = string.Format("{0}분 이내에 카카오톡으로\n선물 메시지를 다시 보내실 수 없어요.\n게임 내 메시지함으로만 전달됩니다.", timeLimit);
									yield return StartCoroutine(UIPopupMgr.SetYes(msg));
								}else{
									int yesNo = 0;
									msg = string.Format("{0} 님에게 카카오톡으로\n선물 메시지를 보내시겠어요?", buddy.szFriendNick);
									yield return StartCoroutine(UIPopupMgr.SetYesNo(msg, (r)=>{
										yesNo = r;
									}));
									if(yesNo == 1){
										// 전송
										string code = string.Empty;
										string message = string.Empty;
										Dictionary<string, string> metaInfo = new Dictionary<string, string>();
										metaInfo["sender_name"] = KakaoLocalUser.Instance.nickName;
										// result is still 0 after a successful verification, which
										// is the pending value this wait loop expects.
										MobileManager.Instance.kakaoSendMessage("2595", receiverId, metaInfo, null, ()=>{
											result = 1;
										}, (c,m)=>{
											result = -1;
											code = c;
											message = m;
										});
										while(result == 0){
											yield return new WaitForSeconds(0.1f);
										}
										if(result == -1){
											// 전송 실패
											msg = Table.GetKakaoErrorString(code, message);
											yield return StartCoroutine(UIPopupMgr.SetYes(msg));
										}else{
											// 전송 성공
											giftSendTime = Util.GetTimeT() + (60 * timeLimit);
											Settings.SetInt(key, giftSendTime);
											Settings.Flush();
										}
									}
								}
							}
						}
					}

					// 선물 전송
					result = -1;
					// The gift request is sent whether the Kakao message was sent, declined or
					// skipped. It carries the charged currency, market, cash price and the charge
					// ID from verification.
					Network.Inst.SendMSNGMessageSendREQ(buddy.ullFriendGID, giftInfo_.ID, 1, 0, 2, 0, Database.Inst.GetChargedCurrency(), Database.Inst.GetChargeMarket(),
						giftInfo_.Price_Cash, szChargeID, string.Empty, string.Empty, (t)=>{
							result = 0;
						}, (e)=>{
							result = e;
						});
					while(result == -1){
						yield return new WaitForSeconds(0.1f);
					}
					if(result != 0){
						// Error
						msg = string.Format(Table.GetText(2001002, "선물을 보낼 수 없습니다.\n(Error = {0})"), result);	//"선물을 보낼 수 없습니다.\n(Error = {0})"
					}else{
						// Success
						msg = string.Format(Table.GetText(2001003, "{0} 님에게\n별 {1:N0} 개를 선물했습니다."), buddy.szFriendNick, giftInfo_.Sell_Star);	//"{0} 님에게\n별 {1:N0} 개를 선물했습니다."
					}
					// One result popup per buddy, success or error, is shown before moving on.
					yield return StartCoroutine(UIPopupMgr.SetYes(msg));
				}
				UIPopupMgr.Wait_Off();
				UIPopupMgr.Cover_Off();

				// 선물 보낼 친구 선택 초기화
				foreach(GiftShopBuddyItem buddy in GiftShopBuddyItem.grid_.Values){
					buddy.Reset();
				}
				// The loop runs over a copied list, so it is unaffected if UpdateGiftSendDesc
				// changes giftBuddyList_.
				foreach(Database.Buddy buddy in new List<Database.Buddy>(giftBuddyList_.Values)){
					UpdateGiftSendDesc(false, buddy);
				}
				break;

			// Gold and seed gifts are paid from Database.userInfo.Cash, and the total for all
			// selected buddies is checked up front. Example: Price_Star 10 with 3 buddies needs
			// 30, so a balance of 25 offers a jump to Shop_Star instead of sending.
			case StateMgr.State.Gift_Gold:
			case StateMgr.State.Gift_Seed:
				btnClickSound();

				// 보석 부족
				if(giftInfo_.Price_Star * giftSendBuddyCount_ > Database.userInfo.Cash){
					int yesNo = 0;
					yield return StartCoroutine(UIPopupMgr.SetYesNo(Table.GetText(2001001, "별이 부족합니다. 별을 구입 하실래요?"), (r)=>{	// "별이 부족합니다. 별을 구입 하실래요?"
						yesNo = r;
					}));
					if(yesNo == 1){
						StartCoroutine(Cor_SetState(StateMgr.State.Shop_Star));
					}
				}else{
					// 구입 시작
					UIPopupMgr.Cover_On();
					UIPopupMgr.Wait_On();
					foreach(Database.Buddy buddy in giftBuddyList_.Values){
						// result starts at 0 so that the Kakao wait loop below treats it as
						// pending.
						int result = 0;
						string receiverId = buddy.ullLoginID.ToString();
						KakaoFriends.Friend friend = KakaoFriends.Instance.GetAppFriend(receiverId);
						if(friend != null){
							// 친구가 등록되었을때에만 전송함.
							if(buddy.ucKakaoFlag == 0 || friend.messageBlocked){
								// 받기 거부한 친구
								msg = "카카오톡 메시지 받기를 거부한 친구입니다.\n게임 내 메시지함으로만 전달됩니다.";
								yield return StartCoroutine(UIPopupMgr.SetYes(msg));
							}else{
								// 카카오톡 메세지 전송
								int timeLimit = 1;	// 1 = 카카오톡 메시지 전송 제한 시간(분)
								string key = string.Format("{0}_{1}_GiftSendTime", buddy.ullFriendGID, giftSendType_);
								int giftSendTime = Settings.GetInt(key);	// 마지막 전송시간 = 0 (Default)
								if(giftSendTime > 0 && Util.GetTimeT() < giftSendTime){	// 마지막 전송시간(초)이 현재시간(초)보다 크면 = 이전에 전송한 기록이 있으면
									msg = string.Format("{0}분 이내에 카카오톡으로\n선물 메시지를 다시 보내실 수 없어요.\n게임 내 메시지함으로만 전달됩니다.", timeLimit);
									yield return StartCoroutine(UIPopupMgr.SetYes(msg));
								}else{
									int yesNo = 0;
									msg = string.Format("{0} 님에게 카카오톡으로\n선물 메시지를 보내시겠어요?", buddy.szFriendNick);
									yield return StartCoroutine(UIPopupMgr.SetYesNo(msg, (r)=>{
										yesNo = r;
									}));
									if(yesNo == 1){
										// 전송
										string code = string.Empty;
										string message = string.Empty;
										Dictionary<string, string> metaInfo = new Dictionary<string, string>();
										metaInfo["sender_name"] = KakaoLocalUser.Instance.nickName;
										// Gold and seed each use their own message template.
										string templateId = giftSendType_ == StateMgr.State.Gift_Gold ? "2596" : "2597";
										MobileManager.Instance.kakaoSendMessage(templateId, receiverId, metaInfo, null, ()=>{
											result = 1;
										}, (c,m)=>{
											result = -1;
											code = c;
											message = m;
										});
										while(result == 0){
											yield return new WaitForSeconds(0.1f);
										}
										if(result == -1){
											// 전송 실패
											msg = Table.GetKakaoErrorString(code, message);
											yield return StartCoroutine(UIPopupMgr.SetYes(msg));
										}else{
											// 전송 성공
											giftSendTime = Util.GetTimeT() + (60 * timeLimit);
											Settings.SetInt(key, giftSendTime);
											Settings.Flush();
										}
									}
								}
							}
						}

						// 선물 전송
						result = -1;
						// No billing data is passed. Cash is lowered by one Price_Star in the
						// success callback, so the local balance follows each accepted gift.
						Network.Inst.SendMSNGMessageSendREQ(buddy.ullFriendGID, giftInfo_.ID, 1, 0, 2, 0, 0, 0,
							0, string.Empty, string.Empty, string.Empty, (t)=>{
								result = 0;
								Database.userInfo.Cash -= giftInfo_.Price_Star;
							}, (e)=>{
								result = e;
							});
						while(result == -1){
							yield return new WaitForSeconds(0.1f);
						}
						if(result != 0){
							// Error
							msg = string.Format(Table.GetText(2001002, "선물을 보낼 수 없습니다.\n(Error = {0})"), result);	//"선물을 보낼 수 없습니다.\n(Error = {0})"
						}else{
							// Success
							if(giftSendType_ == StateMgr.State.Gift_Gold){
								msg = string.Format(Table.GetText(2001004, "{0} 님에게\n{1:N0} 골드를 선물했습니다."), buddy.szFriendNick, giftInfo_.Sell_Gold);	//"{0} 님에게\n{1:N0} 골드를 선물했습니다."
							}else{
								msg = string.Format(Table.GetText(2001005, "{0} 님에게\n씨앗 {1:N0} 개를 선물했습니다."), buddy.szFriendNick, giftInfo_.Sell_Seed);	//"{0} 님에게\n씨앗 {1:N0} 개를 선물했습니다."
							}
						}
						yield return StartCoroutine(UIPopupMgr.SetYes(msg));
					}
					UIPopupMgr.Wait_Off();
					UIPopupMgr.Cover_Off();

					// 선물 보낼 친구 선택 초기화
					foreach(GiftShopBuddyItem buddy in GiftShopBuddyItem.grid_.Values){
						buddy.Reset();
					}
					foreach(Database.Buddy buddy in new List<Database.Buddy>(giftBuddyList_.Values)){
						UpdateGiftSendDesc(false, buddy);
					}
				}
				break;
			}
		}
	}

	/// <summary>
	/// Plays the cancel sound and returns to BeforeState only for the listed states; a press in any
	/// other state is ignored.
	/// </summary>
	void onBack()
	{
		// Previous
		switch(State){
		case StateMgr.State.ItemShop:
		case StateMgr.State.Shop_Star:
		case StateMgr.State.Shop_Gold:
		case StateMgr.State.Shop_Seed:
		case StateMgr.State.Gift_Star:
		case StateMgr.State.Gift_Gold:
		case StateMgr.State.Gift_Seed:
		case StateMgr.State.Gift_Send:
		case StateMgr.State.Gift_Request:
		case StateMgr.State.Challenge:
		case StateMgr.State.EntireRank:
		case StateMgr.State.Option:
		case StateMgr.State.Invite:
		case StateMgr.State.Message:
			btnCancelSound();
			StartCoroutine(Cor_SetState(BeforeState));
			break;
		}
	}

	/// <summary>
	/// Walks the result screens in the order Result, LevelUp, RankUp, Lobby. LevelUp is skipped
	/// when uiUpLevel is 0, and RankUp is skipped unless rankNew is smaller than rankCurrent.
	/// goResult.root is hidden only on the step that goes to Lobby.
	/// </summary>
	IEnumerator onGoLobby()
	{
		// Lobby
		switch(State){
		case StateMgr.State.Result:
			btnClickSound();
			if(Database.result.res.uiUpLevel != 0){
				StartCoroutine(Cor_SetState(StateMgr.State.LevelUp));
			}else if(Database.userInfo.rankNew < Database.userInfo.rankCurrent){
				StartCoroutine(Cor_SetState(StateMgr.State.RankUp));
			}else{
				goResult.root.SetActive(false);
				StartCoroutine(Cor_SetState(StateMgr.State.Lobby));
			}
			break;
		
		case StateMgr.State.LevelUp:
			btnClickSound();
			if(Database.userInfo.rankNew < Database.userInfo.rankCurrent){
				StartCoroutine(Cor_SetState(StateMgr.State.RankUp));
			}else{
				goResult.root.SetActive(false);
				StartCoroutine(Cor_SetState(StateMgr.State.Lobby));
			}
			break;
		
		case StateMgr.State.RankUp:
			btnClickSound();
			goResult.root.SetActive(false);
			StartCoroutine(Cor_SetState(StateMgr.State.Lobby));
			break;
		}
		yield break;
	}

	/// <summary>
	/// From Result with a level gained, retryGame is set and the LevelUp screen is shown first.
	/// Restarting from LevelUp, or from Result with no level gained, goes straight to
	/// Cor_Restart_Network.
	/// </summary>
	IEnumerator onRestart()
	{
		// Restart
		if(State == StateMgr.State.Result){
			btnClickSound();

			Database.Result dbr = Database.result;
			if(dbr.res.uiUpLevel != 0){
				Database.Inst.retryGame =true;
				StartCoroutine(Cor_SetState(StateMgr.State.LevelUp));
			}else{
				// Restart
				StartCoroutine(Cor_Restart_Network());
			}
		}else if(State == StateMgr.State.LevelUp){
			btnClickSound();
			StartCoroutine(Cor_Restart_Network());
		}
		yield break;
	}

	/// <summary>
	/// Hides the result screen, flags a retry, drops the static rank dictionary and message grids,
	/// and switches to Lobby.
	/// </summary>
	IEnumerator Cor_Restart_Network()
	{
		goResult.root.SetActive(false);
			
		Database.Inst.retryGame =true;

		// 리셋
		LobbyUser.dicRank_ = null;
		MessageItem.gridMessage_ = null;
		MessageItem.gridChallenge_ = null;

		StartCoroutine(Cor_SetState(StateMgr.State.Lobby));

		yield break;
	}
	
	/// <summary>
	/// The current sprite name of btnClick decides the action. One name opens the boast popup for
	/// the user info panel; any other name hides the panel and moves to Gift_Star.
	/// </summary>
	IEnumerator onUserInfoClick()
	{
		btnClickSound();

		GameObject popup = goLobby.popupUserInfo;
		UISprite sprKakao = popup.Get<UISprite>("btnClick");
		if(sprKakao.spriteName == "Menu_B_Boast_Normal_1"){
			// 자랑하기 팝업 표시
			BoastItem.boastType_ = BoastItem.BoastType.UserInfo;
			BoastItem.screenYOffset = 0;
			UISprite sprRank = popup.Get<UISprite>("rank/back");
			// screenYOffset feeds the UserInfo capture rect in onBoast.
			if(sprRank.spriteName == "Menu_IMG_NameBG_5"){
				// 클럽이 있을 때 세로 간격이 좀 넓어짐
				BoastItem.screenYOffset = -28;
			}
			yield return StartCoroutine(onBoast());
		}else{
			// 선물 보내기 창으로 변경
			UIPopupMgr.Cover_Off();
			yield return StartCoroutine(UIPopupMgr.HidePopup(goLobby.popupUserInfo, true));

			yield return StartCoroutine(Cor_SetState(StateMgr.State.Gift_Star));
		}
	}
	
	IEnumerator onBoast()
	{
		// Only the listed states respond. The capture rect depends on boastType_, and a type
		// without a rect clears imagePath_ instead of capturing. Example for UserInfo: offset 0
		// gives y 100 and height 424, while offset -28 gives y 72 and height 452, so the bottom
		// edge stays at 524.
		switch(State){
		case StateMgr.State.Challenge:
		case StateMgr.State.EntireRank:
		case StateMgr.State.LevelUp:
		case StateMgr.State.RankUp:
		case StateMgr.State.Lobby:
			btnClickSound();

			// Capture
			Rect rect;
			switch(BoastItem.boastType_){
			case BoastItem.BoastType.WeeklyRank:
				rect = new Rect(26, 70, 436, 435 + 63);
				MobileManager.Instance.captureScreenToImage(rect);
				break;
			
			case BoastItem.BoastType.UserInfo:
				rect = new Rect(34, 100 + BoastItem.screenYOffset, 418, 376 + 48 - BoastItem.screenYOffset);
				MobileManager.Instance.captureScreenToImage(rect);
				break;
			
			case BoastItem.BoastType.LevelUp:
				rect = new Rect(56, 82, 368, 360);
				MobileManager.Instance.captureScreenToImage(rect);
				break;
			
			default:
				BoastItem.imagePath_ = null;
				break;
			}

			// Ready
			bool lobby = (State == StateMgr.State.Lobby || State == StateMgr.State.Challenge || State == StateMgr.State.EntireRank);
			// Lobby, Challenge and EntireRank use the lobby popup; LevelUp and RankUp use the
			// result popup.
			GameObject popup = lobby ? goLobby.popupBoast : goResult.popupBoast;
			GameObject grid = lobby ? goLobby.popupBoastGrid : goResult.popupBoastGrid;

			// Popup
			popup.SetActive(true);

			// Rows are built only when the stored grid reference is null, so later opens skip this
			// block.
			if(grid == null){
				// Grid
				grid = popup.Get("GridBuddy/List");
				if(lobby){
					goLobby.popupBoastGrid = popup;
				}else{
					goResult.popupBoastGrid = popup;
				}
				GameObject load = Resources.Load("UI/Grid/420_86_boast") as GameObject;
				// At most seven row objects are created, while itemCount covers the whole list
				// minus one, so UIVirtualList reuses the rows. Example: 20 entries give 7 rows and
				// itemCount 19; with one entry or none, no row is created.
				int count = Mathf.Min(7, Database.buddyList.list.Count -1);
				for(int i=0 ; i<count ; i++){
					GameObject go = NGUITools.AddChild(grid, load);
					go.Add<BoastItem>().Init(i);
				}
				grid.Get<UIVirtualList>().itemCount = Database.buddyList.list.Count -1;
				grid.Get<UIVirtualList>().itemSize = 90;
				grid.Get<UIVirtualList>().SortAlphabetically();
			}

			// Any answer from the popup hides it again.
			yield return StartCoroutine(UIPopupMgr.ShowPopup(popup, (r)=>{
				StartCoroutine(UIPopupMgr.HidePopup(popup, true));
			}));
			break;
		}
	}
	
	/// <summary>
	/// Flips the stored BGM setting, which defaults to on, and saves it at once. It then sets the
	/// BGM volume to full or silent before updating the button.
	/// </summary>
	IEnumerator onBGM()
	{
		if(optionProcessing_){
			yield break;
		}
		optionProcessing_ = true;
		btnClickSound();
		bool b = !Settings.GetBool("Option_BGM", true);
		Settings.SetBool("Option_BGM", b);
		Settings.Flush();
		SoundMgr.SetVol(SoundMgr.Type.BGM, b ? 1.0f : 0.0f);
		UISprite sprite = goLobby.optionPos.Get<UISprite>("btnBGM");
		yield return StartCoroutine(Cor_Option_Show(sprite, b));
		optionProcessing_ = false;
	}
	
	IEnumerator onEffectSound()
	{
		if(optionProcessing_){
			yield break;
		}
		optionProcessing_ = true;
		btnClickSound();
		bool b = !Settings.GetBool("Option_EffectSound", true);
		Settings.SetBool("Option_EffectSound", b);
		Settings.Flush();
		SoundMgr.SetVol(SoundMgr.Type.SE, b ? 1.0f : 0.0f);
		// The effect sound option controls both SE and Voice volumes.
		SoundMgr.SetVol(SoundMgr.Type.Voice, b ? 1.0f : 0.0f);
		UISprite sprite = goLobby.optionPos.Get<UISprite>("btnEffectSound");
		yield return StartCoroutine(Cor_Option_Show(sprite, b));
		optionProcessing_ = false;
	}
	
	IEnumerator onAlarm()
	{
		if(optionProcessing_){
			yield break;
		}
		optionProcessing_ = true;
		btnClickSound();
		// Per the inline note, flag 1 means allowed, so b is true when the user turns messages on
		// from any other value.
		byte ucKakaoFlag = (byte)Database.buddyList.GetKakaoFlag(Network.Inst.GameID);
		bool b = !(ucKakaoFlag == 1);	// 0=허용안함,1=allow,2=사용자거부

		// Turning messages on is refused while the local Kakao user blocks them; turning them off
		// needs no check.
		if(b && KakaoLocalUser.Instance.messageBlocked){
			string msg = "'카카오톡 연결된 앱 관리에서\n먼저 수신 허용해야 해요.";
			yield return StartCoroutine(UIPopupMgr.SetYes(msg));
			optionProcessing_ = false;
			yield break;
		}

		// 서버에 전송
		int result = -1;
		byte type = 0;
		byte value = 0;
		Network.Inst.SendUSERFlagChangeREQ((byte)UserFlag.KakaoMessage, b ? (byte)1 : (byte)0, (t,v)=>{
				result = 0;
				type = t;
				value = v;
			}, (e)=>{
				result = e;
			});
		while(result == -1){
			yield return new WaitForSeconds(0.1f);
		}
		if(result != 0){
			yield return StartCoroutine(UIPopupMgr.ShowError((uint)result));
			optionProcessing_ = false;
			yield break;
		}

		// 로컬에 반영
		if(type == (byte)UserFlag.KakaoMessage){
			Database.buddyList.SetKakaoFlag(Network.Inst.GameID, value);
		}

		UISprite sprite = goLobby.optionPos.Get<UISprite>("btnAlarm");
		yield return StartCoroutine(Cor_Option_Show(sprite, b));
		optionProcessing_ = false;
	}
	
	IEnumerator onPhoto()
	{
		if(optionProcessing_){
			yield break;
		}
		optionProcessing_ = true;
		btnClickSound();
		// b is true when the image flag is anything other than Accept, so the press requests 1;
		// otherwise it requests 0.
		bool b = !(Database.userInfo.ucImgFlag == (byte)GameMgr.UpdateImageAccept.Accept);

		// 서버에 전송
		int result = -1;
		byte type = 0;
		byte value = 0;
		Network.Inst.SendUSERFlagChangeREQ((byte)UserFlag.Image, b ? (byte)1 : (byte)0, (t,v)=>{
			result = 0;
			type = t;
			value = v;
		}, (e)=>{
				result = e;
			});
		while(result == -1){
			yield return new WaitForSeconds(0.1f);
		}
		if(result != 0){
			yield return StartCoroutine(UIPopupMgr.ShowError((uint)result));
			optionProcessing_ = false;
			yield break;
		}

		// 로컬에 반영
		if(type == (byte)UserFlag.Image){
			Database.userInfo.ucImgFlag = value;
		}

		// Sprite
		UISprite sprite = goLobby.optionPos.Get<UISprite>("btnPhoto");
		yield return StartCoroutine(Cor_Option_Show(sprite, b));
		optionProcessing_ = false;
	}
	
	IEnumerator onPhotoHelp()
	{
		if(optionProcessing_){
			yield break;
		}
		optionProcessing_ = true;
		// Only shows the help text; the guard keeps a second press from stacking popups.
		string msg = Table.GetText(1020012, "ON 설정시 설명...");
		yield return StartCoroutine(UIPopupMgr.SetYes(msg));
		optionProcessing_ = false;
	}
	
	void onTutorial()
	{
		if(optionProcessing_){
			return;
		}
		optionProcessing_ = true;
		btnClickSound();
		
		// Sets the tutorial flag and opens the Loading popup. The guard is cleared in the same
		// call because nothing here waits.
		Database.userInfo.ucTutorial = 2;
		SetPopup(StateMgr.Popup.Loading);

		optionProcessing_ = false;
	}
	
	void onInquiry()
	{
		if(optionProcessing_){
			return;
		}
		optionProcessing_ = true;
		btnClickSound();
		// The inquiry URL is read from the text table.
		Application.OpenURL(Table.GetText(4000002));
		optionProcessing_ = false;
	}

	/// <summary>
	/// Order matters here: the Kakao account is unregistered first, and then the game account is
	/// deleted on the server. A failure at either step shows an error, hides the provide-info popup
	/// and stops.
	/// </summary>
	IEnumerator onUnregister()
	{
		if(optionProcessing_){
			yield break;
		}
		optionProcessing_ = true;
		btnClickSound();

		int yesNo = 0;
		string msg = "모든 게임 데이터가 삭제되며\n7일간 재가입이 불가능합니다.\n\n정말로 탈퇴하시겠어요?";
		yield return StartCoroutine(UIPopupMgr.SetYesNo(msg, (r)=>{
			yesNo = r;
		}));
		if(yesNo != 1){
			UIPopupMgr.Cover_Off();
			StartCoroutine(UIPopupMgr.HidePopup(goLobby.popupProvideInfo, true));
			optionProcessing_ = false;
			yield break;
		}

		// 카카오 Unregister
		int result = 0;
		string status = string.Empty;
		string message = string.Empty;
		KakaoNativeExtension.Instance.Unregister(()=>{
			result = 1;
		}, (s,m)=>{
			result = -1;
			status = s;
			message = m;
		});
		while(result == 0){
			yield return new WaitForSeconds(0.1f);
		}
		if(result == -1){
			msg = Table.GetKakaoErrorString(status, message);
			yield return StartCoroutine(UIPopupMgr.SetYes(msg));
			UIPopupMgr.Cover_Off();
			StartCoroutine(UIPopupMgr.HidePopup(goLobby.popupProvideInfo, true));
			optionProcessing_ = false;
			yield break;
		}
		// This is set only after the Kakao unregister succeeds and before the server delete, so it
		// stays false even if the delete then fails.
		MobileManager.Instance.KakaoAuthorized = false;
		
		// 회원삭제
		result = -1;
		Network.Inst.SendUSERDeleteREQ(()=>{
			result = 0;
		}, (r)=>{
			result = r;
		});
		while(result == -1){
			yield return new WaitForSeconds(0.1f);
		}
		if(result != 0){
			yield return StartCoroutine(UIPopupMgr.ShowError((uint)result));
			UIPopupMgr.Cover_Off();
			StartCoroutine(UIPopupMgr.HidePopup(goLobby.popupProvideInfo, true));
			optionProcessing_ = false;
			yield break;
		}
		
		// 재가입시 오류방지
		Settings.SetString("LoginID", string.Empty);
		Settings.SetString("LoginPW", string.Empty);
		Settings.Flush();
		// With the login values cleared and flushed, the connection is closed and reset, the
		// persistent Database and SoundMgr objects are destroyed, and the Load scene starts over.
		Network.Inst.Disconnect();
		Network.ResetNetwork();
		Destroy(Database.Inst.gameObject);
		Destroy(SoundMgr.Inst.gameObject);
		Application.LoadLevel("Load");

		optionProcessing_ = false;
	}

	IEnumerator onProvideInfo()
	{
		// 정보제공 및 회원탈퇴 마스터 동의
		if(optionProcessing_){
			yield break;
		}
		optionProcessing_ = true;

		UIPopupMgr.Cover_On();

		// Agreeing clears optionProcessing_ before starting onUnregister, because onUnregister
		// exits at once while the flag is set. Declining hides the popup and the cover.
		yield return StartCoroutine(UIPopupMgr.ShowPopup(goLobby.popupProvideInfo, (yesNo)=>{
			if(yesNo == 1){
				optionProcessing_ = false;
				StartCoroutine(onUnregister());
			}else{
				UIPopupMgr.Cover_Off();
				StartCoroutine(UIPopupMgr.HidePopup(goLobby.popupProvideInfo, true));
			}
		}));

		// The flag is cleared again once ShowPopup returns, whichever answer was given.
		optionProcessing_ = false;
	}

	/// <summary>
	/// Uses the same teardown as onUnregister, but after a Kakao logout only, with no server
	/// delete. Declining the confirmation, or a logout failure, leaves the session as it is.
	/// </summary>
	IEnumerator onLogout()
	{
		if(optionProcessing_){
			yield break;
		}
		optionProcessing_ = true;
		btnClickSound();

		int yesNo = 0;
		yield return StartCoroutine(UIPopupMgr.SetYesNo("정말로 로그아웃하시겠어요?", (r)=>{
			yesNo = r;
		}));

		if(yesNo != 1){
			optionProcessing_ = false;
			yield break;
		}

		// 카카오 로그아웃
		int result = 0;
		string status = string.Empty;
		string message = string.Empty;
		KakaoNativeExtension.Instance.Logout(()=>{
			result = 1;
		}, (s,m)=>{
			result = -1;
			status = s;
			message = m;
		});
		while(result == 0){
			yield return new WaitForSeconds(0.1f);
		}
		if(result == -1){
			string msg = Table.GetKakaoErrorString(status, message);
			yield return StartCoroutine(UIPopupMgr.SetYes(msg));
			optionProcessing_ = false;
			yield break;
		}

		// 재가입시 오류방지
		Settings.SetString("LoginID", string.Empty);
		Settings.SetString("LoginPW", string.Empty);
		Settings.Flush();
		Network.Inst.Disconnect();
		Network.ResetNetwork();
		Destroy(Database.Inst.gameObject);
		Destroy(SoundMgr.Inst.gameObject);
		Application.LoadLevel("Load");

		optionProcessing_ = false;
	}

	/// <summary>
	/// Builds eight shop slots in a fixed 4x2 layout, then slides the shop, seed display and start
	/// button in. Table entries with Show 0 are left out, and the loop reads the first eight
	/// remaining entries, so at least eight shown entries are required or the indexing throws.
	/// </summary>
	IEnumerator Cor_ItemShop_Set()
	{
		goLobby.itemShop.SetActive(true);
		goLobby.itemShop.transform.localPosition = new Vector3(510, 0, 0);
		goLobby.itemShopGrid = goLobby.itemShop.Get("items");
		GameObject load = Resources.Load("UI/Grid/shopItem_global") as GameObject;
		
		Vector3[] vec3 = new Vector3[]{
			new Vector3(-150, 69, 0), new Vector3(-50, 69, 0), new Vector3(50, 69, 0), new Vector3(150, 69, 0),
			new Vector3(-150, -69, 0), new Vector3(-50, -69, 0), new Vector3(50, -69, 0), new Vector3(150, -69, 0)
		};
		ShopItemInfo[] itemInfo = Table.GetShopItemInfo();

		// Show == 0인 것은 표시하지 않음.
		List<ShopItemInfo> itemInfoList = new List<ShopItemInfo>();
		foreach(ShopItemInfo info in itemInfo){
			if(info.Show != 0){
				itemInfoList.Add(info);
			}
		}

		for(int i=0 ; i<8 ; i++){
			GameObject go = NGUITools.AddChild(goLobby.itemShopGrid, load);
			go.transform.localPosition = vec3[i];
			ShopItem shopItem = go.Add<ShopItem>();
			shopItem.Init(itemInfoList[i]);
		}

		yield return new WaitForSeconds(0.1f);
		
		StartCoroutine(Tween_In_Right(goLobby.Seed));
		StartCoroutine(Tween_Btn_In(goLobby.itemShop.Get("btnStart")));
		yield return StartCoroutine(Tween_In_Right(goLobby.itemShop));
	}
	
	/// <summary>
	/// Calls the parameterless Init on every ShopItem in the static grid_, unlike the per-entry
	/// Init used when the slots are built.
	/// </summary>
	IEnumerator Cor_ItemShop_Update()
	{
		foreach(ShopItem shopItem in ShopItem.grid_.Values){
			shopItem.Init();
		}
	
		yield break;
	}
	
	/// <summary>
	/// Sends the game start request and waits on iResult_, which is 0 while pending; a negative
	/// result hides the loading display and stops. Selected items are sent for use only when the
	/// list is non-empty, and that wait ends on any non-zero value. The SeesawPang scene then loads
	/// before go_ is disabled and destroyed.
	/// </summary>
	IEnumerator Cor_Loading_Network()
	{
		goMenu.loading.SetActive(true);
		float wait = 0.2f;

		// 게임 시작
		SendUSERGameStartREQ();
		while(iResult_ == 0){
			yield return new WaitForSeconds(wait);
		}
		if(iResult_ < 0){
			goMenu.loading.SetActive(false);
			// delState_ is cleared on both the failure exit and the normal end.
			delState_ = null;
			yield break;
		}

		// 아이템 사용
		List<USERItemUseREQ.Item> list = ShopItem.GetItemUseList();
		if(list.Count > 0){
			SendUSERItemUseREQ(list);
			while(iResult_ == 0){
				yield return new WaitForSeconds(wait);
			}
		}

		// Load Level
		SceneMgr.LoadLevel("SeesawPang");
		AsyncOperation async = SceneMgr.Inst.async_;
		// Polls the scene load every half second; go_ is destroyed only after the load completes.
		while(!async.isDone){
			yield return new WaitForSeconds(0.5f);
		}

		go_.SetActive(false);

		// 파괴
		Destroy(go_);
		// isDestroyDone is set right after Destroy is requested.
		SceneMgr.Inst.isDestroyDone = true;
		delState_ = null;
	}
}
