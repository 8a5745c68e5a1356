/*
 * Builds and animates the lobby and result screens of the menu manager as coroutines. Each `*_Set`
 * coroutine activates a panel and fills it (often through a matching `*_Tab` coroutine), waits for
 * `UI_Reposition`, then slides the panel in with `Tween_In_Right` or `Tween_In_Left`. Most of them
 * end by clearing `delState_`. Grids are built the first time a panel or tab opens, then cached in
 * `goLobby` fields. Later opens only reactivate them, and some also refresh them. Tab coroutines
 * share the pattern of marking one tab sprite `Normal`, marking the others `Dis` and hiding the
 * other tabs' grids if they exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public partial class UIMenuMgr : UIMgrBase
{
    #region GameObject 로딩
    /// <summary>
    /// Shows the loading panel, loads the `SeesawPang` scene and checks twice a second until the
    /// load finishes. It then destroys `go_` and sets `isDestroyDone`, so that flag only turns true
    /// after the new scene is fully loaded.
    /// </summary>
    IEnumerator Cor_Loading_OffLine()
    {
        goMenu.loading.SetActive(true);

        SceneMgr.LoadLevel("SeesawPang");
        // `async_` is read straight after `LoadLevel`, so `LoadLevel` must have set it; a null
        // here throws at the `isDone` check.
        AsyncOperation async = SceneMgr.Inst.async_;
        while (!async.isDone)
            yield return new WaitForSeconds(0.5f);

        // `go_` is deactivated first so it stops showing at once, because `Destroy` only takes
        // effect at the end of the frame.
        go_.SetActive(false);
        UnityEngine.Object.Destroy(go_);

        SceneMgr.Inst.isDestroyDone = true;
        delState_ = null;

        yield break;
    }
    #endregion

    #region 대결

    /// <summary>
    /// Opens the challenge panel on whichever tab `itemType_` last held, so reopening returns to
    /// the previous tab. If `itemType_` matches neither case, no tab is built, but the panel still
    /// tweens in.
    /// </summary>
    IEnumerator Cor_Challenge_Set()
    {
        goLobby.challenge.SetActive(true);

        switch(itemType_)
        {
            case ChallengeItem.ItemType.Buddy:      yield return StartCoroutine(Cor_Challenge_BuddyList_Tab()); break;
            case ChallengeItem.ItemType.Challenge:  yield return StartCoroutine(Cor_Challenge_ChallengeList_Tab()); break;
        }

        // The lobby menu is reparented under the challenge panel and centred horizontally, so it
        // slides in with that panel. Its own challenge button is hidden while the panel is shown.
        goLobby.lobbyMenu.transform.parent = goLobby.challenge.transform;
        goLobby.lobbyMenu.transform.SetLocalX(0);
        goLobby.lobbyMenu.Get("btnChallenge").SetActive(false);

        // This coroutine is started without being awaited, so the `Seed` tween runs alongside the
        // challenge panel's tween instead of before it.
        StartCoroutine(Tween_In_Right(goLobby.Seed));

        yield return StartCoroutine(Tween_In_Right(goLobby.challenge));

        delState_ = null;
    }

    // 친구리스트
    IEnumerator Cor_Challenge_BuddyList_Tab()
    {
        // `itemType_` is stored so that `Cor_Challenge_Set` reopens on this tab next time.
        itemType_ = ChallengeItem.ItemType.Buddy;
        goLobby.challenge.Get<UISprite>("tabBuddyList").spriteName = "Menu_TB_FriendList_Normal";
        goLobby.challenge.Get<UISprite>("tabChallengeList").spriteName = "Menu_TB_ChallengeList_Dis";

        if(goLobby.challengeGridChallenge)
            goLobby.challengeGridChallenge.SetActive(false);

        // The first visit builds the grid; later visits only reactivate it and call `Invalidate`
        // so the rows reflect the current buddy list.
        if (goLobby.challengeGridBuddy == null)
        {
            goLobby.challengeGridBuddy = goLobby.challenge.Get("GridBuddy/List");
            goLobby.challengeGridBuddy.SetActive(true);

            var load = Resources.Load("UI/Grid/420_86_vs_buddy") as GameObject;
            // At most five row objects are built, for example three rows when there are only three
            // buddies, while the `UIVirtualList` gets the full buddy count and can therefore hold
            // more entries than rows.
            var count = Mathf.Min(5, Database.buddyList.list.Count);

            for (int i = 0; i < count; ++i)
            {
                var go = NGUITools.AddChild(goLobby.challengeGridBuddy, load);
                // Each row is bound to its buddy index `i` through `InitBuddy`.
                go.Add<ChallengeItem>().InitBuddy(i);
            }

            goLobby.challengeGridBuddy.Get<UIVirtualList>().itemCount = Database.buddyList.list.Count;
            goLobby.challengeGridBuddy.Get<UIVirtualList>().itemSize = 90;
            goLobby.challengeGridBuddy.Get<UIVirtualList>().SortAlphabetically();
        }
        else
        {
            goLobby.challengeGridBuddy.SetActive(true);
            goLobby.challengeGridBuddy.Get<UIVirtualList>().Invalidate();
        }

        yield return StartCoroutine(UI_Reposition(goLobby.challengeGridBuddy, 0));
    }

    // 챌린지리스트
    IEnumerator Cor_Challenge_ChallengeList_Tab()
    {
        // It mirrors the buddy tab with the challenge list and challenge prefab. On reopening, it
        // reactivates the grid without the `Invalidate` call the buddy tab makes.
        itemType_ = ChallengeItem.ItemType.Challenge;
        goLobby.challenge.Get<UISprite>("tabBuddyList").spriteName = "Menu_TB_FriendList_Dis";
        goLobby.challenge.Get<UISprite>("tabChallengeList").spriteName = "Menu_TB_ChallengeList_Normal";

        if(goLobby.challengeGridBuddy)
            goLobby.challengeGridBuddy.SetActive(false);

        if (goLobby.challengeGridChallenge == null)
        {
            goLobby.challengeGridChallenge = goLobby.challenge.Get("GridChallenge/List");
            goLobby.challengeGridChallenge.SetActive(true);

            var load = Resources.Load("UI/Grid/420_86_vs_challenge") as GameObject;
            // As with the buddy tab, up to five rows are built and the virtual list receives the
            // full challenge count.
            var count = Mathf.Min(5, Database.challengeList.list.Count);

            for (int i = 0; i < count; ++i)
            {
                var go = NGUITools.AddChild(goLobby.challengeGridChallenge, load);
                go.Add<ChallengeItem>().InitChallenge(i);
            }

            goLobby.challengeGridChallenge.Get<UIVirtualList>().itemCount = Database.challengeList.list.Count;
            goLobby.challengeGridChallenge.Get<UIVirtualList>().itemSize = 90;
            goLobby.challengeGridChallenge.Get<UIVirtualList>().SortAlphabetically();
        }
        else
        {
            goLobby.challengeGridChallenge.SetActive(true);
        }

        yield return StartCoroutine(UI_Reposition(goLobby.challengeGridChallenge, 0));
    }
    #endregion
    #region 전체순위
    /// <summary>
    /// Builds the world ranking panel. A fixed row showing the player's own entry sits in `myInfo`,
    /// above a scrolling grid of up to seven ranking rows. On later opens, the cached grid is
    /// reactivated, invalidated, and the player's row is refreshed through `SetMyItem`.
    /// </summary>
    IEnumerator Cor_EntireRank_Set()
    {
        goLobby.entireRank.SetActive(true);

        if (goLobby.entireRankGridBuddy == null)
        {
            goLobby.entireRankGridBuddy = goLobby.entireRankPos.Get("GridBuddy/List");
            goLobby.entireRankGridBuddy.SetActive(true);

            var load = Resources.Load("UI/Grid/420_86_rank") as GameObject;
            var myInfo = goLobby.entireRankPos.Get("myInfo");
            // Every widget of the player's row is pushed above `myInfo`'s sprite. For example,
            // with a `myInfo` depth of 4, a widget at depth 2 becomes 2 + 5 = 7.
            var depth = myInfo.Get<UISprite>().depth + 1;

            var go = NGUITools.AddChild(myInfo, load);
            // The collider and drag-scroll are disabled, so the player's row neither takes clicks
            // nor scrolls the list.
            go.Get<BoxCollider>().enabled = false;
            go.Get<UIDragScrollView>().enabled = false;
            foreach (var w in go.GetComponentsInChildren<UIWidget>())
                w.depth += depth;
            go.Get("frame").SetActive(false);
            go.transform.localPosition = new Vector3(0, -10, 0);

            var rank = go.Add<RankItem>();
            // `Init` takes index -1 here because this row is not one of the world-list positions.
            // `SetMyItem` then fills it with the player's own data.
            rank.Init(-1);
            rank.SetMyItem();
            // This row is kept in `entireRankMyInfo` so the reopen branch can call `SetMyItem` on
            // it without rebuilding it.
            goLobby.entireRankMyInfo = go;

            // Up to seven grid rows are built from `listWorld`, and the virtual list is given the
            // full world count.
            var count = Mathf.Min(7, Database.rankList.listWorld.Count);
            for (int i = 0; i < count; ++i)
            {
                go = NGUITools.AddChild(goLobby.entireRankGridBuddy, load);
                go.Add<RankItem>().Init(i);
            }

            goLobby.entireRankGridBuddy.Get<UIVirtualList>().itemCount = Database.rankList.listWorld.Count;
            goLobby.entireRankGridBuddy.Get<UIVirtualList>().itemSize = 90;
            goLobby.entireRankGridBuddy.Get<UIVirtualList>().SortAlphabetically();
        }
        else
        {
            goLobby.entireRankGridBuddy.SetActive(true);
            goLobby.entireRankGridBuddy.Get<UIVirtualList>().Invalidate();
            goLobby.entireRankMyInfo.Get<RankItem>().SetMyItem();
        }

        yield return StartCoroutine(UI_Reposition(goLobby.entireRankGridBuddy, 0));

        yield return StartCoroutine(Tween_In_Right(goLobby.entireRank));

        delState_ = null;
    }
    #endregion

    #region 옵션 받기 설정 세팅(방지선 No Space)

    /// <summary>
    /// Reads four on/off states and sets each toggle's look in a fixed order before tweening the
    /// option panel in. Sound settings default to on when they were never saved.
    /// </summary>
    IEnumerator Cor_Option_Set()
    {
        var bBGM = Settings.GetBool("Option_BGM", true);
        var bEffectSound = Settings.GetBool("Option_EffectSound", true);
        // The alarm counts as on only when the flag returned for the current game id equals 1; any
        // other value shows it as off.
        var bAlarm = Database.buddyList.GetKakaoFlag(Network.Inst.GameID) == 1;
        // The photo toggle is on only when `ucImgFlag` equals the `Accept` value of
        // `UpdateImageAccept`.
        var bPhoto = Database.userInfo.ucImgFlag == (byte)GameMgr.UpdateImageAccept.Accept;

        // The `info_5` label shows the local user's id.
        goLobby.optionPos.Get<UILabel>("gameInfo/info_5").text = KakaoLocalUser.Instance.userId;

        var sprite = goLobby.optionPos.Get<UISprite>("btnBGM");
        yield return StartCoroutine(Cor_Option_Show(sprite, bBGM));
        sprite = goLobby.optionPos.Get<UISprite>("btnEffectSound");
        yield return StartCoroutine(Cor_Option_Show(sprite, bEffectSound));
        sprite = goLobby.optionPos.Get<UISprite>("btnAlarm");
        yield return StartCoroutine(Cor_Option_Show(sprite, bAlarm));
        sprite = goLobby.optionPos.Get<UISprite>("btnPhoto");
        yield return StartCoroutine(Cor_Option_Show(sprite, bPhoto));

        goLobby.option.SetActive(true);
        yield return StartCoroutine(Tween_In_Right(goLobby.option));

        delState_ = null;
    }

    /// <summary>
    /// Sets a toggle's background and knob sprites, then slides the knob to local x -31 when on or
    /// +31 when off over 0.2 seconds. It ends at once with `yield break`, so callers don't wait for
    /// the slide; that lets the four toggles animate together.
    /// </summary>
    IEnumerator Cor_Option_Show(UISprite sprite, bool b)
    {
        sprite.spriteName = b ? "Menu_IMG_ONbg" : "Menu_IMG_OFFbg";
        sprite = sprite.gameObject.Get<UISprite>("check");
        sprite.spriteName = b ? "Menu_B_ON_Normal" : "Menu_B_OFF_Normal";

        var tweenTime = 0.2f;
        iTween.MoveTo(sprite.gameObject, iTween.Hash("time", tweenTime, "islocal", true, "x", b ? -31f : 31f, "easetype", iTween.EaseType.easeOutQuart));

        yield break;
    }
    #endregion

    #region 초대

    /// <summary>
    /// Builds the invite panel from the friends list. At most seven rows are created, for example
    /// seven rows for forty friends, while the virtual list receives the full friend count.
    /// Reopening only reactivates the cached grid.
    /// </summary>
    IEnumerator Cor_Invite_Set()
    {
        goLobby.invite.SetActive(true);

        if (goLobby.inviteGridBuddy == null)
        {
            goLobby.inviteGridBuddy = goLobby.invitePos.Get("GridBuddy/List");
            goLobby.inviteGridBuddy.SetActive(true);

            var load = Resources.Load("UI/Grid/420_86_invite") as GameObject;
            var count = 7;
            count = Mathf.Min(count, KakaoFriends.Instance.friends.Count);

            for (int i = 0; i < count; ++i)
            {
                var go = NGUITools.AddChild(goLobby.inviteGridBuddy, load);
                go.Add<InviteItem>().Init(i);
            }

            goLobby.inviteGridBuddy.Get<UIVirtualList>().itemCount = KakaoFriends.Instance.friends.Count;
            goLobby.inviteGridBuddy.Get<UIVirtualList>().itemSize = 90;
            goLobby.inviteGridBuddy.Get<UIVirtualList>().SortAlphabetically();
        }
        else
        {
            goLobby.inviteGridBuddy.SetActive(true);
        }

        yield return StartCoroutine(UI_Reposition(goLobby.inviteGridBuddy, 0));
        yield return StartCoroutine(Tween_In_Right(goLobby.invite));

        delState_ = null;
    }

    #endregion

    #region 메세지(방지선 No Space)

    /// <summary>
    /// Recounts messages by type before opening the message panel, so the stored counts are current
    /// when the tab is built. The tab shown depends on `messageType_`; any other value opens no
    /// tab, but the panel still tweens in.
    /// </summary>
    IEnumerator Cor_Message_Set()
    {
        var seed = 0;
        var gift = 0;
        var challenge = 0;

        // Only `Seed` and `Gift` message types are counted here; messages of any other type are
        // skipped.
        foreach (var msg in Database.messageList.list.Values)
        switch (msg.ucMsgType)
        {
            case (byte)MessageItem.MessageType.Seed: ++seed; break;
            case (byte)MessageItem.MessageType.Gift: ++gift; break;
        }

        // Challenge messages come from the challenge list, not the message list. Entries whose
        // `uiMsgType` equals 2 are counted.
        foreach (var chal in Database.challengeList.list)
        {
            if (chal.uiMsgType == 2)
                ++challenge;
        }

        // These counts are written to `Database.Inst` before the tab coroutine runs, so any tab
        // that reads them sees this pass's values.
        Database.Inst.MessageSeedCount = seed;
        Database.Inst.MessageGiftCount = gift;
        Database.Inst.MessageChallengeCount = challenge;

        goLobby.message.SetActive(true);

        switch (messageType_)
        {
            case MessageItem.MessageType.Seed:      yield return StartCoroutine(Cor_Message_Seed_Tab()); break;
            case MessageItem.MessageType.Gift:      yield return StartCoroutine(Cor_Message_Gift_Tab()); break;
            case MessageItem.MessageType.Challenge: yield return StartCoroutine(Cor_Message_Challenge_Tab()); break;
        }

        yield return StartCoroutine(Tween_In_Right(goLobby.message));

        delState_ = null;
    }
    #endregion

    #region 상점
    // Cash
    IEnumerator Cor_Shop_Star_Set()
    {
        goLobby.shop.SetActive(true);

        yield return StartCoroutine(Cor_Shop_Star_Tab());

        yield return StartCoroutine(Tween_In_Right(goLobby.shop));
    }

    /// <summary>
    /// It is the same as `Cor_Shop_Star_Set` except that the shop slides in from the left.
    /// </summary>
    IEnumerator Cor_Shop_Star_Set_Left()
    {
        goLobby.shop.SetActive(true);

        yield return StartCoroutine(Cor_Shop_Star_Tab());

        yield return StartCoroutine(Tween_In_Left(goLobby.shop));
    }

    /// <summary>
    /// Builds the star tab's grid on first use from every shop table entry of type `Star`, in table
    /// order.
    /// </summary>
    IEnumerator Cor_Shop_Star_Tab()
    {
        goLobby.shopPos.Get<UISprite>("tabStar").spriteName = "Menu_TB_StarShop_Normal";
        goLobby.shopPos.Get<UISprite>("tabGold").spriteName = "Menu_TB_GoldShop_Dis";
        if(goLobby.shopGridGold)
            goLobby.shopGridGold.SetActive(false);
        goLobby.shopPos.Get<UISprite>("tabSeed").spriteName = "Menu_TB_SeedShop_Dis";
        if(goLobby.shopGridSeed)
            goLobby.shopGridSeed.SetActive(false);

        if (goLobby.shopGridStar == null)
        {
            goLobby.shopGridStar = goLobby.shopPos.Get("GridStar");
            goLobby.shopGridStar.SetActive(true);

            // `index` counts only the matching entries and starts at 1, so the first star item
            // gets index 1 even if entries of other types come before it.
            var index = 1;
            var load = Resources.Load("UI/Grid/420_86_cash_shop") as GameObject;
            foreach (var shop in Table.GetShopInfo())
            {
                if (shop.Type != ShopInfo.eType.Star)
                    continue;

                var go = NGUITools.AddChild(goLobby.shopGridStar, load);
                // Names are zero-padded to four digits, for example 2 becomes "0002" and 10
                // becomes "0010", so name order matches index order for up to 9999 items.
                go.name = string.Format("{0:0000}", index);
                go.Add<CashShopItem>().Init(index++, shop);
            }
        }
        else
        {
            goLobby.shopGridStar.SetActive(true);
        }

        yield return StartCoroutine(UI_Reposition(goLobby.shopGridStar, 0));
    }

    // Gold
    IEnumerator Cor_Shop_Gold_Set()
    {
        goLobby.shop.SetActive(true);

        yield return StartCoroutine(Cor_Shop_Gold_Tab());

        yield return StartCoroutine(Tween_In_Right(goLobby.shop));
    }

    IEnumerator Cor_Shop_Gold_Set_Left()
    {
        goLobby.shop.SetActive(true);

        yield return StartCoroutine(Cor_Shop_Gold_Tab());

        yield return StartCoroutine(Tween_In_Left(goLobby.shop));
    }

    /// <summary>
    /// It is the gold counterpart of `Cor_Shop_Star_Tab`: it builds from `Gold` entries with the
    /// same prefab and numbering, and the index restarts at 1 for this tab.
    /// </summary>
    IEnumerator Cor_Shop_Gold_Tab()
    {
        goLobby.shopPos.Get<UISprite>("tabStar").spriteName = "Menu_TB_StarShop_Dis";
        if(goLobby.shopGridStar)
            goLobby.shopGridStar.SetActive(false);
        goLobby.shopPos.Get<UISprite>("tabGold").spriteName = "Menu_TB_GoldShop_Normal";
        goLobby.shopPos.Get<UISprite>("tabSeed").spriteName = "Menu_TB_SeedShop_Dis";
        if(goLobby.shopGridSeed)
            goLobby.shopGridSeed.SetActive(false);

        if (goLobby.shopGridGold == null)
        {
            goLobby.shopGridGold = goLobby.shopPos.Get("GridGold");
            goLobby.shopGridGold.SetActive(true);

            var index = 1;
            var load = Resources.Load("UI/Grid/420_86_cash_shop") as GameObject;
            foreach (var shop in Table.GetShopInfo())
            {
                if (shop.Type != ShopInfo.eType.Gold)
                    continue;

                var go = NGUITools.AddChild(goLobby.shopGridGold, load);
                go.name = string.Format("{0:0000}", index);
                go.Add<CashShopItem>().Init(index++, shop);
            }
        }
        else
        {
            goLobby.shopGridGold.SetActive(true);
        }

        yield return StartCoroutine(UI_Reposition(goLobby.shopGridGold, 0));
    }

    // Seed
    IEnumerator Cor_Shop_Seed_Set()
    {
        goLobby.shop.SetActive(true);

        yield return StartCoroutine(Cor_Shop_Seed_Tab());

        yield return StartCoroutine(Tween_In_Right(goLobby.shop));
    }

    IEnumerator Cor_Shop_Seed_Set_Left()
    {
        goLobby.shop.SetActive(true);

        yield return StartCoroutine(Cor_Shop_Seed_Tab());

        yield return StartCoroutine(Tween_In_Left(goLobby.shop));
    }

    /// <summary>
    /// It is the seed counterpart: it builds from `Seed` entries and numbers them from 1.
    /// </summary>
    IEnumerator Cor_Shop_Seed_Tab()
    {
        goLobby.shopPos.Get<UISprite>("tabStar").spriteName = "Menu_TB_StarShop_Dis";
        if(goLobby.shopGridStar)
            goLobby.shopGridStar.SetActive(false);
        goLobby.shopPos.Get<UISprite>("tabGold").spriteName = "Menu_TB_GoldShop_Dis";
        if(goLobby.shopGridGold)
            goLobby.shopGridGold.SetActive(false);
        goLobby.shopPos.Get<UISprite>("tabSeed").spriteName = "Menu_TB_SeedShop_Normal";

        if (goLobby.shopGridSeed == null)
        {
            goLobby.shopGridSeed = goLobby.shopPos.Get("GridSeed");
            goLobby.shopGridSeed.SetActive(true);

            var index = 1;
            var load = Resources.Load("UI/Grid/420_86_cash_shop") as GameObject;
            foreach (var shop in Table.GetShopInfo())
            {
                if (shop.Type != ShopInfo.eType.Seed)
                    continue;

                var go = NGUITools.AddChild(goLobby.shopGridSeed, load);
                go.name = string.Format("{0:0000}", index);
                go.Add<CashShopItem>().Init(index++, shop);
            }
        }
        else
        {
            goLobby.shopGridSeed.SetActive(true);
        }


        yield return StartCoroutine(UI_Reposition(goLobby.shopGridSeed, 0));
    }
    #endregion

    #region 선물
    // 캐시
    IEnumerator Cor_Gift_Star_Set()
    {
        goLobby.gift.SetActive(true);

        yield return StartCoroutine(Cor_Gift_Star_Tab());

        yield return StartCoroutine(Tween_In_Right(goLobby.gift));
    }

    /// <summary>
    /// Fills the gift star tab from the same `Star` shop entries and prefab as the shop. Rows get
    /// `GiftShopItem` instead of `CashShopItem`, so only that component differs from the shop's
    /// star tab.
    /// </summary>
    IEnumerator Cor_Gift_Star_Tab()
    {
        goLobby.giftPos.Get<UISprite>("tabStar").spriteName = "Menu_TB_GiftCash_Normal";
        goLobby.giftPos.Get<UISprite>("tabGold").spriteName = "Menu_TB_GiftGold_Dis";
        if(goLobby.giftGridGold)
            goLobby.giftGridGold.SetActive(false);
        goLobby.giftPos.Get<UISprite>("tabSeed").spriteName = "Menu_TB_GiftSeed_Dis";
        if(goLobby.giftGridSeed)
            goLobby.giftGridSeed.SetActive(false);

        if (goLobby.giftGridStar == null)
        {
            goLobby.giftGridStar = goLobby.giftPos.Get("GridStar");
            goLobby.giftGridStar.SetActive(true);

            var index = 1;
            var load = Resources.Load("UI/Grid/420_86_cash_shop") as GameObject;
            foreach (var shop in Table.GetShopInfo())
            {
                if (shop.Type != ShopInfo.eType.Star)
                    continue;

                var go = NGUITools.AddChild(goLobby.giftGridStar, load);
                go.name = string.Format("{0:0000}", index);
                go.Add<GiftShopItem>().Init(index++, shop);
            }
        }
        else
        {
            goLobby.giftGridStar.SetActive(true);
        }

        yield return StartCoroutine(UI_Reposition(goLobby.giftGridStar, 0));
    }

    // 골드
    IEnumerator Cor_Gift_Gold_Set()
    {
        goLobby.gift.SetActive(true);

        yield return StartCoroutine(Cor_Gift_Gold_Tab());

        yield return StartCoroutine(Tween_In_Right(goLobby.gift));
    }

    /// <summary>
    /// It is the gift counterpart for `Gold` entries, with its own cached grid and numbering from
    /// 1.
    /// </summary>
    IEnumerator Cor_Gift_Gold_Tab()
    {
        goLobby.giftPos.Get<UISprite>("tabStar").spriteName = "Menu_TB_GiftCash_Dis";
        if(goLobby.giftGridStar)
            goLobby.giftGridStar.SetActive(false);
        goLobby.giftPos.Get<UISprite>("tabGold").spriteName = "Menu_TB_GiftGold_Normal";
        goLobby.giftPos.Get<UISprite>("tabSeed").spriteName = "Menu_TB_GiftSeed_Dis";
        if(goLobby.giftGridSeed)
            goLobby.giftGridSeed.SetActive(false);

        if (goLobby.giftGridGold == null)
        {
            goLobby.giftGridGold = goLobby.giftPos.Get("GridGold");
            goLobby.giftGridGold.SetActive(true);

            var index = 1;
            var load = Resources.Load("UI/Grid/420_86_cash_shop") as GameObject;
            foreach (var shop in Table.GetShopInfo())
            {
                if (shop.Type != ShopInfo.eType.Gold)
                    continue;

                var go = NGUITools.AddChild(goLobby.giftGridGold, load);
                go.name = string.Format("{0:0000}", index);
                go.Add<GiftShopItem>().Init(index++, shop);
            }
        }
        else
        {
            goLobby.giftGridGold.SetActive(true);
        }

        yield return StartCoroutine(UI_Reposition(goLobby.giftGridGold, 0));
    }

    // 시드
    IEnumerator Cor_Gift_Seed_Set()
    {
        goLobby.gift.SetActive(true);

        yield return StartCoroutine(Cor_Gift_Seed_Tab());

        yield return StartCoroutine(Tween_In_Right(goLobby.gift));
    }

    /// <summary>
    /// It is the gift counterpart for `Seed` entries, with its own cached grid and numbering from
    /// 1.
    /// </summary>
    IEnumerator Cor_Gift_Seed_Tab()
    {
        goLobby.giftPos.Get<UISprite>("tabStar").spriteName = "Menu_TB_GiftCash_Dis";
        if(goLobby.giftGridStar)
            goLobby.giftGridStar.SetActive(false);
        goLobby.giftPos.Get<UISprite>("tabGold").spriteName = "Menu_TB_GiftGold_Dis";
        if(goLobby.giftGridGold)
            goLobby.giftGridGold.SetActive(false);
        goLobby.giftPos.Get<UISprite>("tabSeed").spriteName = "Menu_TB_GiftSeed_Normal";

        if (goLobby.giftGridSeed == null)
        {
            goLobby.giftGridSeed = goLobby.giftPos.Get("GridSeed");
            goLobby.giftGridSeed.SetActive(true);

            var index = 1;
            var load = Resources.Load("UI/Grid/420_86_cash_shop") as GameObject;
            foreach (var shop in Table.GetShopInfo())
            {
                if (shop.Type != ShopInfo.eType.Seed)
                    continue;

                var go = NGUITools.AddChild(goLobby.giftGridSeed, load);
                go.name = string.Format("{0:0000}", index);
                go.Add<GiftShopItem>().Init(index++, shop);
            }
        }
        else
        {
            goLobby.giftGridSeed.SetActive(true);
        }

        yield return StartCoroutine(UI_Reposition(goLobby.giftGridSeed, 0));
    }

    // 선물보내기
    void SetGiftSendItem(string spriteName)
    {
        // `IndexOf` returning 0 means the name begins with "Many". A name that only contains
        // "Many" further in takes the plain sprite branch.
        if (spriteName.IndexOf("Many") == 0)
        {
            goLobby.giftSendDesc.Get("01_gift/item_prefab").SetActive(true);
            goLobby.giftSendDesc.Get("01_gift/item").SetActive(false);

            var item = goLobby.giftSendDesc.Get("01_gift/item_prefab");
            if (item)
            {
                var tr = item.transform;
                for (int i = 0; i < tr.childCount; ++i)
                {
                    var child = tr.GetChild(i);
                    if (!child)
                        continue;

                    // Only the child whose name exactly equals `spriteName` stays active, and
                    // every other child is hidden. If no child matches, the prefab shows nothing.
                    child.gameObject.SetActive(child.name == spriteName);
                }
            }
        }
        else
        {
            goLobby.giftSendDesc.Get("01_gift/item_prefab").SetActive(false);
            goLobby.giftSendDesc.Get("01_gift/item").SetActive(true);

            // `spriteName` is used directly as the sprite's name, so it must exist in that
            // sprite's atlas.
            goLobby.giftSendDesc.Get<UISprite>("01_gift/item").spriteName = spriteName;

        }
    }
    #endregion

    #region 결과
    /// <summary>
    /// Fills and shows the level-up result from `Database.result`. It fades the panel in over half
    /// a second, then reveals the `levelUp` child only after the fade. `BoastItem`'s static type
    /// and level are set first, so a later boast uses this level.
    /// </summary>
    IEnumerator Cor_LevelUp_Set()
    {
        var result = Database.result;
        BoastItem.boastType_  = BoastItem.BoastType.LevelUp;
        BoastItem.boastLevel_ = (int)result.res.uiUpLevel;

        goResult.levelUp.SetActive(true);

        SoundMgr.Play(SoundMgr.Type.SE, goResult.levelUp, "SND_EFT_LEVELUP", 1.0f);

        UILabel label = goResult.levelUp.Get<UILabel>("nowLevel");
        label.text = result.res.uiUpLevel.ToString();
        // `MakePixelPerfect` resizes the label to suit the new level text.
        label.MakePixelPerfect();

        label = goResult.levelUp.Get<UILabel>("plusStar");
        label.text = result.res.uiUpBonusCash.ToString();

        // The bonus is read from the experience table under the new level.
        ushort Bonus_Exp = Table.GetExpInfoByLevel()[(ushort)result.res.uiUpLevel].Bonus_Exp;
        label = goResult.levelUp.Get<UILabel>("bonusScrore");
        // `Bonus_Exp` is stored in tenths of a percent and split with integer division and
        // remainder; for example, 125 becomes "12.5%" and 7 becomes "0.7%".
        label.text = string.Format("{0}.{1}%", Bonus_Exp / 10, Bonus_Exp % 10);

        float tweenTime = 0.5f;
        TweenAlpha.Begin(goResult.levelUp, tweenTime, 1);
        // The wait matches the alpha tween's duration, so `levelUp` appears only once the panel is
        // fully faded in.
        yield return new WaitForSeconds(tweenTime);

        goResult.levelUp.Get("levelUp").SetActive(true);
    }
    #endregion
}
