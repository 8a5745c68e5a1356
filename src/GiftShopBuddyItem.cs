/*
 * Shows one buddy row in the gift-send list and toggles whether that buddy is selected as a
 * recipient. A static dictionary keyed by the friend's game ID registers each row at Init. Each
 * click flips the selection, updates the frame and button sprites and reports the change to the
 * menu manager.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GiftShopBuddyItem : InGrid
{
    public static Dictionary<UInt64, GiftShopBuddyItem> grid_ = new Dictionary<UInt64, GiftShopBuddyItem>();
    public static bool isGridWorking_ = false;

    bool selected_;
    Database.Buddy buddy_;

    // Use this for initialization
    void Awake()
    {
        if (grid_ == null)
            grid_ = new Dictionary<UInt64, GiftShopBuddyItem>();
    }

    public void Init(int index, Database.Buddy buddy)
    {
        Awake();
        // A buddy already registered is skipped, so a second row for the same friend gets no
        // photo, name or button from Init.
        if (grid_.ContainsKey(buddy.ullFriendGID))
            return;

        grid_.Add(buddy.ullFriendGID, this);
        buddy_ = buddy;

        UISprite photoFrame = base.gameObject.Get<UISprite>("photoFrame");
        Database.Inst.CreatePhoto(photoFrame, buddy.ullLoginID.ToString(), false);

        UILabel label = base.gameObject.Get<UILabel>("Label");
        label.text = buddy.szFriendNick;

        Create_button(base.gameObject.Get("btnSelect"), "ClickButton");

        selected_ = false;
    }

    /// <summary>
    /// Clears the selection and sprites only; the menu manager is not notified.
    /// </summary>
    public void Reset()
    {
        selected_ = false;
        base.gameObject.Get<UISprite>("frame").spriteName = "Menu_Frame_02";
        base.gameObject.Get<UISprite>("btnSelect").spriteName = "Menu_B_Chioce_Normal";
    }

    IEnumerator ClickButton()
    {
        if (isGridWorking_)
            yield break;

        // The body never yields, so the lock is held only for this single step.
        try
        {
            isGridWorking_ = true;

            UIMenuMgr Mgr = SceneMgr.menu.Mgr;
            if (Mgr == null) yield break;

            Mgr.btnClickSound();

            selected_ = !selected_;
            base.gameObject.Get<UISprite>("frame").spriteName = selected_ ? "Menu_Frame_MyInfo" : "Menu_Frame_02";
            base.gameObject.Get<UISprite>("btnSelect").spriteName = selected_ ? "Menu_B_Chioce_Click" : "Menu_B_Chioce_Normal";
            Mgr.UpdateGiftSendDesc(selected_, buddy_);
        }
        finally
        {
            isGridWorking_ = false;
        }
    }
}
