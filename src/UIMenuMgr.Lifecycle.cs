/*
 * Drives the menu scene's UI as a state machine: Start registers this manager, resets static item
 * grids and hands Cor_MenuInit to Cor_Loop. Cor_Loop runs whatever coroutine is stored in
 * delState_, and each routine moves the flow on by storing its successor there. StateList records
 * the stack of open screens, and Update's Escape handling, the Cor_SetState_* routines and the
 * shop helpers push, pop or replace entries in it. Per-user flags in Settings, keyed by the game
 * ID, carry a finished game's result and pending item use across scene loads.
 * Cor_Menu_SetNext_Network reads them and sends the server requests strictly one after another.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public partial class UIMenuMgr : UIMgrBase
{

    #region STATE

    /*************************************************************
     *  MESSAGE_SET
     *
     */
    private IEnumerator Cor_SetState_Message()
    {
        // Slides the current screen out before the message panel appears: Lobby and Challenge
        // leave to the left, ItemShop to the right. Only the last tween is awaited, so the top bar
        // and the Seed panel run alongside it.
        switch(State)
        {
            case StateMgr.State.Lobby:
                StartCoroutine(Tween_Menu_Top_Out());
                StartCoroutine(Tween_Out_Left(goLobby.Seed));
                yield return StartCoroutine(Tween_Out_Left(goLobby.lobby));
                break;
            case StateMgr.State.ItemShop:
                StartCoroutine(Tween_Menu_Top_Out());
                StartCoroutine(Tween_Out_Right(goLobby.Seed));
                yield return StartCoroutine(Tween_Out_Right(goLobby.itemShop));
                break;
            case StateMgr.State.Challenge:
                StartCoroutine(Tween_Menu_Top_Out());
                StartCoroutine(Tween_Out_Left(goLobby.Seed));
                yield return StartCoroutine(Tween_Out_Left(goLobby.challenge));
                break;
        }

        // Switches on State again, after the tweens, to decide how the message panel itself is
        // brought in.
        switch(State)
        {
            case StateMgr.State.Lobby:
            case StateMgr.State.Challenge:
                {
                    if(State == StateMgr.State.Challenge)
                    {
                        // BGM
                        SoundMgr.Play(SoundMgr.Type.BGM, "SND_BGM_MENU", -2);
                    }

                    // From Lobby or Challenge the panel is filled and shown by Cor_Message_Set,
                    // which Cor_Loop picks up on its next pass.
                    delState_ = Cor_Message_Set;
                }
                break;
            case StateMgr.State.ItemShop:
                {
                    // From the item shop the panel slides in here instead. The shop entry and any
                    // earlier Message entry are then removed, so the Message added below replaces
                    // the shop screen rather than stacking on it.
                    yield return StartCoroutine(Tween_In_Left(goLobby.message));
                    StateList.Remove(State);
                    StateList.Remove(StateMgr.State.Message);
                }
                break;
        }

        // Runs in every case, including states the switches do not handle, so Message always ends
        // up as the newest entry.
        StateList.Add(StateMgr.State.Message);
    }


    /*************************************************************
     *  VS_START
     *
     */
    private IEnumerator Cor_SetState_VS_Start()
    {
        // BGM
        SoundMgr.Play(SoundMgr.Type.BGM, "SND_BGM_VSRESULT", -2);
        // The left side of the VS banner is the local player (photo by login ID, class name by
        // game ID). The right side is the requested opponent from gameStartREQ.
        Database.Inst.CreatePhoto(goLobby.vsStart.Get<UISprite>("left"),  Database.userInfo.LoginID, true);
        goLobby.vsStart.Get<UILabel>("left/Label").text = Database.buddyList.GetClassName(Database.userInfo.ullGameID);

        Database.Inst.CreatePhoto(goLobby.vsStart.Get<UISprite>("right"), Database.Inst.gameStartREQ.ullReqGameID, true);
        // An opponent in the buddy list is labelled with a class name. A stranger falls back to
        // the nickname sent in the request.
        if(Database.buddyList.IsExistByGID(Database.Inst.gameStartREQ.ullReqGameID))
        {
            goLobby.vsStart.Get<UILabel>("right/Label").text = Database.buddyList.GetClassName(Database.Inst.gameStartREQ.ullReqGameID);
        }
        else
        {
            goLobby.vsStart.Get<UILabel>("right/Label").text = Database.Inst.gameStartREQ.szReqNickName;
        }

        // N0 adds group separators and no decimals, so a reward of 1500 shows as "+1,500" in a
        // culture that uses commas.
        goLobby.vsStart.Get<UILabel>("reward/gold").text    = string.Format("+{0:N0}", Database.userInfo.usWinRewardGold);
        goLobby.vsStart.Get<UILabel>("reward/trophy").text  = string.Format("+{0:N0}", Database.userInfo.usWinRewardTrophy);

        UIPopupMgr.Cover_On();
        goLobby.vsStart.SetActive(true);

        // The banner stays on screen for two seconds before the loading popup takes over.
        yield return new WaitForSeconds(2.0f);

        // SetPopup_Loading picks the network or offline loading routine, and the popup is recorded
        // in PopupList.
        SetPopup(StateMgr.Popup.Loading);
    }


    /*************************************************************
     *  RESULT
     *
     */
    private IEnumerator Cor_SetState_Result()
    {
        // The result UI is built only when no screen is open yet, that is, when the scene starts
        // straight on the result. Later pushes just add the state.
        if(StateList.Count == 0)
        {
            delState_ = Cor_ResultInit;
        }

        StateList.Add(StateMgr.State.Result);
        yield break;
    }


    /*************************************************************
     *  LEVEL_UP
     *
     */
    private IEnumerator Cor_SetState_LevelUp()
    {
        // Level-up content is filled only when arriving from the result screen. From any other
        // state only the state entry is pushed.
        if(State == StateMgr.State.Result)
        {
            delState_ = Cor_LevelUp_Set;
        }

        StateList.Add(StateMgr.State.LevelUp);
        yield break;
    }


    /*************************************************************
     *  RANK_UP
     *
     */
    private IEnumerator Cor_SetState_RankUp()
    {
        // Coming from the level-up panel, that panel is hidden first so the rank-up content does
        // not sit on top of it.
        if(State == StateMgr.State.LevelUp)
        {
            goResult.levelUp.SetActive(false);
        }

        // Rank-up content is filled only from Result or LevelUp. RankUp is still pushed for every
        // state.
        switch(State)
        {
            case StateMgr.State.Result:
            case StateMgr.State.LevelUp:
                delState_ = Cor_RankUp_Set;
                break;
        }

        StateList.Add(StateMgr.State.RankUp);
        yield break;
    }


    /*************************************************************
     *  LOADING
     *
     */
    public void SetPopup(StateMgr.Popup popup)
    {
        // Only Loading has work to do. None and any other value are still appended to PopupList
        // below.
        switch(popup)
        {
            case StateMgr.Popup.None:
                break;
            case StateMgr.Popup.Loading:
                SetPopup_Loading();
                break;
        }

        PopupList.Add(popup);
    }

    public void SetPopup_Loading()
    {
        /*
         *  오프라인 상태
         */
        if(Database.userInfo.ucTutorial == 2)
        {
            // With ucTutorial at 2 the offline loading routine is chosen without writing the saved
            // flag.
            delState_ = Cor_Loading_OffLine;
        }
        else
        {
            // Sets the per-user "<gameID>_Saved" flag and flushes it to storage. When the menu
            // loads again, Cor_Menu_SetNext_Network sees this flag and fetches and shows the
            // game's result.
            ulong userID = Database.userInfo.ullGameID;
            Settings.SetBool(userID + "_Saved", true);
            Settings.Flush();

            /*
             *  온라인 상태
             */
            if(Network.isNetwork)
            {
                // Cor_Loop runs the loading routine after the current one finishes, because only
                // the delegate is set here.
                delState_ = Cor_Loading_Network;
            }
            /*
             *  오프라인 상태
             */
            else
            {
                delState_ = Cor_Loading_OffLine;
            }
        }
    }
    #endregion


    /////////////////////////////////////////////////////////////////////////////////
    [System.Diagnostics.Conditional("USE_LOG")]
    void PrintState()
    {
        // Builds one line listing StateList from oldest to newest, separated by spaces. Because of
        // the Conditional attribute, calls to this method are dropped from builds that do not
        // define USE_LOG.
        string line = string.Empty;

        foreach(var state in StateList)
        {
            line += state.ToString () + " ";
        }
        Debug.Log (line);
    }

    /////////////////////////////////////////////////////////////////////////////////
    void AddShopState(StateMgr.State state, bool print = false)
    {
        // Only the three shop tabs are accepted. Any other state leaves StateList untouched.
        if(state != StateMgr.State.Shop_Star &&
           state != StateMgr.State.Shop_Gold &&
           state != StateMgr.State.Shop_Seed)
        {
            return;
        }

        // Scans backwards, removing earlier shop tab entries so the new tab replaces them. For
        // example, [Lobby, ItemShop, Shop_Gold] with Shop_Star becomes [Lobby, ItemShop,
        // Shop_Star].
        for(int j=StateList.Count-1; j>-1; j--)
        {
            switch(StateList[j])
            {
            case StateMgr.State.Shop_Star: case StateMgr.State.Shop_Gold: case StateMgr.State.Shop_Seed:
                StateList.Remove(StateList[j]);
                break;
            }
        }

        StateList.Add(state);
    }
    void AddGiftShopState(StateMgr.State state, bool print = false)
    {
        // Same replace-the-tab rule as AddShopState, applied to the three gift tabs.
        if(state != StateMgr.State.Gift_Star &&
           state != StateMgr.State.Gift_Gold &&
           state != StateMgr.State.Gift_Seed)
        {
            return;
        }

        for(int j=StateList.Count-1; j>-1; j--)
        {
            switch(StateList[j])
            {
            case StateMgr.State.Gift_Star: case StateMgr.State.Gift_Gold: case StateMgr.State.Gift_Seed:
                StateList.Remove(StateList[j]);
                break;
            }
        }

        StateList.Add(state);
    }

    // 동물
    void CreateAnimal(GameObject popup, byte ucLevel)
    {
        // Levels without an entry in the experience table leave the popup unchanged.
        Dictionary<ushort, ExpInfo> mapExpInfo = Table.GetExpInfoByLevel();
        if(!mapExpInfo.ContainsKey(ucLevel))    return;

        // Removes an earlier model, which carries the name "animal" set below, so repeated calls
        // do not pile up models.
        if(popup.Get("animal")) { Destroy(popup.Get("animal")); }

        // 동물 정보
        string animalName   = mapExpInfo[ucLevel].Name;
        float animalScale   = mapExpInfo[ucLevel].Scale;

        // 코드를 이용해서 몬스터 로드
        GameObject go = Instantiate(Resources.Load("Monster/" + animalName)) as GameObject;
        // The fixed name is what the lookup above and later calls use to find this model.
        go.name = "animal";
        // Moves the model and all its children onto the NGUI layer so the UI camera renders it
        // inside the popup.
        go.layer = LayerMask.NameToLayer("NGUI");
        NGUITools.SetChildLayer(go.transform, go.layer);

        // 기본 정보
        Transform goTF = go.transform;
        goTF.parent = popup.transform;
        goTF.localPosition = new Vector3(-110f, 110f, -120f);

        // 각도
        if(ucLevel < 31)
        {
            // Levels 1 to 30 face straight at the camera (180 degrees). Level 31 and up are turned
            // to 200 degrees.
            goTF.localEulerAngles = new Vector3( 0.0f, 180f, 0.0f );
        }
        else
        {
            goTF.localEulerAngles = new Vector3( 0.0f, 200f, 0.0f );
        }
        // The table scale multiplies a base of 100 UI units, so a Scale of 1.5 gives 150.
        goTF.localScale = Vector3.one * 100f * animalScale;
        go.animation.playAutomatically  = false;
        // Automatic playback is turned off first so only the "<Name>_Pick" clip plays.
        go.animation.Play(animalName + "_Pick");

        // 회전 조절
        UIRotate ctrl = popup.Get<UIRotate>("animalControl");
        // When the popup has an "animalControl" child, the new model becomes its rotation target.
        if(ctrl)
        {
            ctrl.target_ = goTF;
        }
    }

    public void UpdateGiftSendDesc(bool selected, Database.Buddy buddy)
    {
        if(selected)
        {
            // Selecting counts up and records the buddy by friend GID. The dictionary check keeps
            // a GID from being added twice.
            giftSendBuddyCount_++;

            if(!giftBuddyList_.ContainsKey(buddy.ullFriendGID))
            {
                giftBuddyList_.Add(buddy.ullFriendGID, buddy);
            }
        }
        else
        {
            giftSendBuddyCount_--;

            if(giftBuddyList_.ContainsKey(buddy.ullFriendGID))
            {
                giftBuddyList_.Remove(buddy.ullFriendGID);
            }
        }
        // Clamps the count to the range from 0 to one less than the buddy list size before it is
        // displayed and priced.
        giftSendBuddyCount_ = Mathf.Max(giftSendBuddyCount_, 0);
        giftSendBuddyCount_ = Mathf.Min(giftSendBuddyCount_, Database.buddyList.list.Count - 1);

        goLobby.giftSendDesc.Get<UILabel>("02_equation/multiply/count").text = giftSendBuddyCount_.ToString();

        uint uiSpentCash = 0;
        // Star gifts are priced with Price_Cash, while gold and seed gifts use Price_Star, each
        // times the count. For example, 3 buddies at Price_Star 5 show "15".
        switch(giftSendType_)
        {
            case StateMgr.State.Gift_Star:
                uiSpentCash = giftInfo_.Price_Cash * (uint)giftSendBuddyCount_;
                break;
            case StateMgr.State.Gift_Gold: case StateMgr.State.Gift_Seed:
                uiSpentCash = giftInfo_.Price_Star * (uint)giftSendBuddyCount_;
                break;
        }
        goLobby.giftSendDesc.Get<UILabel>("03_result/total").text = string.Format("{0:N0}", uiSpentCash);
    }


    /////////////////////////////////////////////////////////////////////////////////
    private IEnumerator UI_Reposition(GameObject go, float delay = 0.0f)
    {
        // With the default delay of 0, this still waits until the next frame before repositioning.
        yield return new WaitForSeconds(delay);

        // A UIGrid takes precedence. The UITable is used only when the object has no grid.
        if(go.Get<UIGrid>())
        {
            go.Get<UIGrid>().Reposition();
        }
        else if(go.Get<UITable>())
        {
            go.Get<UITable>().Reposition();
        }
    }

    private IEnumerator Tween_Menu_Top_In()
    {
        // Returns the animation enumerator without starting it, so callers must pass it to
        // StartCoroutine. Tween_Menu_Top_Out below works the same way.
        return AniMgr.Play(goMenu.top, "Frame_2_open");
    }

    private IEnumerator Tween_Menu_Top_Out()
    {
        return AniMgr.Play(goMenu.top, "Frame_3_close");
    }

    private IEnumerator Tween_Lobby_In()
    {
        // The first call only clears the flag and skips the slide-in. Every later call animates
        // the start button and the lobby panel.
        if(Tween_Lobby_In_first)
        {
            Tween_Lobby_In_first = false;
            yield break;
        }

        StartCoroutine(Tween_Btn_In(goLobby.lobby.Get("btnStart")));
        yield return StartCoroutine(Tween_In_Left(goLobby.lobby));
    }


    /////////////////////////////////////////////////////////////////////////////////
    private void Awake()
    {
        // Keeps the screen from dimming while the menu is open and asks for up to 100 frames per
        // second.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Application.targetFrameRate = 100;

        // go_ and uiRoot_ are cached here because Cor_MenuInit and Cor_ResultInit build their UI
        // under them.
        go_ = gameObject;
        uiRoot_ = go_.Get("UI Root (2D)");
    }

    void OnEnable()
    {
    }

    void OnDisable()
    {
    }

    private IEnumerator Start()
    {
        /*
         *  카메라 처리
         */
        Camera cam3D = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        // Both cameras are found by tag and layer, then fitted with the Util adjust helpers before
        // any UI is built.
        Camera cam2D = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("NGUI"));
        Util.AdjustCamera3D(cam3D, 0.6f, 2.8f);
        Util.AdjustCamera2D(cam2D, 0.6f);

        // 초기화
        SceneMgr.menu.Mgr = this;
        // Registers this instance with SceneMgr and starts with a fresh StateMgr.
        stateMgr_ = new StateMgr ();

        // login으로 돌아갈 시에...
        LobbyUser.dicRank_ = null;
        // Static grid and rank references are cleared so objects from an earlier visit to the menu
        // scene are not reused.
        ShopItem.grid_ = null;
        MessageItem.gridMessage_   = null;
        MessageItem.gridChallenge_ = null;
        GiftShopBuddyItem.grid_ = null;
        GiftShopRequestBuddyItem.grid_ = null;

        // Cor_Loop runs Cor_MenuInit first, and each routine after that chains the next one
        // through delState_.
        delState_ = Cor_MenuInit;
        StartCoroutine(Cor_Loop());
        yield break;
    }

    private void Update()
    {
        // Back handling depends on the current screen. Any state not listed here ignores Escape.
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            switch(State)
            {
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
                    if(!UIPopupMgr.CloseOpened())
                    {
                        // An open popup is closed first. Only when none was open does the screen
                        // return to BeforeState.
                        StartCoroutine(Cor_SetState(BeforeState));
                    }
                    return;
                case StateMgr.State.None:
                case StateMgr.State.Lobby:
                    btnCancelSound();
                    if(!UIPopupMgr.CloseOpened())
                    {
                        // From the lobby, or when no screen is open, Escape asks whether to quit
                        // the app.
                        StartCoroutine(IsExitApplication());
                    }
                    return;
                case StateMgr.State.Result:
                case StateMgr.State.LevelUp:
                    btnCancelSound();
                    if(!UIPopupMgr.CloseOpened())
                    {
                        StartCoroutine(onGoLobby());
                    }
                    return;
                case StateMgr.State.Tutorial:
                    // During the tutorial Escape plays no sound and only sets the tutorial's wait
                    // field to 2.
                    goTutorial.wait = 2;
                    return;
            }
        }
    }

    private IEnumerator Cor_Loop()
    {
        // Runs for the whole life of the component as the single place where state routines
        // execute, one at a time.
        while(true)
        {
            // Remembers which routine is running, then waits for it to finish.
            if(delState_ != null)
            {
                delStateLoop_ = delState_;
                yield return StartCoroutine(delState_());
            }
            // If the routine did not store a different successor, the slot is cleared. If it did,
            // as Cor_MenuInit storing Cor_MenuSet does, the successor runs on the next pass
            // without the 0.1 s wait. A routine that stores itself is therefore not run again.
            if(delStateLoop_ == delState_)
            {
                delState_ = null;
            }

            // When idle, the loop polls every 0.1 s for a newly set delState_.
            if(delState_ == null)
            {
                yield return new WaitForSeconds(0.1f);
            }
        }
    }


    /*************************************************************
     *  MENU
     *
     */
    private IEnumerator Cor_MenuInit()
    {
        SoundMgr.Inst.SetPitch(SoundMgr.Type.BGM, 1f);

        // Builds the "ui_menu" layout through UIBaseEx, then looks it up under the UI root and
        // wraps it in GameObjectMenu.
        string name = "ui_menu";
        go_.Add<UIBaseEx>().Init(name, null);
        uiMenuXML_ = uiRoot_.Get(name);
        goMenu = new GameObjectMenu(uiMenuXML_);

        delState_ = Cor_MenuSet;
        yield break;
    }

    private IEnumerator Cor_MenuSet()
    {
        // The top-bar refresh and its open tween run without being awaited.
        StartCoroutine(Cor_Menu_SetTop());
        StartCoroutine(Tween_Menu_Top_In());

        // Online, the network routine sets SceneMgr.menu.state before the switch reads it.
        // Offline, the switch uses whatever state is already there.
        if(Network.isNetwork)
        {
            yield return StartCoroutine(Cor_Menu_SetNext_Network());
        }

        // Tutorial and Result open those screens. Any other state starts the menu music and goes
        // to the lobby.
        switch(SceneMgr.menu.state)
        {
            case SceneMgr.Menu.State.Tutorial:
                yield return StartCoroutine(Cor_SetState(StateMgr.State.Tutorial));
                break;
            case SceneMgr.Menu.State.Result:
                yield return StartCoroutine(Cor_SetState(StateMgr.State.Result));
                break;
            default:
                // BGM
                SoundMgr.Play(SoundMgr.Type.BGM, "SND_BGM_MENU", -2);
                yield return StartCoroutine(Cor_SetState(StateMgr.State.Lobby));
                break;
        }
    }

    private IEnumerator Cor_Menu_SetTop()
    {
        Database.USERInfo userInfo = Database.userInfo;
        // Assigns each value to itself. This has an effect only through the setters of these
        // properties.
        userInfo.Gold  = userInfo.Gold;
        userInfo.Cash  = userInfo.Cash;
        userInfo.Level = userInfo.Level;
        userInfo.Exp   = userInfo.Exp;
        yield break;
    }

    private IEnumerator Cor_Menu_SetNext_Network()
    {
        bool bResult = false;
        ulong id = Database.userInfo.ullGameID;

        // Decides whether to open on a result screen. Tutorial 0 goes to the tutorial, tutorial 2
        // is reset to 1 with its bomb count cleared, a result already in memory or the "_Saved"
        // flag leads to the result screen, and anything else goes to the lobby.
        if(Database.userInfo.ucTutorial == 0)
        {
            bResult = false;
        }
        else if(Database.userInfo.ucTutorial == 2)
        {
            Database.userInfo.ucTutorial = 1;
            Settings.SetInt(id + "_bomb", 0);
            Settings.Flush();
            bResult = false;
        }
        else if(Database.result.isSet)
        {
            // A result already held in Database.result is shown without fetching it again.
            bResult = true;
        }
        else if(Settings.GetBool(id + "_Saved", false))
        {
            // The saved flag means a game ended without its result being shown, so the result is
            // fetched through GameManager first.
            GameManager.GetResult();
            bResult = true;
        }
        else
        {
            bResult = false;
        }

        if(bResult)
        {
            SceneMgr.menu.state = SceneMgr.Menu.State.Result;
            WaitForSeconds wait = new WaitForSeconds(0.1f);

            // 현재 순위
            int rankCurrent = 1;
            // The rank is the 1-based position of the player's GID in the buddy list. For [A,
            // player, B] it is 2. If the player is absent, it is the list size plus 1.
            foreach(var buddy in Database.buddyList.list)
            {
                if(buddy.ullFriendGID == Network.Inst.GameID)
                {
                    break;
                }
                rankCurrent++;
            }
            Database.userInfo.rankCurrent = rankCurrent;

            // 폭탄 사용
            int bomb = Settings.GetInt(id + "_bomb", 0);
            // A stored bomb count is reset to 0 and flushed before the item-use request is sent
            // for that many of item 10000.
            if(bomb > 0)
            {
                Settings.SetInt(id + "_bomb", 0);
                Settings.Flush();

                USERItemUseREQ.Item item = new USERItemUseREQ.Item();
                item.uiItemID    = 10000;
                item.uiItemValue = (uint)bomb;

                List<USERItemUseREQ.Item> useitems = new List<USERItemUseREQ.Item>();
                useitems.Add(item);

                SendUSERItemUseREQ(useitems);
                // Each wait like this polls every 0.1 s until iResult_ leaves 0, so the requests
                // go out one after another in this order.
                while(iResult_ == 0)
                {
                    yield return wait;
                }
            }

            // The "_add10" flag is cleared before buying one of item 10008, using its gold and
            // star prices from the shop table.
            bool add10 = Settings.GetBool(id + "_add10", false);
            if(add10)
            {
                Settings.SetBool(id + "_add10", false);
                Settings.Flush();

                SHOPItemBuyREQ.Item item = new SHOPItemBuyREQ.Item();
                item.uiItemID    = 10008;
                item.uiItemValue = 1;
                item.uiSpentGold = Table.GetShopItemInfoByID()[item.uiItemID].Price_Gold;
                item.uiSpentCash = Table.GetShopItemInfoByID()[item.uiItemID].Price_Star;

                List<SHOPItemBuyREQ.Item> buyitems = new List<SHOPItemBuyREQ.Item>();
                buyitems.Add(item);

                SendSHOPItemBuyREQ(buyitems);
                // Unlike the other waits, this one waits for iResult_ to leave -1, not 0.
                while(iResult_ == -1)
                {
                    yield return wait;
                }
            }

            // Game-stop, user-info, item-list and buddy-list requests follow in turn, each waited
            // on before the next, so the buddy list is up to date before the new rank is counted.
            SendUSERGameStopREQ();
            while(iResult_ == 0)
            {
                yield return wait;
            }

            SendUSERInfoREQ();
            while(iResult_ == 0)
            {
                yield return wait;
            }

            SendUSERItemListREQ();
            while(iResult_ == 0)
            {
                yield return wait;
            }

            SendMSNGBuddyListREQ();
            while(iResult_ == 0)
            {
                yield return wait;
            }

            // 새 순위
            int rankNew = 1;
            // The new rank is counted the same way as the current one, on the refreshed list.
            foreach(var buddy in Database.buddyList.list)
            {
                if(buddy.ullFriendGID == Network.Inst.GameID)
                {
                    break;
                }
                rankNew++;
            }
            Database.userInfo.rankNew = rankNew;

            // 다음 순위 친구
            rankNew = 1;
            // Stores the GID of the entry just after the player. For example, with rankNew 2 the
            // counter reaches 3 at the third entry. If the player is last, nextRankGID is not
            // changed.
            foreach(var buddy in Database.buddyList.list)
            {
                if(Database.userInfo.rankNew + 1 == rankNew)
                {
                    Database.userInfo.nextRankGID = buddy.ullFriendGID;
                    break;
                }
                rankNew++;
            }

            // The rank list is processed before the message and challenge lists are requested.
            yield return StartCoroutine(Database.Inst.ProcessRankList());

            SendMSNGMessageListREQ();
            while(iResult_ == 0)
            {
                yield return wait;
            }

            SendMSNGChallengeListREQ();
            while(iResult_ == 0)
            {
                yield return wait;
            }

            // The remaining-time request is sent without waiting for its reply.
            Network.Inst.SendMSNGRemainTimeREQ();
        }
        else if(Database.userInfo.ucTutorial == 0)
        {
            SceneMgr.menu.state = SceneMgr.Menu.State.Tutorial;
        }
        else
        {
            SceneMgr.menu.state = SceneMgr.Menu.State.Lobby;
        }

        // Runs on every path, so the in-memory result is cleared once it has been handled here.
        GameManager.ClearResult();
    }


    /*************************************************************
     *  RESULT
     *
     */
    private IEnumerator Cor_ResultInit()
    {
        // Builds the "ui_result" layout the same way the menu layout is built in Cor_MenuInit.
        string name = "ui_result";
        go_.Add<UIBaseEx>().Init(name, null);
        uiResultXML_ = uiRoot_.Get(name);
        goResult = new GameObjectResult(uiResultXML_);

        // Each button sends the named message to this game object. The wait, win and lose panels
        // share the end and retry handlers.
        Create_button(goResult.rankUp.Get("btnClose"),     gameObject, "onGoLobby");
        Create_button(goResult.rankUp.Get("btnBoast"),     gameObject, "onBoast");
        Create_button(goResult.vsWait.Get("btnClose"),     gameObject, "onResultChallengeEnd");
        Create_button(goResult.vsWait.Get("btnRetry"),     gameObject, "onResultChallengeRetry");
        Create_button(goResult.vsWin.Get("btnEnd"),        gameObject, "onResultChallengeEnd");
        Create_button(goResult.vsLose.Get("btnEnd"),       gameObject, "onResultChallengeEnd");
        Create_button(goResult.vsLose.Get("btnRetry"),     gameObject, "onResultChallengeRetry");
        Create_button(goResult.popupBoast.Get("btnClose"), gameObject, "onBack_g_popup");

        // Game type 0 is a normal game. Any other type hides the score panel and shows a challenge
        // result.
        if(Database.result.res.ucGameType == 0)
        {
            delState_ = Cor_ResultSet;
        }
        else
        {
            goResult.resultPos.SetActive(false);
            delState_ = Cor_ChallengeResultSet;
        }
        yield break;
    }

    private IEnumerator Cor_ResultSet()
    {
        bool bestScore = false;
        Database.Result   dbr = Database.result;
        Database.USERInfo dbu = Database.userInfo;

        uint finalScore;
        uint LvBonus;
        uint LvPer;
        uint gold;
        uint exp;
        uint combo;
        uint clear;

        // Online, every figure comes from the server response, and the level bonus is the final
        // score minus the raw score.
        if(Network.isNetwork)
        {
            finalScore = dbr.res.uiFinalScore;
            LvBonus    = dbr.res.uiFinalScore - dbr.res.uiGetScore;
            LvPer      = dbr.res.uiLevelScore;
            gold       = dbr.res.uiFinalGold;
            exp        = dbr.res.uiExp;
            combo      = dbr.res.uiCombo;
            clear      = dbr.uiClear;
        }
        else
        {
            // Offline, the raw score is shown as the final score, and the bonus is computed with
            // integer division. For example, 12000 at level 7 gives a bonus of 840, shown as
            // "(7.0%)".
            finalScore = dbr.req.uiGetScore;
            LvBonus    = dbr.req.uiGetScore * dbu.Level / 100;
            LvPer      = dbu.Level;
            gold       = dbr.req.usGetGold;
            exp        = dbr.req.uiExp;
            combo      = dbr.req.uiCombo;
            clear      = dbr.uiClear;
        }

        // 최고 기록
        if(finalScore > dbr.uiBestScore)
        {
            // A new best score needs a strictly higher score. Best combo and best clear below also
            // update on a tie.
            bestScore = true;
            dbr.uiBestScore = finalScore;
            Settings.SetInt("bestScore", (int)finalScore);
        }
        if(combo >= dbr.uiBestCombo)
        {
            dbr.uiBestCombo = combo;
            Settings.SetInt("BestCombo", (int)combo);
        }
        if(clear >= dbr.uiBestClear)
        {
            dbr.uiBestClear = clear;
            Settings.SetInt("BestClear", (int)clear);
        }
        // The best values are stored under global keys with no user-ID prefix, then flushed once.
        Settings.Flush();

        // Each finished game is appended to the result data list with its score, clear and combo.
        Database.Result.Data lastData = new Database.Result.Data();
        lastData.Score = finalScore;
        lastData.Clear = clear;
        lastData.Combo = combo;
        Database.result.AddDataList(lastData);

        goResult.resultPos.Get<UILabel>("finalScore").text = string.Format("{0:N0}", finalScore);
        goResult.resultPos.Get<UILabel>("LvBonus").text    = string.Format("+{0:N0}", LvBonus);
        goResult.resultPos.Get<UILabel>("LvPer").text      = string.Format("({0}.0%)", LvPer);

        if(Database.itemBuy.hasGoldDouble_)
        {
            goResult.resultPos.Get("goldDouble").SetActive(true);
        }
        goResult.resultPos.Get<UILabel>("gold").text = string.Format("{0:N0}", gold);

        if(Database.itemBuy.hasExpDouble_)
        {
            goResult.resultPos.Get("expDouble").SetActive(true);
        }
        goResult.resultPos.Get<UILabel>("exp").text = string.Format("{0:N0}", exp);

        goResult.resultPos.Get<UILabel>("bestScore").text = string.Format("{0:N0}", dbr.uiBestScore);
        // Shows the best-score animation for a new record and the plain score animation otherwise.
        goResult.resultPos.Get(bestScore ? "bestScoreAni" : "scoreAni").SetActive(true);

        // On a new record, the effect sound gets one second before the menu music starts.
        if(bestScore)
        {
            SoundMgr.Play(SoundMgr.Type.Effect, "SND_EFT_BESTSCORE", -2);
            yield return new WaitForSeconds(1f);
            // BGM
            SoundMgr.Play(SoundMgr.Type.BGM, "SND_BGM_MENU", -2);
        }
        else
        {
            // BGM
            SoundMgr.Play(SoundMgr.Type.BGM, "SND_BGM_MENU", -2);
        }
    }

    private IEnumerator Cor_ChallengeResultSet()
    {
        Database.Result dbr = Database.result;

        // Type 1 is a challenge just sent: the wait panel is shown and the opponent may be offered
        // a KakaoTalk notice.
        if(dbr.res.ucGameType == 1)
        {
            SetupVSResultWait();
            UIPopupMgr.Cover_On();
            goResult.vsWait.SetActive(true);
            StateList.Add(StateMgr.State.VS_Wait);

            Database.Buddy buddy = Database.buddyList.GetByGID(Database.Inst.gameStartREQ.ullReqGameID);
            string receiverId = buddy.ullLoginID.ToString();
            // The opponent's login ID selects the KakaoTalk app friend. Without a match, no popup
            // is shown.
            KakaoFriends.Friend friend = KakaoFriends.Instance.GetAppFriend(receiverId);
            if(friend != null)
            {
                string msg;
                // A buddy with a Kakao flag of 0, or a friend who has blocked messages, only gets
                // a notice that the challenge goes to the in-game inbox.
                if(buddy.ucKakaoFlag == 0 || friend.messageBlocked)
                {
                    msg = "카카오톡 메시지 받기를 거부한 친구입니다.\n도전장은 게임 내 메시지함으로만\n전달됩니다.";
                    yield return StartCoroutine(UIPopupMgr.SetYes(msg));
                }
                else
                {
                    // Waits for the end of two frames, with the wait panel active, before
                    // capturing the 480 by 390 screen area used as the message image.
                    yield return new WaitForEndOfFrame();
                    yield return new WaitForEndOfFrame();
                    MobileManager.Instance.captureScreenToImage(new Rect(0f, 236f, 480f, 390f));

                    int yesNo = 0;
                    msg = string.Format("{0} 님에게 카카오톡으로\n도전 메시지를 보내시겠어요?", buddy.szFriendNick);
                    // The popup's callback writes the choice into yesNo. Only 1 leads to sending.
                    yield return StartCoroutine(UIPopupMgr.SetYesNo(msg, (int r) => { yesNo = r; }, false));

                    if(yesNo == 1)
                    {
                        int result = 0;
                        string code = string.Empty;
                        string message = string.Empty;

                        // The success callback sets result to 1. The failure callback sets it to
                        // -1 and keeps the error code and message.
                        MobileManager.Instance.kakaoSendMessage("2603", receiverId, null, BoastItem.imagePath_,
                            () => { result = 1; },
                            (string c, string m) =>
                            {
                                result  = -1;
                                code    = c;
                                message = m;
                            });

                        // Polls every 0.1 s until one of the two callbacks has run.
                        while(result == 0)
                        {
                            yield return new WaitForSeconds(0.1f);
                        }

                        // Failures are shown as the table's text for the KakaoTalk error. Success
                        // names the friend who received the challenge.
                        if(result == -1)
                        {
                            msg = Table.GetKakaoErrorString(code, message);
                        }
                        else
                        {
                            msg = string.Format("{0} 님에게 도전장을 보냈습니다.", buddy.szFriendNick);
                        }
                        yield return StartCoroutine(UIPopupMgr.SetYes(msg));
                    }
                }
            }
        }
        else if(dbr.res.ucGameType == 2)
        {
            // BGM
            SoundMgr.Play(SoundMgr.Type.BGM, "SND_BGM_MENU", -2);

            // For type 2, a uiResult of 1 shows the win panel and 0 the lose panel. Any other
            // value shows neither.
            if(dbr.res.uiResult == 1)
            {
                SetupVSResultWin();
                UIPopupMgr.Cover_On();
                goResult.vsWin.SetActive(true);
                StateList.Add(StateMgr.State.VS_Win);
            }
            else if(dbr.res.uiResult == 0)
            {
                SetupVSResultLose();
                UIPopupMgr.Cover_On();
                goResult.vsLose.SetActive(true);
                StateList.Add(StateMgr.State.VS_Lose);
            }
        }
    }
}

