/*
 * Menu-side coroutines and server request handlers for one partial slice of the menu manager. Each
 * Send method resets iResult, registers success and error callbacks with Network.Inst.AddDelegate,
 * then sends. The callbacks deserialize the reply with RawSerializer.ToStruct or hand the raw
 * buffer to a Database list, then write iResult to signal the outcome. Cor_Net_Waiting polls that
 * value to block a calling coroutine. The rest reads the state and popup stacks, dispatches state
 * changes one at a time through Cor_SetState, and scripts the tutorial sequence.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class UIMenuMgr : UIMgrBase
{
    /// <summary>
    /// Fills and fades in the rank-up panel. The top half shows the player at the new rank, and the
    /// bottom half shows the buddy at nextRankGID one place below. The panel also tags BoastItem
    /// with the new rank so it can be shared.
    /// </summary>
    IEnumerator Cor_RankUp_Set()
    {
        BoastItem.boastType_ = BoastItem.BoastType.RankUp;
        BoastItem.boastRank_ = Database.userInfo.rankNew;

        goResult.rankUp.SetActive(true);
        SoundMgr.Play(SoundMgr.Type.Effect, goResult.rankUp, "SND_EFT_VSWIN", 1.0f);

        goResult.rankUp.Get<UILabel>("up/rank").text = Database.userInfo.rankNew.ToString();
        goResult.rankUp.Get<UILabel>("up/balloon/nickName").text = Database.userInfo.szNickName;
        goResult.rankUp.Get<UILabel>("up/balloon/score").text = string.Format("{0:N0}", Database.result.res.uiFinalScore);
        Database.Inst.CreatePhoto(goResult.rankUp.Get<UISprite>("up/balloon/photoFrame"), Database.userInfo.LoginID, false);

        // The buddy shown underneath is placed at rankNew + 1, one place behind the player's new
        // rank.
        Database.Buddy buddy = Database.buddyList.GetByGID(Database.userInfo.nextRankGID);
        goResult.rankUp.Get<UILabel>("down/rank").text = (Database.userInfo.rankNew + 1).ToString();
        goResult.rankUp.Get<UILabel>("down/balloon/nickName").text = buddy.szFriendNick;
        goResult.rankUp.Get<UILabel>("down/balloon/score").text = string.Format("{0:N0}", buddy.uiCurScore);
        Database.Inst.CreatePhoto(goResult.rankUp.Get<UISprite>("down/balloon/photoFrame"), buddy.ullLoginID.ToString(), false);

        // Counts the places gained, which is the number of buddies overtaken; each one is worth 2
        // points. Example: rankCurrent 7 and rankNew 4 give count 3, shown as "+6".
        int count = Database.userInfo.rankCurrent - Database.userInfo.rankNew;
        goResult.rankUp.Get<UILabel>("info/buddyCount").text = count.ToString();
        goResult.rankUp.Get<UILabel>("info/point").text = string.Format("+{0}", count * 2);

        // Runs only after count has been computed. From here on, rankCurrent equals rankNew, so a
        // second run would show 0 buddies and "+0".
        Database.userInfo.rankCurrent = Database.userInfo.rankNew;

        float tweenTime = 0.5f;
        TweenAlpha.Begin(goResult.rankUp, tweenTime, 1.0f);

        yield return new WaitForSeconds(tweenTime);
    }

    /// <summary>
    /// Counts down to the next heart ("Seed") once per second and refills one at a time up to a cap
    /// of 5. If several durations have passed, the loop adds only one seed per one-second tick.
    /// </summary>
    IEnumerator Cor_LobbyGroup_Heart_Loop()
    {
        Database.USERInfo userInfo = Database.userInfo;

        // When offline with no seeds and no timer, the player starts full at 5, with the timer
        // anchored to the current time. The loop below is then skipped.
        if (Network.Inst.State == NetworkState.None && userInfo.Seed == 0 && userInfo.uiNextHeartSec == 0)
        {
            userInfo.Seed = 5;
            userInfo.uiNextHeartSec = (uint)Util.GetTimeT();
        }

        // One WaitForSeconds instance is reused for every tick instead of being allocated each
        // pass.
        WaitForSeconds wait = new WaitForSeconds(1.0f);
        while (userInfo.Seed < 5)
        {
            // Seconds left until the next heart. Example: uiNextHeartSec = now + 30 gives 30, and
            // the label counts down from there.
            int upTime = (int)userInfo.uiNextHeartSec - Util.GetTimeT();
            if (upTime <= 0)
            {
                upTime = 0;
                userInfo.Seed++;
                // Moves the deadline forward by one duration from the old deadline, not from now.
                // Overdue time therefore carries into the next countdown.
                userInfo.uiNextHeartSec += userInfo.usHeartDuration;
                if (userInfo.Seed == 5)
                {
                    // At the cap the loop exits before the label is written, so the label keeps
                    // the last countdown text shown.
                    break;
                }
            }

            goLobby.Seed.Get<UILabel>("btnSeedShop/cntSeed").text = Util.Sec4MS(upTime);

            yield return wait;
        }
    }

    #region Network
    /// <summary>
    /// Shared completion flag for the requests below. Most handlers use 0 for pending, 1 for
    /// success and -1 for failure; the item-buy and challenge-count requests use a different scheme
    /// noted there.
    /// </summary>
    public int iResult { get { return this.iResult_; } set { this.iResult_ = value; } }

    /// <summary>
    /// Blocks the calling coroutine until iResult becomes nonzero, checking every half second.
    /// </summary>
    public IEnumerator Cor_Net_Waiting()
    {
        while (this.iResult == 0)
        {
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Waits for the error popup to finish before setting -1, so a waiter on iResult resumes only
    /// after the popup is done.
    /// </summary>
    IEnumerator Cor_Error_Messege(ushort result)
    {
        yield return StartCoroutine(UIPopupMgr.ShowError(result));
        iResult = -1;
    }

    /// <summary>
    /// 게임시작 요청을 보냅니다. [길드벨 테이블, 게임상수 테이블 수신]
    /// </summary>
    public void SendUSERGameStartREQ()
    {
        iResult = 0;
        // Both overloads share one name. The byte[] one handles a success reply and the ushort one
        // handles an error code.
        Network.Inst.AddDelegate(SID.USER, MID.USER_GAME_START_RES, RecvUSERGameStartRES, RecvUSERGameStartRES);

        Network.Inst.SendUSERGameStartREQ();
    }

    void RecvUSERGameStartRES(byte[] buf)
    {
        USERGameStartRES res = RawSerializer.ToStruct<USERGameStartRES>(buf);

        // Stores the server's gold and silver unit values on Item.
        Item.GOLD_UNIT = res.uiGoldValue;
        Item.SILVER_UNIT = res.uiSilverValue;

        iResult = 1;
    }

    void RecvUSERGameStartRES(ushort result)
    {
        // For code 10017, error_ is remembered and a stop request is sent with an 8-byte
        // szWeightUse. When the stop reply arrives, RecvUSERGameStopRES sees error_ == 10017 and
        // resends the start request. iResult stays 0 the whole time, so a waiter keeps waiting
        // through the retry.
        if (result == 10017)
        {
            error_ = result;
            Database.result.req = new USERGameStopREQ();
            Database.result.req.szWeightUse = new byte[8];
            SendUSERGameStopREQ();
        }
        else
        {
            StartCoroutine(Cor_Error_Messege(result));
        }
    }

    /// <summary>
    /// 게임종료 요청을 보냅니다. [USERGameResult -> USERGameStopRES -> END]
    /// </summary>
    public void SendUSERGameStopREQ()
    {
        iResult = 0;
        // The level-up bonus notification is registered together with the stop request, so
        // Database.result.noti can be filled while the game-stop reply is handled.
        Network.Inst.AddDelegate(SID.USER, MID.USER_GAME_STOP_RES, RecvUSERGameStopRES, RecvUSERGameStopRES);
        Network.Inst.AddDelegate(SID.SHOP, MID.SHOP_LEVELUP_BONUS_NOTIFY, RecvSHOPLevelUpBonusNOTI);

        Network.Inst.SendUSERGameStopREQ();
    }

    void RecvUSERGameStopRES(byte[] buf)
    {
        Database.Result result = Database.result;

        // The reply is stored before error_ is checked, so it is kept on the retry path as well.
        result.res = RawSerializer.ToStruct<USERGameStopRES>(buf);

        // This is the second step of the 10017 recovery: error_ is cleared first so the next stop
        // reply takes the normal path, and then the start request is sent again.
        if (error_ == 10017)
        {
            error_ = 0;

            SendUSERGameStartREQ();
            return;
        }

        GameManager.ClearResult();
        
        iResult = 1;
    }

    void RecvUSERGameStopRES(ushort result)
    {
        // Code 10018 counts as completion, with iResult set to 1 and error_ holding 10018. Any
        // other code shows the error popup and ends with -1.
        if (result == 10018)
        {
            error_ = result;

            iResult = 1;
        }
        else
        {
            StartCoroutine(Cor_Error_Messege(result));
        }
    }

    void RecvSHOPLevelUpBonusNOTI(byte[] buf)
    {
        Database.Result result = Database.result;

        result.noti = RawSerializer.ToStruct<SHOPLevelUpBonusNOTI>(buf);
    }

    /// <summary>
    /// 사용자의 버디등급 갱신정보, 캐시충전 정보를 요청합니다.
    /// </summary>
    void SendUSERInfoREQ()
    {
        iResult = 0;
        // Only a success callback is registered here. The user-info reply chains into the
        // additional-info request, and iResult stays 0 until that second reply arrives.
        Network.Inst.AddDelegate(SID.USER, MID.GDMS_GOOGLE_BILLING_INFO_RES, RecvUSERInfoRES);

        Network.Inst.SendUSERInfoREQ();
    }

    void RecvUSERInfoRES(byte[] buf)
    {
        USERInfoRES res = RawSerializer.ToStruct<USERInfoRES>(buf);

        Database.userInfo.Set(res);

        SendUSERAdditionalInfoREQ();
    }

    void SendUSERAdditionalInfoREQ()
    {
        // iResult is not reset because this runs only from RecvUSERInfoRES while it is still 0.
        Network.Inst.AddDelegate(SID.USER, MID.USER_ADDITIONAL_INFO_RES, RecvUSERAdditionalInfoRES);

        Network.Inst.SendUSERAdditionalInfoREQ();
    }

    void RecvUSERAdditionalInfoRES(byte[] buf)
    {
        USERAdditionalInfoRES res = RawSerializer.ToStruct<USERAdditionalInfoRES>(buf);

        Database.userInfo.Set(res);

        iResult = 1;
    }

    /// <summary>
    /// 수신 선물/도전장 메시지 리스트를 요청합니다.
    /// </summary>
    public void SendMSNGMessageListREQ()
    {
        iResult = 0;
        Network.Inst.AddDelegate(SID.MSNG, MID.GDMS_CONNECT_RES, RecvMSNGMessageListRES);

        Network.Inst.SendMSNGMessageListREQ();
    }

    void RecvMSNGMessageListRES(byte[] buf)
    {


        // The raw buffer is passed through unparsed; Database.messageList.Set does the decoding.
        Database.messageList.Set(buf);

        iResult = 1;
    }

    /// <summary>
    /// 게임진행 가능한 도전장 리스트를 요청합니다.
    /// </summary>
    public void SendMSNGChallengeListREQ()
    {
        iResult = 0;
        Network.Inst.AddDelegate(SID.MSNG, MID.SHOP_GIFT_DRAW_RES, RecvMSNGChallengeListRES);

        Network.Inst.SendMSNGChallengeListREQ();
    }

    void RecvMSNGChallengeListRES(byte[] buf)
    {
        // As with the message list, the challenge list decodes the raw buffer itself.
        Database.challengeList.Set(buf);

        iResult = 1;
    }

    /// <summary>
    /// 친구 목록을 요청합니다.
    /// </summary>
    public void SendMSNGBuddyListREQ()
    {
        iResult = 0;
        Network.Inst.AddDelegate(SID.MSNG, MID.GDMS_GAME_SERVER_RES, RecvMSNGBuddyListRES);

        Network.Inst.SendMSNGBuddyListREQ();
    }

    void RecvMSNGBuddyListRES(byte[] buf)
    {
        // The buddy list this fills is what Cor_RankUp_Set reads through GetByGID.
        Database.buddyList.Set(buf);

        iResult = 1;
    }
    /// <summary>
    /// 캐시충전 요청 전문을 보냅니다.
    /// </summary>
    public void SendSHOPCurrencyExchangeREQ(uint uiSpentCash, uint uiBuyGold, uint uiBuySeed)
    {
        iResult = 0;
        Network.Inst.AddDelegate(SID.SHOP, MID.GDMS_RESOURCE_UPDATE_RES, RecvSHOPCurrencyExchangeRES);

        Network.Inst.SendSHOPCurrencyExchangeREQ(uiSpentCash, uiBuyGold, uiBuySeed);
    }

    void RecvSHOPCurrencyExchangeRES(byte[] buf)
    {
        SHOPCurrencyExchangeRES res = RawSerializer.ToStruct<SHOPCurrencyExchangeRES>(buf);

        Database.USERInfo userInfo = Database.userInfo;
        // Cash, seed and gold are replaced with the server's totals rather than adjusted by the
        // amounts spent or bought.
        userInfo.Cash = res.uiCash;
        userInfo.Seed = res.uiSeed;
        userInfo.Gold = res.uiGold;

        iResult = 1;
    }

    public void SendSHOPItemBuyREQ(System.Collections.Generic.List<SHOPItemBuyREQ.Item> items)
    {
        // This request uses its own iResult scheme: -1 while pending, 0 on success, and the
        // server's error code on failure.
        iResult = -1;
        Network.Inst.AddDelegate(SID.SHOP, MID.SHOP_ITEM_BUY_RES, RecvSHOPItemBuyRES, RecvSHOPItemBuyRES);

        Network.Inst.SendSHOPItemBuyREQ(items);
    }

    void RecvSHOPItemBuyRES(byte[] buf)
    {
        // The delegate is removed on the first reply, so each purchase needs a new
        // SendSHOPItemBuyREQ to register again.
        Network.Inst.RemoveDelegate(SID.SHOP, MID.SHOP_ITEM_BUY_RES);

        SHOPItemBuyRES res = RawSerializer.ToStruct<SHOPItemBuyRES>(buf);

        Database.USERInfo userInfo = Database.userInfo;

        Database.SHOPItemBuy itemBuy = Database.itemBuy;
        // The server's cash and gold totals are passed to Database.itemBuy.Validation.
        itemBuy.Validation(res.uiCash, res.uiGold);

        iResult = 0;
    }

    void RecvSHOPItemBuyRES(ushort result)
    {
        Network.Inst.RemoveDelegate(SID.SHOP, MID.SHOP_ITEM_BUY_RES);
        
        // The ushort error code is widened into iResult, so any code except 0 reads as a failure
        // under this request's scheme.
        iResult = result;
    }

    /// <summary>
    /// 사용자의 아이템리스트를 요청합니다.
    /// </summary>
    public void SendUSERItemListREQ()
    {
        iResult = 0;
        Network.Inst.AddDelegate(SID.USER, MID.GDMS_APPSTORE_BILLING_INFO_RES, RecvUSERItemList);

        Network.Inst.SendUSERItemListREQ();
    }

    void RecvUSERItemList(byte[] buf)
    {
        Database.itemList.Set(buf);

        iResult = 1;
    }

    /// <summary>
    /// 보유중인 아이템을 사용합니다.
    /// </summary>
    public void SendUSERItemUseREQ(System.Collections.Generic.List<USERItemUseREQ.Item> items)
    {
        iResult = 0;
        Network.Inst.AddDelegate(SID.USER, MID.USER_ITEM_USE_RES, RecvUSERItemUseRES);

        Network.Inst.SendUSERItemUseREQ(items);
    }

    void RecvUSERItemUseRES(byte[] buf)
    {
        USERItemUseRES res = RawSerializer.ToStruct<USERItemUseRES>(buf);

        iResult = 1;
    }

    /// <summary>
    /// 처리중인 도전장 수 체크 요청 전문을 보냅니다.
    /// </summary>
    void SendMSNGChallengeCountCheckREQ(ulong ullReqGameID)
    {
        // Same scheme as item buying: -1 while pending, 0 on success, and the server code on
        // error.
        iResult = -1;

        MSNGChallengeCountCheckREQ req = new MSNGChallengeCountCheckREQ();
        req.ullReqGameID = ullReqGameID;

        Network.Inst.AddDelegate(SID.MSNG, MID.MSNG_CHALLENGE_COUNT_CHECK_RES, RecvMSNGChallengeCountCheckSuccess, RecvMSNGChallengeCountCheckError);

        Network.Inst.Send(SID.MSNG, MID.MSNG_CHALLENGE_COUNT_CHECK_REQ, req);
    }

    void RecvMSNGChallengeCountCheckSuccess(byte[] buf)
    {
        // Removed on arrival so the callback fires once per request. The parsed reply is not used
        // beyond deserialization.
        Network.Inst.RemoveDelegate(SID.MSNG, MID.MSNG_CHALLENGE_COUNT_CHECK_RES);

        MSNGChallengeCountCheckRES res = RawSerializer.ToStruct<MSNGChallengeCountCheckRES>(buf);

        iResult = 0;
    }

    void RecvMSNGChallengeCountCheckError(ushort result)
    {
        Network.Inst.RemoveDelegate(SID.MSNG, MID.MSNG_CHALLENGE_COUNT_CHECK_RES);
        
        iResult = result;
    }

    /// <summary>
    /// 데일리미션 정보의 요청 전문을 보냅니다.
    /// </summary>
    void SendSHOPDailyMissionREQ()
    {
        iResult = 0;
        // Both overloads are registered. The error overload only sets -1 and leaves the delegate
        // in place.
        Network.Inst.AddDelegate(SID.SHOP, MID.SHOP_DAILY_MISSION_RES, RecvSHOPDailyMissionRES, RecvSHOPDailyMissionRES);

        Network.Inst.Send(SID.SHOP, MID.SHOP_DAILY_MISSION_REQ);
    }

    void RecvSHOPDailyMissionRES(byte[] buf)
    {
        Network.Inst.RemoveDelegate(SID.SHOP, MID.SHOP_DAILY_MISSION_RES);

        SHOPDailyMissionRES res = RawSerializer.ToStruct<SHOPDailyMissionRES>(buf);

        // A mission number of 0 skips the lookup and finishes with iResult 1. An unknown number
        // also skips the label update.
        if (res.uiDQNum > 0)
        {
            MissionInfo missionInfo = Table.GetMissionInfo(res.uiDQNum);
            if (missionInfo != null)
            {
                // When the mission is already complete, the reward payout is requested and this
                // handler returns without setting iResult. The waiter then resumes on the pay
                // reply instead.
                if (missionInfo.IsComplete(res.uiDQCnt))
                {
                    SendSHOPDailyMissionPayREQ();
                    return;
                }

                // The description is built from the current progress count and shown on the
                // item-shop mission label.
                string mission = missionInfo.GetDesc(res.uiDQCnt);

                goLobby.itemShop.Get<UILabel>("mission").text = mission;
            }
        }

        iResult = 1;
    }

    void RecvSHOPDailyMissionRES(ushort result)
    {
        iResult = -1;
    }

    void SendSHOPDailyMissionPayREQ()
    {
        iResult = 0;
        Network.Inst.AddDelegate(SID.SHOP, MID.SHOP_DAILY_MISSION_PAY_RES, RecvSHOPDailyMissionPayRES, RecvSHOPDailyMissionPayRES);

        Network.Inst.Send(SID.SHOP, MID.SHOP_DAILY_MISSION_PAY_REQ);
    }

    void RecvSHOPDailyMissionPayRES(byte[] buf)
    {
        Network.Inst.RemoveDelegate(SID.SHOP, MID.SHOP_DAILY_MISSION_PAY_RES);

        SHOPDailyMissionPayRES res = RawSerializer.ToStruct<SHOPDailyMissionPayRES>(buf);

        Database database = Database.Inst;

        // Reset first so a payout with no reward leaves an empty message.
        database.missionComplete_ = string.Empty;
        // The text is chosen by which rewards are nonzero: both, stars only, or gold only.
        // Table.GetText falls back to the given string. Example: uiEarnCash 3 and uiEarnGold 0
        // select text 2020006 formatted with 3.
        if (res.uiEarnCash > 0 && res.uiEarnGold > 0)
        {
            database.missionComplete_ = string.Format(Table.GetText(2020005, "미션을 완료하여\n별 {0} 개와 {1} 골드를 얻었습니다."), res.uiEarnCash, res.uiEarnGold);
        }
        else if (res.uiEarnCash > 0)
        {
            database.missionComplete_ = string.Format(Table.GetText(2020006, "미션을 완료하여\n별 {0} 개를 얻었습니다."), res.uiEarnCash);
        }
        else if (res.uiEarnGold > 0)
        {
            database.missionComplete_ = string.Format(Table.GetText(2020007, "미션을 완료하여\n{0} 골드를 얻었습니다."), res.uiEarnGold);
        }

        // missionPay_ is stored only when a reward message was built. A zero-reward payout leaves
        // the previous missionPay_ unchanged.
        if (database.missionComplete_.Length > 0)
        {
            database.missionPay_ = res;
        }

        iResult = 1;
    }

    void RecvSHOPDailyMissionPayRES(ushort result)
    {
        iResult = -1;
    }
    #endregion //Network

    public List<UIMenuMgr.StateMgr.State> StateList { get { return stateMgr_.state; } }
    public List<UIMenuMgr.StateMgr.Popup> PopupList { get { return stateMgr_.popup; } }

    /// <summary>
    /// The state list is used as a stack whose last element is current; an empty list reads as
    /// None.
    /// </summary>
    public UIMenuMgr.StateMgr.State State 
    { 
        get 
        {
            if (StateList.Count == 0) return StateMgr.State.None;
            return StateList[StateList.Count - 1];
        }
    }

    public UIMenuMgr.StateMgr.Popup Popup 
    { 
        get 
        {
            if (PopupList.Count == 0) return StateMgr.Popup.None;
            return PopupList[PopupList.Count - 1];
        }
    }

    /// <summary>
    /// The entry below the top, or None with fewer than two. Example: [Lobby, ItemShop] gives State
    /// ItemShop and BeforeState Lobby.
    /// </summary>
    public UIMenuMgr.StateMgr.State BeforeState
    {
        get
        {
            if (StateList.Count < 2) return StateMgr.State.None;
            return StateList[StateList.Count - 2];
        }
    }

    public UIMenuMgr.StateMgr.Popup BeforePopup 
    {
        get
        {
            if (PopupList.Count < 2) return StateMgr.Popup.None;
            return PopupList[PopupList.Count - 2];
        }
    }

    IEnumerator Cor_SetState(StateMgr.State state)
    {
        // Re-entrancy guard. A call made while another state change is running is dropped, not
        // queued.
        if (isSetStateWorking)
            yield break;
        
        this.isSetStateWorking = true;

        switch (state)
        {
            case StateMgr.State.Tutorial: yield return StartCoroutine(Cor_SetState_Tutorial()); break;

            case StateMgr.State.Lobby: yield return StartCoroutine(Cor_SetState_Lobby()); break;
            case StateMgr.State.ItemShop: yield return StartCoroutine(Cor_SetState_ItemShop()); break;
            case StateMgr.State.Shop_Star: yield return StartCoroutine(Cor_SetState_Shop_Star()); break;
            case StateMgr.State.Shop_Gold: yield return StartCoroutine(Cor_SetState_Shop_Gold()); break;
            case StateMgr.State.Shop_Seed: yield return StartCoroutine(Cor_SetState_Shop_Seed()); break;
            case StateMgr.State.Gift_Star: yield return StartCoroutine(Cor_SetState_Gift_Star()); break;
            case StateMgr.State.Gift_Gold: yield return StartCoroutine(Cor_SetState_Gift_Gold()); break;
            case StateMgr.State.Gift_Seed: yield return StartCoroutine(Cor_SetState_Gift_Seed()); break;
            case StateMgr.State.Gift_Send: yield return StartCoroutine(Cor_SetState_Gift_Send()); break;
            case StateMgr.State.Gift_Request: yield return StartCoroutine(Cor_SetState_Gift_Request()); break;
            case StateMgr.State.Challenge: yield return StartCoroutine(Cor_SetState_Challenge()); break;
            case StateMgr.State.EntireRank: yield return StartCoroutine(Cor_SetState_EntireRank()); break;
            case StateMgr.State.Option: yield return StartCoroutine(Cor_SetState_Option()); break;
            case StateMgr.State.Invite: yield return StartCoroutine(Cor_SetState_Invite()); break;
            case StateMgr.State.Message: yield return StartCoroutine(Cor_SetState_Message()); break;
            case StateMgr.State.VS_Start: yield return StartCoroutine(Cor_SetState_VS_Start()); break;
            case StateMgr.State.Result: yield return StartCoroutine(Cor_SetState_Result()); break;
            case StateMgr.State.LevelUp: yield return StartCoroutine(Cor_SetState_LevelUp()); break;
            case StateMgr.State.RankUp: yield return StartCoroutine(Cor_SetState_RankUp()); break;
            // An unlisted state does nothing, but the flag is still set and cleared.
            default: break;
        }

        this.isSetStateWorking = false;
    }

    
    IEnumerator Cor_SetState_Tutorial()
    {
        // Entering the tutorial discards the whole state stack, so BeforeState reads None
        // afterwards.
        StateList.Clear();
        StateList.Add(StateMgr.State.Tutorial);

        string name = "ui_tutorial";
        // Each UI is loaded through UIBaseEx.Init and then fetched from uiRoot_ under the same
        // name.
        go_.Add<UIBaseEx>().Init(name);
        uiTutorialXML_ = uiRoot_.Get(name);
        goTutorial = new GameObjectTutorial(uiTutorialXML_);

        name = "ui_lobby";
        go_.Add<UIBaseEx>().Init(name);
        uiLobbyXML_ = uiRoot_.Get(name);
        goLobby = new GameObjectLobby(uiLobbyXML_);

        // The heart display and lobby intro run to completion before the tutorial overlay starts.
        yield return StartCoroutine(Cor_LobbyGroup_Heart_Init());

        yield return StartCoroutine(Tween_Lobby_In());

        float tweenTime = 2.0f;
        TweenAlpha.Begin(goTutorial.angelPanel, tweenTime, 1.0f);
        TweenScale.Begin(goTutorial.angel, tweenTime, new Vector3(0.7f, 0.7f, 0.7f));
        TweenPosition.Begin(goTutorial.angel, tweenTime, new Vector3(-166, 100));

        yield return new WaitForSeconds(tweenTime);
        tweenTime = 1.0f;
        TweenAlpha.Begin(goTutorial.balloonR, tweenTime, 1.0f);
        TweenAlpha.Begin(goTutorial.descR, tweenTime, 1.0f);

        yield return new WaitForSeconds(tweenTime);

        // Each pause polls goTutorial.wait every 0.2 s until it reaches the target of 1 or 2. The
        // loop never changes it, so it must be raised elsewhere.
        goTutorial.wait = 0;
        while (goTutorial.wait < 1)
        {
            yield return new WaitForSeconds(0.2f);
        }
        btnClickSound();
        // This tween is kept and replayed with Toggle, which reverses its direction. Successive
        // Toggle calls fade the angel panel in and out for each speech step.
        TweenAlpha tweenAlpha = TweenAlpha.Begin(goTutorial.angelPanel, tweenTime, 0.0f);
        
        yield return new WaitForSeconds(tweenTime);

        tweenTime = 0.5f;
        // The cover stays almost transparent, while coverT and coverB change height to frame the
        // region being explained.
        TweenAlpha.Begin(goTutorial.cover, tweenTime, 0.01f);
        TweenHeight.Begin(goTutorial.coverT.Get<UISprite>(), tweenTime, 170);
        TweenHeight.Begin(goTutorial.coverB.Get<UISprite>(), tweenTime, 310);

        yield return new WaitForSeconds(tweenTime);

        // 안젤 왼쪽으로
        goTutorial.angel.transform.localPosition = new Vector3(166, -350);
        goTutorial.angel.Get<UISprite>().spriteName = "Tuto_IMG_Angel_2";
        goTutorial.balloonR.SetActive(false);
        goTutorial.balloonL.SetActive(true);
        tweenTime = 1.0f;
        // The first Toggle after the fade-out brings the panel back in, showing the left-hand
        // balloon.
        tweenAlpha.Toggle();

        yield return new WaitForSeconds(tweenTime);

        goTutorial.wait = 0;
        while (goTutorial.wait < 1)
        {
            yield return new WaitForSeconds(0.2f);
        }
        btnClickSound();
        tweenAlpha.Toggle();

        yield return new WaitForSeconds(tweenTime);

        goTutorial.angel.transform.localPosition = new Vector3(-166, -100);
        goTutorial.angel.Get<UISprite>().spriteName = "Tuto_IMG_Angel_1";
        goTutorial.balloonR.SetActive(true);
        goTutorial.descR.Get<UILabel>().text = Table.GetText(3000002, "그리고 다음! 아이템샵으로 이동을 해볼게요.");
        goTutorial.balloonL.SetActive(false);

        goTutorial.touch.SetActive(true);
        Vector3 vec3 = goTutorial.touch.transform.localPosition;
        vec3.y += 10;
        // The touch hint bobs 10 units up and down in a loop to point at the button to press.
        TweenPosition tweenPosition = TweenPosition.Begin(goTutorial.touch, 0.5f, vec3);
        tweenPosition.style = UITweener.Style.Loop;
        tweenTime = 0.5f;
        TweenHeight.Begin(goTutorial.coverT.Get<UISprite>(), tweenTime, 608);
        TweenHeight.Begin(goTutorial.coverB.Get<UISprite>(), tweenTime, 144);

        yield return new WaitForSeconds(tweenTime);

        tweenTime = 1.0f;
        tweenAlpha.Toggle();

        yield return new WaitForSeconds(tweenTime);

        goTutorial.wait = 0;
        while (goTutorial.wait < 2)
        {
            yield return new WaitForSeconds(0.2f);
        }
        btnClickSound();
        tweenAlpha.Toggle();

        yield return new WaitForSeconds(tweenTime);
        
        // 시드상점버튼이랑 로비버튼 왼쪽으로 튕기기
        StartCoroutine(Tween_Out_Left(goLobby.Seed));
        // The seed shop slides out at the same time, but only the lobby slide is awaited before
        // the next step.
        yield return StartCoroutine(Tween_Out_Left(goLobby.lobby));

        // 스크립트 시작과 동시에 샵 재료 업데이트
        StartCoroutine(Cor_ItemShop_Set());

        // 샵 누르기
        // 안젤 왼쪽으로
        goTutorial.angel.transform.localPosition = new Vector3(166, -350);
        goTutorial.angel.Get<UISprite>().spriteName = "Tuto_IMG_Angel_2";
        goTutorial.balloonR.SetActive(false);
        goTutorial.balloonL.SetActive(true);
        goTutorial.descL.Get<UILabel>().text = Table.GetText(3000003, "여기가 아이템샵이에요. 이곳에서는 게임에 필요한 다양한 아이템들을 구입 할 수 있답니다.");
        goTutorial.touch.SetActive(false);
        tweenTime = 0.5f;
        TweenHeight.Begin(goTutorial.coverT.Get<UISprite>(), tweenTime, 188);
        TweenHeight.Begin(goTutorial.coverB.Get<UISprite>(), tweenTime, 380);

        yield return new WaitForSeconds(tweenTime);

        tweenTime = 1.0f;
        tweenAlpha.Toggle();

        yield return new WaitForSeconds(tweenTime);

        goTutorial.wait = 0;
        while (goTutorial.wait < 1)
        {
            yield return new WaitForSeconds(0.2f);
        }
        btnClickSound();
        tweenAlpha.Toggle();

        yield return new WaitForSeconds(tweenTime);
        // 게임규칙으로
        goTutorial.angel.transform.localPosition = new Vector3(166, -100);
        goTutorial.descL.Get<UILabel>().text = Table.GetText(3000004, "이번에는 게임규칙을 알려 드려야 하는데 아쉽게도 저는 여기까지입니다.하지만 걱정 마세요. 데비가 성격은 나쁘지만 설명은 잘 해줄 거에요.");
        goTutorial.touch.transform.localPosition = new Vector3(0, -170);
        goTutorial.touch.SetActive(true);
        vec3 = goTutorial.touch.transform.localPosition;
        vec3.y += 10;
        tweenPosition = TweenPosition.Begin(goTutorial.touch, 0.5f, vec3);
        tweenPosition.style = UITweener.Style.Loop;
        tweenTime = 0.5f;
        TweenHeight.Begin(goTutorial.coverT.Get<UISprite>(), tweenTime, 610);
        TweenHeight.Begin(goTutorial.coverB.Get<UISprite>(), tweenTime, 140);

        yield return new WaitForSeconds(tweenTime);

        tweenTime = 1.0f;
        tweenAlpha.Toggle();

        yield return new WaitForSeconds(tweenTime);

        goTutorial.wait = 0;
        while (goTutorial.wait < 2)
        {
            yield return new WaitForSeconds(0.2f);
        }
        btnClickSound();
        tweenAlpha.Toggle();

        yield return new WaitForSeconds(tweenTime);

        tweenTime = 0.2f;
        // The covers collapse to height 1, clearing the framing, and the Loading popup is raised
        // without waiting for that tween.
        TweenHeight.Begin(goTutorial.coverT.Get<UISprite>(), tweenTime, 1);
        TweenHeight.Begin(goTutorial.coverB.Get<UISprite>(), tweenTime, 1);
        
        SetPopup(StateMgr.Popup.Loading);
    }
}
