/*
 * Fills one gift-shop row for slot 1 to 5 from a ShopInfo. It picks an icon by item type and slot,
 * sets the price unit, price and amount labels, and wires the buy button. A click hands the stored
 * ShopInfo and the chosen icon name to the menu manager's gift-send screen. A static flag shared
 * by every row guards the click handler.
 */
using UnityEngine;
using System.Collections;

public class GiftShopItem : InGrid
{
	public ShopInfo Info_;
	private string spriteName_;

	/// <summary>
	/// Static, so a handler in progress on one row blocks clicks on every GiftShopItem row.
	/// </summary>
	public static bool isGridWorking_ = false;

	/// <summary>
	/// Loads the "grid" atlas once into the cache shared by all InGrid subclasses; later calls find
	/// the key and skip the load.
	/// </summary>
	void Awake()
	{
		if (!atlas_.ContainsKey("grid"))
		{
			atlas_.Add("grid", Resources.Load("UI/Atlas/menu_grid", typeof(UIAtlas)) as UIAtlas);
		}
	}

	public void Init(int index, ShopInfo info)
	{
		// Slots outside 1 to 5 leave the row untouched, since only those slots have icons.
		if (index < 1 || index > 5) return;

		// Called directly so the "grid" atlas is cached even if Unity has not yet run Awake on
		// this component.
		Awake();

		Info_ = info;
		GameObject go = gameObject.Get("btnBuy");

		const int tooltipDepth = 1;

		Vector3 pos = new Vector3(-165.0f, 0.0f, 0.0f);

		switch (info.Type)
		{
		case ShopInfo.eType.Star:
			// Slots 4 and 5 use prefabs instantiated under the row; slots 1 to 3 use an atlas
			// sprite, e.g. slot 2 gives "Menu_Shop_IMG_Cash_02".
			if (5 == index)
			{
				spriteName_ = "ManyStar2";
				Create_object(gameObject, spriteName_, pos, tooltipDepth);
			}
			else if (4 == index)
			{
				spriteName_ = "ManyStar1";
				Create_object(gameObject, spriteName_, pos, tooltipDepth);
			}
			else
			{
				spriteName_ = "Menu_Shop_IMG_Cash_0" + index;
				Create_image(gameObject, atlas_["grid"], spriteName_, pos, tooltipDepth);
			}

            go.Get<UISprite>("unit").spriteName = "Menu_Shop_IMG_Won";
			// Stars are priced in Price_Cash, while gold and seed below use Price_Star; N0 adds
			// the culture's group separators, e.g. 12000 shows as 12,000 in an English culture.
			go.Get<UILabel>("price").text = string.Format("{0:N0}", info.Price_Cash);
			gameObject.Get<UILabel>("count").text = string.Format("{0:N0}", info.Sell_Star);
			break;

		case ShopInfo.eType.Gold:
			if (5 == index)
			{
				spriteName_ = "ManyGold2";
				Create_object(gameObject, spriteName_, pos, tooltipDepth);
			}
			else if (4 == index)
			{
				spriteName_ = "ManyGold1";
				Create_object(gameObject, spriteName_, pos, tooltipDepth);
			}
			else
			{
				spriteName_ = "Menu_Shop_IMG_Gold_0" + index;
				Create_image(gameObject, atlas_["grid"], spriteName_, pos, tooltipDepth);
			}

            go.Get<UISprite>("unit").spriteName = "Menu_IMG_StarGem";
			go.Get<UILabel>("price").text = string.Format("{0:N0}", info.Price_Star);
			gameObject.Get<UILabel>("count").text = string.Format("{0:N0}", info.Sell_Gold);
			break;

		case ShopInfo.eType.Seed:
			if (5 == index)
			{
				spriteName_ = "ManySeed2";
				Create_object(gameObject, spriteName_, pos, tooltipDepth);
			}
			else if (4 == index)
			{
				spriteName_ = "ManySeed1";
				Create_object(gameObject, spriteName_, pos, tooltipDepth);
			}
			else
			{
				spriteName_ = "Menu_Shop_IMG_Seed_0" + index;
				Create_image(gameObject, atlas_["grid"], spriteName_, pos, tooltipDepth);
			}

            go.Get<UISprite>("unit").spriteName = "Menu_IMG_StarGem";
			go.Get<UILabel>("price").text = string.Format("{0:N0}", info.Price_Star);
			gameObject.Get<UILabel>("count").text = string.Format("{0:N0}", info.Sell_Seed);
			break;
		}
		// The button is wired even when info.Type matches no case; then no icon was made and the
		// labels keep their prefab text.
		Create_button(go, "ClickButton");
	}

	IEnumerator ClickButton()
	{
		if (isGridWorking_) yield break;

		// The flag is cleared in finally, so the early exit when the menu manager is null still
		// releases it.
		try
		{
			isGridWorking_ = true;

			UIMenuMgr Mgr = SceneMgr.menu.Mgr;
			if (null == Mgr) yield break;
			Mgr.btnClickSound();

			Mgr.ShowShopGiftSend(Info_, spriteName_);
		}
		finally
		{
			isGridWorking_ = false;
		}
	}
}
