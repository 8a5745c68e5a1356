using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class UIMenuMgr : UIMgrBase
{
    delegate IEnumerator StateDelegator();

    /// <summary>
    /// Builds the lobby UI, wires every lobby popup button to a handler on this object by name,
    /// then waits for the lobby group to initialise before choosing the lobby state and counting
    /// pending items. The lobby's first entry (Cor_SetState_Lobby) runs it.
    /// </summary>
    IEnumerator Cor_LobbyUIInit()
    {
        string str = "ui_lobby";
        go_.Add<UIBaseEx>().Init(str);
        uiLobbyXML_ = uiRoot_.Get(str);

        goLobby = new GameObjectLobby(uiLobbyXML_);

        // Handler names are strings, so renaming a handler method breaks the button silently.
        Create_button(goLobby.popupWeeklyRank.Get("btnBack"), gameObject, "onBack_g_popup");
        Create_button(goLobby.popupWeeklyRank.Get("btnBoast"), gameObject, "onBoast");

        Create_button(goLobby.popupAttendCheck.Get("btnOk"), gameObject, "onOk_g_popup");

        Create_button(goLobby.popupUserInfo.Get("btnBack"), gameObject, "onBack_g_popup");
        Create_button(goLobby.popupUserInfo.Get("btnClick"), gameObject, "onUserInfoClick");

        Create_button(goLobby.popupBoast.Get("btnClose"), gameObject, "onBack_g_popup");

        Create_button(goLobby.popupProvideInfo.Get("btnOk"), gameObject, "onOk_g_popup");
        Create_button(goLobby.popupProvideInfo.Get("btnNo"), gameObject, "onBack_g_popup");
        Create_button(goLobby.popupProvideInfo.Get("btnBack"), gameObject, "onBack_g_popup");

        Create_button(goLobby.popupCoupon.Get("btnOk"), gameObject, "onOk_g_popup");
        Create_button(goLobby.popupCoupon.Get("btnBack"), gameObject, "onBack_g_popup");

        Create_button(goLobby.popupGift.Get("btnBack"), gameObject, "onBack_g_popup");
        Create_button(goLobby.popupGift.Get("btnTake"), gameObject, "onTake_popup");

        Create_button(goLobby.popupGiftSelect.Get("item1"), gameObject, "onGiftSelected1");
        Create_button(goLobby.popupGiftSelect.Get("item2"), gameObject, "onGiftSelected2");
        Create_button(goLobby.popupGiftSelect.Get("item3"), gameObject, "onGiftSelected3");

        Create_button(goLobby.vsWin.Get("btnEnd"), gameObject, "onLobbyChallengeEnd");
        Create_button(goLobby.vsLose.Get("btnEnd"), gameObject, "onLobbyChallengeEnd");
        Create_button(goLobby.vsLose.Get("btnRetry"), gameObject, "onLobbyChallengeRetry");

        Create_button(goLobby.giftSendPos.Get("btnBack"), gameObject, "onBack");
        Create_button(goLobby.giftSendDesc.Get("btnSend"), gameObject, "onSendGift");

        Create_button(goLobby.giftRequestPos.Get("btnBack"), gameObject, "onBack");
        Create_button(goLobby.entireRankPos.Get("btnBack"), gameObject, "onBack");

        // The steps below run only after the lobby group (its objects and hearts) is initialised,
        // so counts and the retry check never see a half-built lobby.
        yield return StartCoroutine(Cor_LobbyGroupInit());

        // Self-assignment; any effect comes from the property setter, presumably refreshing the
        // friend-point display.
        Database.userInfo.FriendPoint = Database.userInfo.FriendPoint;

        delState_ = Cor_Lobby_Set;

        // Message count is all messages plus each challenge whose uiMsgType is 2, e.g. 3 messages
        // and 2 such challenges give 5.
        Database.Inst.ChallengeCount = Database.challengeList.list.Count;
        int count = Database.messageList.list.Count;
        foreach (MSNGChallengeListRES.Challenge item in Database.challengeList.list)
        {
            if (item.uiMsgType == 2u)
                count += 1;
        }
        Database.Inst.MessageCount = count;

        // The flag is cleared before starting so the restart fires once per lobby load, not again
        // on the next lobby build.
        if ( Database.Inst.retryGame )
        {
            Database.Inst.retryGame = false;

            SendMessage("onGameStart");
        }
    }
}
