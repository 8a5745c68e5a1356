/*
 * Drives one cell of the item shop grid. Init(info) compares the user's level with the item's
 * Con_Level. Unlocked items register in the static grid_ by ID and get a background, price, owned
 * count and item prefab, while locked ones show "?" and the required level. ClickButton toggles
 * the cell's pick marker and recomputes the totals over grid_, and GetItemBuyList and
 * GetItemUseList read the same markers to build request lists. Owned counts and the user's level
 * come from Database.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ShopItem : InGrid
{
	public ShopItemInfo Info_;
	public GameObject pick_;
    
	/// <summary>
	/// Keyed by item ID and shared by all cells. Init uses Add, so registering an ID already
	/// present throws. Locked cells never enter it.
	/// </summary>
	public static Dictionary<uint,ShopItem> grid_ = new Dictionary<uint, ShopItem>();

	void Awake()
	{
        if (grid_ == null)
        {
            grid_ = new Dictionary<uint, ShopItem>();
        }

		if(!atlas_.ContainsKey("grid"))
		{
			atlas_.Add("grid", Resources.Load("UI/Atlas/menu_grid", typeof(UIAtlas)) as UIAtlas);
		}
		
		if(!fonts_.ContainsKey("NGEB"))
		{
			fonts_.Add("NGEB", Resources.Load("UI/Font/NGEB", typeof(UIFont)) as UIFont);
		}
		
		if(!fonts_.ContainsKey("ItemNum"))
		{
			fonts_.Add("ItemNum", Resources.Load("UI/Font/menu_grid_Menu_T_ItemNum", typeof(UIFont)) as UIFont);
		}
	}

    /// <summary>
    /// Collects picked items that are not yet in Database.itemList, each with quantity 1 and both
    /// prices copied. For example, a picked item costing 300 gold and 0 stars gives one entry with
    /// uiSpentGold 300.
    /// </summary>
    public static List<SHOPItemBuyREQ.Item> GetItemBuyList()
    {
        List<SHOPItemBuyREQ.Item> _new = new List<SHOPItemBuyREQ.Item>();
        if (grid_ == null)
        {
            return _new;
        }

        Dictionary<uint, USERItemListRES.Item> _i = Database.itemList.list;

        foreach (ShopItem si in grid_.Values)
        {
            if (si.pick_.activeSelf == false)
                continue;

            if (_i.ContainsKey(si.Info_.ID))
                continue;

            SHOPItemBuyREQ.Item _item = new SHOPItemBuyREQ.Item();
            _item.uiItemID = si.Info_.ID;
            _item.uiItemValue = 1;
            _item.uiSpentCash = si.Info_.Price_Star;
			_item.uiSpentGold = si.Info_.Price_Gold;
            
            _new.Add(_item);
        }
        return _new;
    }

	/// <summary>
	/// Sends every picked item with quantity 1, whether owned or not, except IDs 10000, 10001 and
	/// 20000.
	/// </summary>
	public static List<USERItemUseREQ.Item> GetItemUseList()
    {
        List<USERItemUseREQ.Item> _new = new List<USERItemUseREQ.Item>();
        if (grid_ == null)
        {
            return _new;
        }

		foreach (ShopItem si in grid_.Values)
		{
			if (si.pick_.activeSelf == false)
                continue;

			switch(si.Info_.ID)
			{
    		case 10000:
    		case 10001:
    		case 20000:
				continue;
    		}
                
			USERItemUseREQ.Item _item = new USERItemUseREQ.Item();
			_item.uiItemID = si.Info_.ID;
			_item.uiItemValue = 1;

			_new.Add(_item);
		}
		return _new;
    }

	/// <summary>
	/// The check is inclusive: level 5 against Con_Level 5 unlocks the item.
	/// </summary>
	bool CheckLicense()
	{
		if(Database.userInfo.Level >= Info_.Con_Level)
		{
			return true;
		}
		return false;
	}

	public void Init(ShopItemInfo info)
	{
		Awake();

		Info_ = info;
		
		if(CheckLicense())
		{
			// pick_ is set only for unlocked cells. Locked cells stay out of grid_, so the static
			// lists and the click totals never read their unset pick_.
			grid_.Add(info.ID, this);
			pick_ = gameObject.Get("icon/pick");
            
			Init_Open();
		}
		else
		{
			Init_Close();
		}
	}

    /// <summary>
    /// Refreshes the owned-count label of an unlocked cell, creating it under icon just above the
    /// pick marker if icon/Label is not found. Does nothing when the item is not owned.
    /// </summary>
    public void Init()
    {
		if(Database.itemList.list.ContainsKey(Info_.ID))
		{
            UILabel label = gameObject.Get<UILabel>("icon/Label");

            if (!label)
			{
                int depth = pick_.Get<UISprite>().depth;

                GameObject parent = gameObject.Get("icon");

                label = NGUITools.AddWidget<UILabel>(parent);
                label.bitmapFont = fonts_["ItemNum"];
                label.fontSize = label.defaultFontSize;
                label.overflowMethod = UILabel.Overflow.ResizeFreely;
                label.pivot = UIWidget.Pivot.Right;
                label.transform.localPosition = new Vector3(40f, 36f, 0f);
                label.depth = ++depth;
            }

            label.text = string.Format("+{0}", Database.itemList.list[Info_.ID].uiRemainCnt);
		}
    }

	void Init_Open()
	{
		UISprite sprite;
        UILabel label;

        // Widgets added below take depths counting up from the pick marker's depth, so they draw
        // above it.
        int depth = pick_.Get<UISprite>().depth;

        sprite = gameObject.Get<UISprite>("icon");
        GameObject parent = sprite.gameObject;
        switch(Info_.ID)
        {
        case 10000:
        case 10001:
        case 10002:
        case 10003:
        case 10004:
        case 10005:
            sprite.spriteName = "Item_Effect_BG_1";
            break;
		case 10006:
		case 10007:
            sprite.spriteName = "Item_Effect_BG_2";
			break;
		case 10009:
		case 20000:
			sprite.spriteName = "Item_Effect_BG_3";
			break;
        }
        Create_button(parent, "ClickButton");

		sprite = gameObject.Get<UISprite>("unit");
		label = gameObject.Get<UILabel>("cost");

		// Gold wins when both prices are set; with both at zero, the unit sprite and cost text are
		// left unchanged.
		if(Info_.Price_Gold > 0)
		{
			sprite.spriteName = "Menu_Result_IMG_Gold";
			label.text = string.Format("{0}", Info_.Price_Gold);
		}
		else if(Info_.Price_Star > 0)
		{
			sprite.spriteName = "Menu_Result_IMG_Star";
			label.text = string.Format("{0}", Info_.Price_Star);
		}
		
		Database.USERInfo user = Database.userInfo;
		Database.SHOPItemList itemList = Database.itemList;
		
		// ID 20000 with ucAddSec above 0 gets a level frame and an "n/20" label padded to two
		// places, so 7 shows " 7/20". Otherwise an owned item shows its remaining count, such as
		// "+3".
		if(Info_.ID == 20000 && user.ucAddSec > 0)
		{
			sprite = NGUITools.AddWidget<UISprite>(parent);
			sprite.atlas = atlas_["grid"];
			sprite.spriteName = "Menu_Frame_ItemLV";
			sprite.transform.localPosition = new Vector3(0f, -25f, 0f);
			sprite.depth = ++depth;
			sprite.MakePixelPerfect();
			
			label = NGUITools.AddWidget<UILabel>(parent);
			label.bitmapFont = fonts_["NGEB"];
			label.fontSize = 16;
			label.text = string.Format("{0,2}/20", Database.userInfo.ucAddSec);
			label.color = new Color(147f/255f,68f/255f,21f/255f);
			label.overflowMethod = UILabel.Overflow.ResizeFreely;
			label.pivot = UIWidget.Pivot.Left;
			label.transform.localPosition = new Vector3(-20f, -25f, 0f);
            label.depth = ++depth;
		}
		else if(itemList.list.ContainsKey(Info_.ID))
		{
            label = NGUITools.AddWidget<UILabel>(parent);
            label.bitmapFont = fonts_["ItemNum"];
            label.fontSize = label.defaultFontSize;
            label.text = string.Format("+{0}", itemList.list[Info_.ID].uiRemainCnt);
            label.overflowMethod = UILabel.Overflow.ResizeFreely;
            label.pivot = UIWidget.Pivot.Right;
            label.transform.localPosition = new Vector3(40f, 36f, 0f);
            label.depth = ++depth;
        }
		
		string path = "UI/Prefab/";
		switch (Info_.ID)
        {
        case 10000:
        	path += "ItemH1";
            break;
        case 10001:
        	path += "ItemH2";
            break;
        case 10002:
        	path += "ItemB1";
            break;
        case 10003:
        	path += "ItemT1";
            break;
        case 10004:
        	path += "ItemR1";
            break;
        case 10005:
        	path += "ItemF1";
            break;
        case 10006:
        	path += "ItemEXP1";
            break;
        case 10007:
        	path += "ItemG1";
            break;
        case 10009:
        	path += "ItemH1 1";
            break;
        case 20000:
        	path += "ItemT2";
            break;
        }
        
        // The prefab is parented under icon, its position and scale are reset, and it is put on
        // this cell's layer so the same camera draws it.
        GameObject prefab = Instantiate(Resources.Load(path)) as GameObject;
        prefab.name = Info_.Eng_Name;
        Transform pt = prefab.transform;
        pt.parent = parent.transform;
        pt.localPosition = Vector3.zero;
        pt.localScale = Vector3.one;
        NGUITools.SetLayer(prefab, gameObject.layer);
        prefab.SetActive(true);
        
        // Each prefab widget's depth is offset by the icon's depth so it stays above the icon:
        // with icon depth 10, widget depths 0 and 2 become 10 and 12.
        int startDepth = parent.Get<UISprite>().depth;
        int maxDepth = startDepth;
        UIWidget[] widgets = pt.GetComponentsInChildren<UIWidget>(true);
        if (widgets.Length > 0)
        {
            for (int i = 0; i < widgets.Length; i++)
            {
                widgets[i].depth += startDepth;
                if (widgets[i].depth > maxDepth)
                {
                    maxDepth = widgets[i].depth;
                }
            }
        }
        depth = ++maxDepth;
	}
	
    /// <summary>
    /// The level label is added on the cell itself at fixed depth 400; Con_Level 5 shows "Lv. 5"
    /// and 12 shows "Lv.12".
    /// </summary>
    void Init_Close()
    {
        UISprite sprite;
        UILabel label = gameObject.Get<UILabel>("cost");
        
        label.text = string.Format("?");
        
        sprite = gameObject.Get<UISprite>("unit");
        if(Info_.Price_Gold > 0)
        {
            sprite.spriteName = "Menu_Result_IMG_Gold";
        }
        else if(Info_.Price_Star > 0)
        {
            sprite.spriteName = "Menu_Result_IMG_Star";
        }
        
        label = NGUITools.AddWidget<UILabel>(gameObject);
        label.bitmapFont = fonts_["NGEB"];
        label.fontSize = 16;
        label.text = string.Format("Lv.{0,2}", Info_.Con_Level);
        label.color = new Color(147f/255f,68f/255f,21f/255f);
        label.overflowMethod = UILabel.Overflow.ResizeFreely;
        label.pivot = UIWidget.Pivot.Left;
        label.transform.localPosition = new Vector3(-20f, -22f, 0f);
        label.depth = 400;
    }

    /// <summary>
    /// Does nothing without a registered UIMenuMgr. A locked item only shows its description with
    /// the level it needs. Otherwise the pick marker toggles and the star and gold totals are
    /// summed again over every picked cell in grid_.
    /// </summary>
    IEnumerator ClickButton()
    {
        UIMenuMgr mgr = SceneMgr.menu.Mgr;

        if (mgr != null)
        {
            mgr.btnClickSound();

            if (!CheckLicense())
            {
                UILabel label = mgr.goLobby.itemShop.Get<UILabel>("explanation");
                label.text = string.Format(Table.GetText(1030004u, "{0}\n(Need Level:{1})"), Info_.Disc_Item, Info_.Con_Level);
            }
            else
            {
				// Item 20000 at 20 or more only shows the max-level text and is not picked.
				if(Info_.ID == 20000 && Database.userInfo.ucAddSec >= 20)
				{
                	UILabel label = mgr.goLobby.itemShop.Get<UILabel>("explanation");
					label.text = string.Format(Table.GetText(1030005u, "{0}\n(Max Level)"), Info_.Disc_Item);
					yield break;
				}
                
                pick_.SetActive(!pick_.activeSelf);
                
                uint star = 0, gold = 0;
                foreach (ShopItem si in grid_.Values)
                {
                    if (si.pick_.activeSelf)
                    {
                        star += si.Info_.Price_Star;
                        gold += si.Info_.Price_Gold;
                    }
                }

                UILabel totalStar = mgr.goLobby.itemShop.Get<UILabel>("totalStar");
                // N0 adds thousands separators, so 12500 shows as "12,500" in an English culture.
                totalStar.text = string.Format("{0:N0}", star);

                UILabel totalGold = mgr.goLobby.itemShop.Get<UILabel>("totalGold");
                totalGold.text = string.Format("{0:N0}", gold);

				UILabel uilabel = mgr.goLobby.itemShop.Get<UILabel>("explanation");
                // With anything picked, the explanation shows this item's description, even when
                // this click unpicked it while others stay picked. With nothing picked, it shows
                // the prompt text.
                if (star > 0 || gold > 0)
                {
					uilabel.text = Info_.Disc_Item;
                }
                else
                {
                    uilabel.text = Table.GetText(1030002u, "게임 중 사용할 아이템을 선택해 주세요.");
                }
            }
        }

        yield return null;
    }
}