public partial class UIMenuMgr
{
    #region GROUP_LOBBY

    private IEnumerator Cor_LobbyGroupInit()
    {
        // 홈 Object Init
        StartCoroutine(Cor_LobbyGroupObjInit(goLobby.exhaustion));
        StartCoroutine(Cor_LobbyGroupObjInit(goLobby.giftRequest));
        StartCoroutine(Cor_LobbyGroupObjInit(goLobby.giftSend));
        StartCoroutine(Cor_LobbyGroupObjInit(goLobby.giftSendDesc));
        StartCoroutine(Cor_LobbyGroupObjInit(goLobby.giftList));
        StartCoroutine(Cor_LobbyGroupObjInit(goLobby.giftButton));
        StartCoroutine(Cor_LobbyGroupObjInit(goLobby.giftBox));
        StartCoroutine(Cor_LobbyGroupObjInit(goLobby.itemShop));
        StartCoroutine(Cor_LobbyGroupObjInit(goLobby.lobby));
        StartCoroutine(Cor_LobbyGroupObjInit(goLobby.Seed));
        StartCoroutine(Cor_LobbyGroupObjInit(goLobby.scrollView));
        StartCoroutine(Cor_LobbyGroupObjInit(goLobby.message));
        StartCoroutine(Cor_LobbyGroupObjInit(goLobby.vsStart));
        StartCoroutine(Cor_LobbyGroupObjInit(goLobby.action));

        // Heart display setup starts after the panel buttons have been prepared.
        StartCoroutine(Cor_LobbyGroup_Heart_Init());

        /*
         * Cor_LobbyGroupObjInit() 이후에 호출
         * goLobby.lobby.btnStart 의 초기화를 보장하기 위해서
         */
        GameObject go = Instantiate(goLobby.lobby.Get("btnStart")) as GameObject;
        // Instantiate adds "(Clone)" to the copy's name, so it is removed here to give the copy
        // the original's name.
        go.name = go.name.Replace("(Clone)", "");
        // The copy is parented directly under the UI root, outside the lobby panel.
        go.transform.parent = uiRoot_.transform;
        goLobby.lobby.SetChildActive("container/btnStart");

        yield break;
    }

