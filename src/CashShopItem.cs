/*
 * Fills one cash-shop row for a star, gold or seed product and runs its purchase when the buy
 * button is clicked. Init picks the row artwork from the slot index and product type, writes the
 * price and amount labels, and wires the buy button to ClickButton. ClickButton locks every row
 * through the shared static flag, raises the cover and wait popups, and hands off to the coroutine
 * for the product type. Stars are bought with real money through store billing, receipt
 * verification and a server purchase request. Gold and seed are exchanged for stars after a local
 * balance check.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CashShopItem : InGrid
{
    public static bool isGridWorking_ = false;
    ShopInfo Info_;

    // Use this for initialization
    void Awake()
    {
        // The key check lets Awake run more than once, from Unity and again from Init, without
        // adding "grid" a second time.
        if (!atlas_.ContainsKey("grid"))
            atlas_.Add("grid", Resources.Load("UI/Atlas/menu_grid", typeof(UIAtlas)) as UIAtlas);
    }

    public void Init(int index, ShopInfo info)
    {
        // Only slots 1 to 5 have artwork; any other index returns before the labels are written or
        // the buy button is registered.
        if (index < 1 || index > 5) return;

        // Makes sure the "grid" atlas entry exists before atlas_["grid"] is read below.
        Awake();
        Info_ = info;

        GameObject goClickUp = base.gameObject.Get("btnBuy");
        int eBlendMode = 1; // the depth of the image, as GiftShopItem's tooltipDepth
        Vector3 coordinate = new Vector3(-165.0f, 0.0f, 0.0f);

        // Slots 4 and 5 use a named object, and slots 1 to 3 use an atlas sprite whose name ends
        // in the two-digit slot, so slot 2 of a gold product shows "Menu_Shop_IMG_Gold_02". Stars
        // are priced in Price_Cash with the won unit icon, while gold and seed are priced in
        // Price_Star with the star gem icon.
        switch (info.Type)
        {
            case ShopInfo.eType.Star:
                if (index == 4) Create_object(base.gameObject, "ManyStar1", coordinate, eBlendMode);
                else if (index == 5) Create_object(base.gameObject, "ManyStar2", coordinate, eBlendMode);
                else Create_image(base.gameObject, atlas_["grid"], "Menu_Shop_IMG_Cash_0" + index, coordinate, eBlendMode);
                goClickUp.Get<UISprite>("unit").spriteName = "Menu_Shop_IMG_Won";
                goClickUp.Get<UILabel>("price").text = string.Format("{0:N0}", info.Price_Cash);
                base.gameObject.Get<UILabel>("count").text = string.Format("{0:N0}", info.Sell_Star);
                break;
            case ShopInfo.eType.Gold:
                if (index == 4) Create_object(base.gameObject, "ManyGold1", coordinate, eBlendMode);
                else if (index == 5) Create_object(base.gameObject, "ManyGold2", coordinate, eBlendMode);
                else Create_image(base.gameObject, atlas_["grid"], "Menu_Shop_IMG_Gold_0" + index, coordinate, eBlendMode);
                goClickUp.Get<UISprite>("unit").spriteName = "Menu_IMG_StarGem";
                goClickUp.Get<UILabel>("price").text = string.Format("{0:N0}", info.Price_Star);
                base.gameObject.Get<UILabel>("count").text = string.Format("{0:N0}", info.Sell_Gold);
                break;
            case ShopInfo.eType.Seed:
                if (index == 4) Create_object(base.gameObject, "ManySeed1", coordinate, eBlendMode);
                else if (index == 5) Create_object(base.gameObject, "ManySeed2", coordinate, eBlendMode);
                else Create_image(base.gameObject, atlas_["grid"], "Menu_Shop_IMG_Seed_0" + index, coordinate, eBlendMode);
                goClickUp.Get<UISprite>("unit").spriteName = "Menu_IMG_StarGem";
                goClickUp.Get<UILabel>("price").text = string.Format("{0:N0}", info.Price_Star);
                base.gameObject.Get<UILabel>("count").text = string.Format("{0:N0}", info.Sell_Seed);
                break;
        }
        // Registers ClickButton by name on the buy button; nothing in this class calls it
        // directly.
        Create_button(goClickUp, "ClickButton");
    }

    IEnumerator ClickButton()
    {
        // isGridWorking_ is static, so while any row's purchase is in progress, clicks on every
        // CashShopItem are ignored.
        if (isGridWorking_)
            yield break;

        // The finally block drops the wait and cover popups and releases the flag once the type
        // coroutine ends, including when it stops early on a declined confirm or an error.
        try
        {
            isGridWorking_ = true;

            SceneMgr.menu.Mgr.btnClickSound();

            UIPopupMgr.Cover_On();
            UIPopupMgr.Wait_On();

            switch (Info_.Type)
            {
                case ShopInfo.eType.Star:
                    yield return StartCoroutine(ClickButton_Star());
                    break;
                case ShopInfo.eType.Gold:
                    yield return StartCoroutine(ClickButton_Gold());
                    break;
                case ShopInfo.eType.Seed:
                    yield return StartCoroutine(ClickButton_Seed());
                    break;
            }
        }
        finally
        {
            UIPopupMgr.Wait_Off();
            UIPopupMgr.Cover_Off();
            isGridWorking_ = false;
        }
    }

    IEnumerator ClickButton_Star()
    {
        int yesNo = 0;
        string msg = string.Format(Table.GetText(1020002, "별 {0:N0} 개를\n구입 하실건가요?"), Info_.Sell_Star);
        yield return StartCoroutine(UIPopupMgr.SetImageYesNo("Menu_Shop_IMG_Cash_01", msg, r => { yesNo = r; }, false));
        // Any answer other than 1 from the confirm popup ends the purchase before billing starts.
        if (yesNo != 1) yield break;

        // result is a state flag set by the billing callbacks: 0 while pending, 1 on success and
        // -1 on failure. The loop below polls it every 0.1 seconds.
        int result = 0;
        string szChargeID = string.Empty;
        SimpleJSON.JSONNode json = null;
        string prodId = Database.Inst.GetProdID(Info_.ID.ToString());

        MobileManager.Instance.BillingPurchase(
            prodId,
            j =>
            {
                result = 1;
                json = j;
            },
            j =>
            {
                result = -1;
                json = j;
            });

        while (result == 0)
            yield return new WaitForSeconds(0.1f);

        if (result == -1)
        {
            msg = "Purchase Error - " + MobileManager.Instance.GetPurchaseFailMessage(json);
            yield return StartCoroutine(UIPopupMgr.SetYes(msg));
            yield break;
        }

        // verify receipt
        result = -1;
        // For the server calls the meaning changes: -1 is pending, 0 is success and any other
        // value is an error code passed to ShowError, so result is reset to -1 before each
        // request. Verification takes the billing JSON and returns the charge ID that the cash-buy
        // request needs.
        Network.Inst.VerifyReceipt(0, false, Info_.ID, json, s => { result = 0; szChargeID = s; }, e => result = e);
        while (result == -1)
            yield return new WaitForSeconds(0.1f);

        if (result != 0)
        {
            yield return StartCoroutine(UIPopupMgr.ShowError((uint)result));
            yield break;
        }

        // cash buy
        result = -1;
        // The cash-buy request sends the star amount, the cash price and the charge ID from
        // verification; res is set only on success.
        SHOPCashBuyRES res = null;
        Network.Inst.SendSHOPCashBuyREQ(Info_.Sell_Star, Info_.Price_Cash, szChargeID, 
            r => { result = 0; res = r; }, e => result = e);
        while (result == -1)
            yield return new WaitForSeconds(0.1f);

        if (result != 0)
        {
            yield return StartCoroutine(UIPopupMgr.ShowError((uint)result));
            yield break;
        }

        // The success popup is shown before the balance is updated, and the new star balance comes
        // from the server reply rather than being computed here.
        msg = string.Format("별 {0:N0} 개를\n구입 하였습니다!", Info_.Sell_Star);
        yield return StartCoroutine(UIPopupMgr.SetYes(msg));
        Database.USERInfo dbu = Database.userInfo;
        dbu.Cash = res.uiOwnCash;
    }

    IEnumerator ClickButton_Gold()
    {
        UIMenuMgr Mgr = SceneMgr.menu.Mgr;
        if (Mgr == null) yield break;

        string AskMsg = string.Empty;
        AskMsg = string.Format(Table.GetText(1020010, "{0:N0} 골드를\n구입 하실건가요?"), Info_.Sell_Gold);

        int yesNo = 0;
        yield return StartCoroutine(UIPopupMgr.SetImageYesNo("Menu_Shop_IMG_Gold_01", AskMsg, r => { yesNo = r; }, false));
        if (yesNo != 1) yield break;

        uint uiSpentCash = 0, uiBuyGold = 0, uiBuySeed = 0;
        // Gold costs Price_Star, checked against dbu.Cash: with Price_Star 30 and Cash 20, the
        // not-enough-stars popup shows and no request is sent. uiBuySeed stays 0, so the exchange
        // grants only gold.
        uiSpentCash = Info_.Price_Star;
        uiBuyGold = Info_.Sell_Gold;

        Database.USERInfo dbu = Database.userInfo;
        if (dbu.Cash < uiSpentCash)
        {
            AskMsg = string.Format(Table.GetText(1020003, "별이 부족합니다."), new object[0]);
            yield return StartCoroutine(UIPopupMgr.SetYes(AskMsg));
            yield break;
        }

        // The menu manager handles the exchange reply. Waiting on Cor_Net_Waiting keeps
        // ClickButton's popups and row lock in place until it ends.
        Mgr.SendSHOPCurrencyExchangeREQ(uiSpentCash, uiBuyGold, uiBuySeed);
        yield return StartCoroutine(Mgr.Cor_Net_Waiting());
    }

    IEnumerator ClickButton_Seed()
    {
        UIMenuMgr Mgr = SceneMgr.menu.Mgr;
        if (Mgr == null) yield break;

        string AskMsg = string.Empty;
        AskMsg = string.Format(Table.GetText(1020011, "씨앗 {0:N0} 개를\n구입 하실건가요?"), Info_.Sell_Seed);

        int yesNo = 0;
        yield return StartCoroutine(UIPopupMgr.SetImageYesNo("Menu_Shop_IMG_Seed_01", AskMsg, r => { yesNo = r; }, false));
        if (yesNo != 1) yield break;

        uint uiSpentCash = 0, uiBuyGold = 0, uiBuySeed = 0;
        // Mirrors the gold path with uiBuyGold left at 0, so the same exchange request grants only
        // seed.
        uiSpentCash = Info_.Price_Star;
        uiBuySeed = Info_.Sell_Seed;

        Database.USERInfo dbu = Database.userInfo;
        if (dbu.Cash < uiSpentCash)
        {
            AskMsg = string.Format(Table.GetText(1020003, "별이 부족합니다."), new object[0]);
            yield return StartCoroutine(UIPopupMgr.SetYes(AskMsg));
            yield break;
        }

        Mgr.SendSHOPCurrencyExchangeREQ(uiSpentCash, uiBuyGold, uiBuySeed);
        yield return StartCoroutine(Mgr.Cor_Net_Waiting());
    }
}
