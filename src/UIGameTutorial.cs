/*
 * Runs an in-game tutorial as a chain of coroutine pages, Page06 to Page30. Each page sets masks,
 * a Table message and a touch mark, then waits for a tap on the cover, a flag set by onResetSeesaw
 * or onQuickDown, or a game-state condition polled every frame, and then starts the next page.
 * Start must run before StartTutorial, which supplies the managers and the UITouch whose CanDrag
 * and CanShowNext flags the pages toggle. SplitCollider and RestoreCollider open and close a hole
 * in the cover, so taps reach only the highlighted control.
 */
using UnityEngine; 
using System.Collections;

public class UIGameTutorial : UIBase
{
	/// <summary>
	/// Full-screen cover whose click handler, added in Start, ends WaitClick; its tint and collider
	/// change from page to page.
	/// </summary>
	GameObject cover_;
	GameObject maskHP_;
	GameObject maskWeight_;
	GameObject maskSelWeight_;
	GameObject maskHammer_;
	GameObject maskDrop_;
	GameObject maskLeftPan_;
	GameObject devi_;
	UILabel desc_;
	GameObject touchMark_;
	bool clicked_ = false; 
	bool hammerClicked_ = false;
	bool quickDownClicked_ = false;
	GameManager gameMan_;
	ItemManager itemMan_;
	UITouch touch_;
	
	void Start()
	{ 
		// When Init returns false, Start stops before looking up any control, so every field stays
		// null.
		if(!Init("UI/ui_game_tutorial")) return;
		
		// anchors //
		cover_ = GetGameObject("cover");
		maskHP_ = GetGameObject(GetAnchor("top"),"maskHP");
		GameObject bottom = GetAnchor("bottom");
		maskWeight_ = GetGameObject(bottom,"maskWeight");
		maskSelWeight_ = GetGameObject(bottom,"maskSelWeight");
		maskHammer_ = GetGameObject(bottom,"maskHammer");
		maskDrop_ = GetGameObject(bottom,"maskDrop");
		maskLeftPan_ = GetGameObject(bottom,"maskLeftPan");
		devi_ = GetGameObject(bottom,"devi");
		desc_ = GetUIComponent<UILabel>(devi_,"desc");
		touchMark_ = GetGameObject(bottom,"touch");
		
		// Every tap on the cover reaches OnClick. While SplitCollider has the cover collider
		// turned off, the four strips it creates take over that role.
		UIEventTrigger trigger = cover_.AddComponent<UIEventTrigger>();
		trigger.onClick.Add(new EventDelegate(OnClick));
	}
	
	public void StartTutorial(GameManager gameMan, UITouch touch)
	{
		gameMan_ = gameMan;
		itemMan_ = gameMan_.itemMan_;
		touch_ = touch;
		
		cover_.Show();
		// Each page starts its successor itself, so this single call runs the whole tutorial.
		StartCoroutine(Page06());
	}
	
	private void CreateSprite(UISprite root, float x, float y, float width, float height)
	{
		UISprite sprite = NGUITools.AddChild<UISprite>(root.gameObject);
		sprite.atlas = root.atlas;
		sprite.spriteName = "transparent";
		sprite.width = (int)width;
		sprite.height = (int)height;
		sprite.transform.localPosition = new Vector3(x, y, 0.0f);
		
		NGUITools.AddWidgetCollider(sprite.gameObject);
		UIEventTrigger trigger = sprite.gameObject.AddComponent<UIEventTrigger>();
		trigger.onClick.Add(new EventDelegate(OnClick));
	}
	