    /// <summary>
    /// Gives each button of a lobby object that the view wires (a UIButtonMessage) the collider and
    /// press/release animation Create_button gives, unless it has them already. It runs to the end
    /// when started, so a copy made right after, like btnStart's, has them too.
    /// </summary>
    private IEnumerator Cor_LobbyGroupObjInit(GameObject go)
    {
        // Missing lobby objects are skipped, so a null field does not stop the others from being
        // prepared.
        if(go == null)
        {
            yield break;
        }

        // Both clips are loaded once per call and shared by every button in that object.
        AnimationClip press = Resources.Load("UI/Animation/Button_1_press") as AnimationClip;
        AnimationClip release = Resources.Load("UI/Animation/Button_1_release") as AnimationClip;
        // Passing true includes inactive children, so buttons on hidden sub-panels are prepared
        // too.
        foreach(UIButtonMessage btn in go.transform.GetComponentsInChildren<UIButtonMessage>(true))
        {
            if(btn.gameObject.Get<BtnAniMgr>() == null)
            {
                NGUITools.AddWidgetCollider(btn.gameObject, true);
                btn.gameObject.Add<BtnAniMgr>().Init(null, press, release);
            }
        }
    }


    /////////////////////////////////////////////////////////////////////////////////
    private IEnumerator Cor_LobbyGroup_Heart_Init()
    {
        // Assigning Seed to itself has an effect only through its setter. The heart loop is then
        // started without being awaited.
        Database.USERInfo dbu = Database.userInfo;
        dbu.Seed = dbu.Seed;
        StartCoroutine(Cor_LobbyGroup_Heart_Loop());

        yield break;
    }

    public void SetSeedCount(uint prev, uint curr)
    {
        GameObject tf = goLobby.Seed;

        // Old
        if(prev <= 5)
        {
            // A drop of exactly one from 5 or fewer hearts turns the lost heart's hit effect off
            // and on again, so it plays each time. For example, prev 3 and curr 2 replays Seed_3's
            // effect.
            if(curr+1 == prev)
            {
                tf.Get("Seed_"+prev+"/SeedHit").SetActive(false);
                tf.Get("Seed_"+prev+"/SeedHit").SetActive(true);
            }
        }

        // Current value
        for(int j=1; j<=5; j++)
        {
            // Slot j shows a full heart when curr is at least j. With curr 3, slots 1 to 3 are
            // full and slots 4 and 5 are empty.
            tf.Get<UISprite>("Seed_" + j + "/SeedTemp").spriteName = curr >= j ? "Menu_IMG_Heart" : "Menu_IMG_Heart_bg";
        }

        // Animation
        StartCoroutine(Cor_Seed_Animation_Set(curr));

        // Next Heart or MAX text
        string str = string.Empty;
        // The label shows MAX at exactly 5 hearts and the surplus above 5 otherwise, so 7 shows "+
        // 2".
        if(curr == 5)
        {
            str = "MAX";
        }
        else if(curr > 5)
        {
            str = string.Format("+ {0}", curr - 5);
        }
        else if(prev == 5 && curr == 4)
        {
            // Dropping from 5 to 4 starts a new refill, so the full heart duration is shown.
            str = Util.Sec4MS((int)Database.userInfo.usHeartDuration);
        }
        else
        {
            // Otherwise, the label shows the seconds left until the next heart, counted from the
            // current time.
            str = Util.Sec4MS((int)Database.userInfo.uiNextHeartSec - Util.GetTimeT());
        }
        tf.Get<UILabel>("btnSeedShop/cntSeed").text = str;
    }
    #endregion
};