	/// <summary>
	/// Turns off the cover collider and adds four transparent clickable strips around src. Taps
	/// outside src still reach OnClick, while the area over src stays open to the control beneath.
	/// </summary>
	private void SplitCollider(GameObject org, GameObject src)
	{
		UISprite orgRoot = org.GetComponent<UISprite>();
		org.collider.enabled = false;
		UIWidget srcRoot = src.GetComponent<UIWidget>();
		Vector3 pos = GetUIPos(src.transform.position, UIAnchor.Side.Center);
		// Screens with a width-to-height ratio above 0.6 stretch the vertical position by
		// ratio/0.6. For example, a ratio of 0.75 gives 1.25, so a pos.y of 160 becomes 200.
		float scale = (float)Screen.width / (float)Screen.height;
		if(scale > 0.6f) scale /= 0.6f; else scale = 1.0f;
		pos.y *= scale;
		// top
		float t1 = orgRoot.height * 0.5f;
		float t2 = pos.y + srcRoot.height * 0.5f;
		// With a cover 960 high and a src 100 high at y 200, t1 is 480 and t2 is 250, so the top
		// strip is 230 high and centred at 365. The bottom strip runs from 150 down to -480, so it
		// is 630 high and centred at -165.
		CreateSprite(orgRoot, 0, (t1 + t2) * 0.5f, orgRoot.width, t1 - t2);
		// bottom
		float b1 = pos.y - srcRoot.height * 0.5f;
		float b2 = -t1;
		CreateSprite(orgRoot, 0, (b1 + b2) * 0.5f, orgRoot.width, b1 - b2);
		// left
		float l1 = orgRoot.width * 0.5f;
		float l2 = pos.x + srcRoot.width * 0.5f;
		// This strip lies on the positive-x side, from src's edge to the cover's edge, spanning
		// only src's height at its y; the next strip mirrors it on the negative-x side.
		CreateSprite(orgRoot, (l1 + l2) * 0.5f, pos.y, l1 - l2, srcRoot.height);
		// right
		float r1 = pos.x - srcRoot.width * 0.5f;
		float r2 = -l1;
		CreateSprite(orgRoot, (r1 + r2) * 0.5f, pos.y, r1 - r2, srcRoot.height);
	}
	
	/// <summary>
	/// Re-enables the cover collider and hides every child of the cover, which includes the strips
	/// SplitCollider added. They are hidden, not destroyed, so each later split adds four more
	/// children.
	/// </summary>
	private void RestoreCollider(GameObject org)
	{
		org.collider.enabled = true;
		Transform root = org.transform;
		for(int i = 0; i < root.childCount; i++)
		{
			Transform t = root.GetChild(i);
			if(t) t.gameObject.Hide();
		}
	}
	
	void ShowBackground()
	{
		cover_.GetComponent<UISprite>().color = new Color(0, 0, 0, 0.5f);
	}
	
	void HideBackground()
	{
		cover_.GetComponent<UISprite>().color = new Color(0, 0, 0, 0.01f);
	}
	
	void ShowMessage(uint descId, float yOffset = 0.0f)
	{
		// The offset moves the message box and stays applied: Page24 shifts it by -384 and Page25
		// by +384, which brings it back.
		if(yOffset != 0.0f)
		{
			Vector3 pos = devi_.transform.localPosition;
			pos.y += yOffset;
			devi_.transform.localPosition = pos;
		}
		
		devi_.Show();		
		desc_.text = Table.GetText(descId);
	}
	
	void HideMessage()
	{
		devi_.Hide();
	}
	
	void ShowTouchMark(Vector3 pos)
	{
		touchMark_.Show(pos);
		pos.y += 10.0f;
		// Loop style makes the mark move repeatedly from pos to 10 units above it until
		// HideTouchMark hides it.
		TweenPosition.Begin(touchMark_, 0.5f, pos).style = UITweener.Style.Loop;
	}
	
	void HideTouchMark()
	{
		touchMark_.Hide();
	}
	
	void OnClick()
	{
		clicked_ = true;
	}
	
	IEnumerator WaitClick()
	{
		// Clearing the flag first means a tap made before this wait does not count; the flag is
		// then polled every 0.1 s until OnClick sets it.
		clicked_ = false;
		WaitForSeconds wait = new WaitForSeconds(0.1f);
		while(clicked_ == false)
		{
			yield return wait;
		}
	}
	
	void onResetSeesaw()
	{
		hammerClicked_ = true;
	}
	
	IEnumerator WaitHammerClick()
	{
		// Same pattern as WaitClick, but ended by onResetSeesaw; Page24 waits on it.
		hammerClicked_ = false;
		WaitForSeconds wait = new WaitForSeconds(0.1f);
		while(hammerClicked_ == false)
		{
			yield return wait;
		}
	}
	
	void onQuickDown()
	{
		quickDownClicked_ = true;
	}
	
	IEnumerator WaitDownClick()
	{
		quickDownClicked_ = false;
		WaitForSeconds wait = new WaitForSeconds(0.1f);
		while(quickDownClicked_ == false)
		{
			yield return wait;
		}
	}

	IEnumerator Page06()
	{
		ShowBackground();
		ShowMessage(3000005u);
		yield return StartCoroutine(WaitClick());
		StartCoroutine(Page07());
	}
	
	IEnumerator Page07()
	{
		ShowMessage(3000006u);
		yield return StartCoroutine(WaitClick());
		StartCoroutine(Page08());
	}
	
	IEnumerator Page08()
	{
		ShowMessage(3000007u);
		yield return StartCoroutine(WaitClick());
		StartCoroutine(Page09());
	}
	
	IEnumerator Page09()
	{
		HideBackground();
		HideMessage();
		// Drops one generated item, polls at the end of each frame until the game counts one item,
		// then pauses 0.5 s before the next page.
		Transform trans = itemMan_.GenerateItem(35, false);
		trans.GetComponent<Item>().Down(null);
		while(true)
		{
			yield return new WaitForEndOfFrame();
			if(gameMan_.GetItemCount(false) == 1) break;
		}
		yield return new WaitForSeconds(0.5f);
		StartCoroutine(Page10());
	}
	
	IEnumerator Page10()
	{
		ShowBackground();
		ShowMessage(3000008u);
		maskWeight_.Show();
		yield return StartCoroutine(WaitClick());
		StartCoroutine(Page11());
	}
	
	IEnumerator Page11()
	{
		ShowMessage(3000009u);
		yield return StartCoroutine(WaitClick());
		StartCoroutine(Page12());
	}
	
	IEnumerator Page12()
	{
		ShowMessage(3000010u);
		yield return StartCoroutine(WaitClick());
		maskWeight_.Hide();
		maskSelWeight_.Show();
		ShowTouchMark(new Vector3(0, 202, 0));
		// With dragging off and CanShowNext on, a tap on the weight only calls
		// WeightManager.ShowNext. This repeats until GetWeight returns 10.
		touch_.CanDrag = false;
		touch_.CanShowNext = true;
		SplitCollider(cover_, maskSelWeight_);
		while(true)
		{
			yield return new WaitForEndOfFrame();
			if(gameMan_.weightMan_.GetWeight() == 10) break;
		}
		RestoreCollider(cover_);
		StartCoroutine(Page13());
	}
	
	IEnumerator Page13()
	{
		HideTouchMark();
		ShowMessage(3000011u);
		maskLeftPan_.Show();
		touch_.CanDrag = true;
		touch_.CanShowNext = false;
		SplitCollider(cover_, maskSelWeight_);
		while(true)
		{
			yield return new WaitForEndOfFrame();
            // The page ends when GetWeight(false) exceeds GetWeight(true) by exactly 25; any other
            // difference keeps it polling.
            int diff = gameMan_.GetWeight(false)-gameMan_.GetWeight(true);
			if(diff == 25) break;
		}
		RestoreCollider(cover_);
		StartCoroutine(Page14());
	}
	
	IEnumerator Page14()
	{
		ShowMessage(3000012u);
		maskLeftPan_.Hide();
		ShowTouchMark(new Vector3(0, 202, 0));
		touch_.CanDrag = false;
		touch_.CanShowNext = true;
		SplitCollider(cover_, maskSelWeight_);
		while(true)
		{
			yield return new WaitForEndOfFrame();
			if(gameMan_.weightMan_.GetWeight() == 25) break;
		}
		RestoreCollider(cover_);
		StartCoroutine(Page15());
	}
	
	IEnumerator Page15()
	{
		HideTouchMark();
		ShowMessage(3000013u);
		maskLeftPan_.Show();
		touch_.CanDrag = true;
		touch_.CanShowNext = false;
		SplitCollider(cover_, maskSelWeight_);
		while(true)
		{
			yield return new WaitForEndOfFrame();
			// A total of either 0 or 35 on the true side ends this page.
			if(gameMan_.GetWeight(true) == 0 || gameMan_.GetWeight(true) == 35) break;
		}
		RestoreCollider(cover_);
		StartCoroutine(Page16());
	}
	
	IEnumerator Page16()
	{
		HideBackground();
		HideMessage();
		maskLeftPan_.Hide();
		maskSelWeight_.Hide();
		yield return new WaitForSeconds(1.5f);
		StartCoroutine(Page17());
	}
	
	IEnumerator Page17()
	{
		ShowBackground();
		ShowMessage(3000014u);
		yield return StartCoroutine(WaitClick());
		StartCoroutine(Page18());
	}
	
	IEnumerator Page18()
	{
		ShowMessage(3000015u);
		yield return StartCoroutine(WaitClick());
		StartCoroutine(Page19());
	}
	
	IEnumerator Page19()
	{
		HideBackground();
		HideMessage();
		// Five items are dropped 0.5 s apart, then the page waits until GetItemCount(false)
		// reports five.
		for(int i = 0; i < 5; i++)
		{
			Transform trans = itemMan_.GenerateItem(25, false);
			trans.GetComponent<Item>().Down(null);
			yield return new WaitForSeconds(0.5f);
		}
		while(true)
		{
			yield return new WaitForEndOfFrame();
			if(gameMan_.GetItemCount(false) == 5) break;
		}
		StartCoroutine(Page20());
	}
	
	IEnumerator Page20()
	{
		yield return new WaitForSeconds(1.5f);
		StartCoroutine(Page21());
	}
	
	IEnumerator Page21()
	{
		ShowBackground();
		ShowMessage(3000016u);
		maskHP_.Show();
		yield return StartCoroutine(WaitClick());
		StartCoroutine(Page22());
	}
	
	IEnumerator Page22()
	{
		maskHP_.Hide();
		ShowMessage(3000017u);
		yield return StartCoroutine(WaitClick());
		StartCoroutine(Page23());
	}
	
	IEnumerator Page23()
	{
		HideBackground();
		HideMessage();
		for(int i = 0; i < 4; i++)
		{
			Transform trans = itemMan_.GenerateItem(25, false);
			trans.GetComponent<Item>().Down(null);
			yield return new WaitForSeconds(0.5f);
		}
		while(true)
		{
			yield return new WaitForEndOfFrame();
			if(gameMan_.GetItemCount(false) == 4) break;
		}
		StartCoroutine(Page24());
	}
	
	IEnumerator Page24()
	{
		ShowBackground();
		ShowMessage(3000018u, -384);
		maskHammer_.Show();
		ShowTouchMark(new Vector3(0, 502, 0));
		SplitCollider(cover_, maskHammer_);
		// Unlike other pages, this one is ended by onResetSeesaw, not by a tap on the cover or its
		// strips.
		yield return StartCoroutine(WaitHammerClick());
		RestoreCollider(cover_);
		StartCoroutine(Page25());
	}
	
	IEnumerator Page25()
	{
		HideTouchMark();
		maskHammer_.Hide();
		ShowMessage(3000019u, 384);
		maskHP_.Show();
		yield return StartCoroutine(WaitClick());
		StartCoroutine(Page26());
	}
	
	IEnumerator Page26()
	{
		maskHP_.Hide();
		ShowMessage(3000020u);
		yield return StartCoroutine(WaitClick());
		StartCoroutine(Page27());
	}
	
	IEnumerator Page27()
	{
		HideBackground();
		HideMessage();
		Transform trans = itemMan_.GenerateItem(3, false, 20.0f);
		trans.GetComponent<Item>().Down(gameMan_.UIGame_.GetNextItemTouch());
		trans.GetComponent<Item>().ShowModel(true);
		yield return new WaitForSeconds(2.0f);
		StartCoroutine(Page28());
	}
	
	IEnumerator Page28()
	{
		ShowBackground();
		ShowMessage(3000021u);
		maskDrop_.Show();
		ShowTouchMark(new Vector3(0, 302, 0));
		SplitCollider(cover_, maskDrop_);
		// Ends once onQuickDown sets its flag; taps elsewhere only set clicked_, which this wait
		// ignores.
		yield return StartCoroutine(WaitDownClick());
		RestoreCollider(cover_);
		StartCoroutine(Page29());
	}
	
	IEnumerator Page29()
	{
		HideBackground();
		HideMessage();
		maskDrop_.Hide();
		HideTouchMark();
		while(true)
		{
			yield return new WaitForEndOfFrame();
			if(gameMan_.GetItemCount(false) == 1) break;
		}
		yield return new WaitForSeconds(1.0f);
		StartCoroutine(Page30());
	}
	
	IEnumerator Page30()
	{
		ShowBackground();
		ShowMessage(3000022u);
		yield return StartCoroutine(WaitClick());
		
        Database.USERInfo dbu = Database.userInfo;			
		// The tap on the last message decides the exit. ucTutorial 2 goes to the lobby. A network
		// session whose user info has arrived asks the server for the tutorial gift. Any other
		// case sets ucTutorial to 1 and loads SeesawPang directly.
		if(dbu.ucTutorial == 2)
		{
			SceneMgr.LoadLevel("Lobby");
		}
		else if(Network.isNetwork && Network.Inst.State == NetworkState.USER_Info_Received)
		{
			SendUSERTutorialGiftREQ();
		}
		else
		{
			Database.userInfo.ucTutorial = 1;
			SceneMgr.Inst.isDestroyDone = true;
			Application.LoadLevel("SeesawPang");
		}
	}
	

	void SendUSERTutorialGiftREQ()
	{
		// The response handler is registered before the request goes out, so a quick reply finds
		// it in place.
		Network.Inst.AddDelegate(SID.USER, MID.USER_TUTORIAL_GIFT_RES, RecvUSERTutorialGiftRES, ErrorUSERTutorialGiftRES);
		Network.Inst.Send(SID.USER, MID.USER_TUTORIAL_GIFT_REQ);
	}
	
	void RecvUSERTutorialGiftRES(byte[] buf)
	{
		// Removing the handler first makes it one-shot; the same removal in the error handler lets
		// a retry register it again.
		Network.Inst.RemoveDelegate(SID.USER, MID.USER_TUTORIAL_GIFT_RES);
		Database.userInfo.ucTutorial = 1;
		SceneMgr.Inst.isDestroyDone = true;
		Application.LoadLevel("SeesawPang");
	}
	
	void ErrorUSERTutorialGiftRES(ushort result)
	{
		Network.Inst.RemoveDelegate(SID.USER, MID.USER_TUTORIAL_GIFT_RES);
		// Only result 10025 still completes the tutorial; any other error is shown and the last
		// page waits for a touch to ask again.
		if(result == 10025)
		{
			Database.userInfo.ucTutorial = 1;
			SceneMgr.Inst.isDestroyDone = true;
			Application.LoadLevel("SeesawPang");			
		}
		else
		{
			StartCoroutine(UIPopupMgr.ShowError(result));
			StartCoroutine(Page30());
		}
	}
}
