/*
 * Drives the Load scene through TestGame sessions: each test clicks scene paths, waits with
 * RunUntil until a label, a popup or Database and Network state shows the expected result, then
 * checks that Host.Errors stayed empty. Tests share on-disk state. NoticeDue clears the notice
 * flag in Settings, and a KakaoProfile.txt written into TestEnv.DataPath sets the profile and
 * friends used at sign-in and is deleted in finally. A session opened with returning: true
 * continues from what the previous session left. The last tests bypass the UI: one sends login
 * chain requests straight through Network.Inst, and one builds paged list replies byte by byte
 * with Page and feeds them to the Database lists.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The Load scene (UILoadMgr) as the player goes through it, then the rules they rest on: the
/// login chain's replies under the numbers their handlers are registered with, the paged lists in
/// Database, and the billing verify record kept until a verify answers.
/// </summary>
public class LoadTests
{
	/// <summary>
	/// Notice is the announcement popup's back button and Lobby is the button whose presence marks
	/// the lobby as shown; both are matched by Has and Click.
	/// </summary>
	const string Notice = "popupAnnounce/frame/btnBack", Lobby = "lobbyGroup/lobby/btnStart";

	/// <summary>
	/// Computed on each use so it follows TestEnv.DataPath; every test that writes this file
	/// deletes it in finally so later sessions sign in without it.
	/// </summary>
	static string ProfilePath { get { return Path.Combine(TestEnv.DataPath, "KakaoProfile.txt"); } }

	/// <summary>The notice shows at the next sign-in (Settings read from the test data folder).</summary>
	static void NoticeDue()
	{
		TestEnv.Init();
		// Clearing the flag makes the notice popup show at sign-in, which the Notice clicks in the
		// sign-in tests depend on.
		Settings.SetBool("doNotShowToday", false);
	}

	static void SignIn(TestGame game)
	{
		// The Kakao button only appears after the terms are accepted, as the intro test checks.
		game.Click("btnTnC");
		game.Click("btnKakao");
	}

	/// <summary>Touches the title until the lobby shows; touches count only once the loading step waits for one.</summary>
	static bool TouchToLobby(TestGame game)
	{
		// The touch is repeated on every RunUntil step instead of sent once, because touches
		// before the loading step waits are ignored; the bool is returned so callers can Assert
		// it.
		return game.RunUntil(() => { Program.Command("click load/Title"); return game.Has(Lobby); });
	}

	static string Label(string path)
	{
		GameObject go = ScreenText.Find(path);
		// A missing object tests false, so an absent label gives null instead of throwing; the
		// offline test relies on this through IsNullOrEmpty.
		return go ? go.GetComponent<UILabel>().text : null;
	}

	[Fact]
	public void Intro_PlaysLogosTitleAndMusic_ThenTermsLeadToKakaoLogin()
	{
		using (var game = new TestGame())
		{
			// The Kakao logo must show within the shorter limit passed as the second argument; by
			// the time the terms button shows, the first logo has gone.
			Assert.True(game.RunUntil(() => game.Has("center/logo_kakao"), 2));
			Assert.True(game.RunUntil(() => game.Has("btnTnC")));
			Assert.False(game.Has("center/logo"));
			Assert.True(game.Has("load/SeeSawPop") && game.Has("load/Title"));
			Assert.Equal("SND_BGM_LOGIN_TITLE", SoundMgr.asBGM.source.clip.name);
			Assert.True(SoundMgr.asBGM.source.isPlaying);

			game.Do("click btnTnC");
			Assert.True(game.RunUntil(() => game.Has("login_kakao/btnKakao")));
			Assert.False(game.Has("btnTnC"));
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void KakaoSignIn_ConnectsThroughTheLoginChain_ThenTheTouchLoadsTheLobby()
	{
		NoticeDue();
		using (var game = new TestGame())
		{
			SignIn(game);
			game.Click(Notice);
			Assert.True(TouchToLobby(game));
			// Show returns a text dump of the screen, and the star gem count must read 10 in it.
			Assert.Contains("btnStarShop/StarGem: 10\n", game.Show());
			Assert.Equal("Me", Database.userInfo.szNickName);
			Assert.Equal(NetworkState.USER_Info_Received, Network.Inst.State);
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void Loading_ListsAndBuddiesInLineWithKakao_NoticeWithLinkUntilTickedToday()
	{
		NoticeDue();
		File.WriteAllText(ProfilePath, "me|10001|Me||talk-10001|false\nfriend|10002|Mina|app||false|true\nfriend|20001|Alex|app||false|true\n");
		try
		{
			using (var game = new TestGame())
			{
				SignIn(game);
				Assert.True(game.RunUntil(() => game.Has(Notice)));
				// Kakao friends 10002 and 20001: 20001 added, 10003 and 10004 dropped.
				Assert.Equal(new ulong[] { 10001, 10002, 20001 }, Database.buddyList.list.Select(b => b.ullLoginID).OrderBy(id => id));
				Assert.Equal(3, Database.messageList.list.Count);
				Assert.True(Database.itemList.isSet && Database.attendCheck.received);
				// The notice here carries no image, so the popup texture is left empty.
				Assert.Null(ScreenText.Find("popupAnnounce/image/Texture").GetComponent<UITexture>().mainTexture);

				game.Do("click load/Title");	// not yet: the notice is open
				// Console output is captured to read the OpenURL line the detail button writes,
				// and restored in finally so a throwing click cannot leave later tests writing
				// into the StringWriter.
				TextWriter console = Console.Out;
				var log = new StringWriter();
				Console.SetOut(log);
				try { game.Do("click popupAnnounce/frame/btnDetail"); }
				finally { Console.SetOut(console); }
				Assert.Contains("OpenURL: " + Table.GetText(4000000), log.ToString());
				// Ticking stores doNotShowToday but leaves the popup open, so it still has to be
				// closed with the back button.
				game.Do("click popupAnnounce/frame/btnCheck");
				Assert.True(Settings.GetBool("doNotShowToday"));
				Assert.True(game.Has(Notice));
				game.Do("click " + Notice);
				Assert.True(TouchToLobby(game));
			}
			using (var game = new TestGame(returning: true))
			{
				bool notice = false;
				// The flag is ORed on every step so that even a notice that shows only briefly is
				// caught; because the tick persisted, the returning session must reach the lobby
				// without one.
				Assert.True(game.RunUntil(() => { notice |= game.Has(Notice); Program.Command("click load/Title"); return game.Has(Lobby); }));
				Assert.False(notice);
				Assert.Empty(Host.Errors);
			}
		}
		finally { File.Delete(ProfilePath); }
	}

	[Fact]
	public void ReturningUser_ConnectsWithoutTerms_ARefusedSignInUnregistersAndGoesBackToTerms()
	{
		NoticeDue();
		using (var game = new TestGame())
		{
			SignIn(game);
			Assert.True(game.RunUntil(() => game.Has(Notice)));
		}
		using (var game = new TestGame(returning: true))
		{
			bool terms = false;
			// The same pattern: the terms button must never show while a returning user connects
			// on the way to the notice.
			Assert.True(game.RunUntil(() => { terms |= game.Has("btnTnC"); return game.Has(Notice); }));
			Assert.False(terms);
		}

		// The server stand-in's seed refuses 19999 with 1024 (not registered).
		File.WriteAllText(ProfilePath, "me|19999|Ghost||talk-19999|false\n");
		try
		{
			using (var game = new TestGame())
			{
				SignIn(game);
				// A refused sign-in shows a single-button popup with the 1024 error text; OK
				// returns to the terms and clears both the token cache and the Kakao
				// authorization.
				Assert.True(game.RunUntil(() => game.Has("popupYes/btnOk")));
				Assert.Equal(Table.GetErr(1024), Label("popupYes/text"));
				game.Do("click popupYes/btnOk");
				Assert.True(game.RunUntil(() => game.Has("btnTnC")));
				Assert.False(KakaoNativeExtension.hasValidTokenCache());
				Assert.False(MobileManager.Instance.KakaoAuthorized);
				Assert.Empty(Host.Errors);
			}
		}
		finally { File.Delete(ProfilePath); }
	}

	[Fact]
	public void Offline_AsksThreeTimes_ThenTheTouchLoadsTheLobbyWithoutAServer()
	{
		using (var game = new TestGame(server: false))
		{
			game.Click("btnTnC");
			game.Click("btnOffline");
			// The three offline prompts are answered yes in this order, and the load text stays
			// empty until the last one is answered.
			foreach (uint id in new uint[] { 1000009, 1000010, 1000011 })
			{
				Assert.True(game.RunUntil(() => Label("popupYesNo/text") == Table.GetText(id) && game.Has("popupYesNo/btnYes")));
				Assert.True(string.IsNullOrEmpty(Label("load/text")));
				game.Do("click popupYesNo/btnYes");
			}
			// After the third yes the load text asks for a touch in offline mode, and the lobby is
			// then reached with Network.isNetwork false.
			Assert.True(game.RunUntil(() => Label("load/text") == "Touch Please!!\n(OffLine Mode)"));
			Assert.True(TouchToLobby(game));
			Assert.False(Network.isNetwork);
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void Escape_AsksToQuitOnTermsAndKakaoLogin_AndClosesAnOpenPopup()
	{
		// The same quit text is expected on both the terms screen and the Kakao login screen.
		string quit = Table.GetText(1000014);
		using (var game = new TestGame())
		{
			Assert.True(game.RunUntil(() => game.Has("btnTnC")));
			game.Do("key escape");
			Assert.True(game.RunUntil(() => Label("popupYesNo/text") == quit));
			// With the quit popup open, a second escape closes it instead of asking again.
			game.Do("key escape");
			Assert.True(game.RunUntil(() => !game.Has("popupYesNo")));

			game.Do("click btnTnC");
			Assert.True(game.RunUntil(() => game.Has("login_kakao/btnKakao")));
			game.Do("key escape");
			Assert.True(game.RunUntil(() => Label("popupYesNo/text") == quit && game.Has("popupYesNo/btnNo")));
			game.Do("click popupYesNo/btnNo");
			Assert.True(game.RunUntil(() => !game.Has("popupYesNo")));
			Assert.True(game.Has("login_kakao/btnKakao"));
			Assert.Empty(Host.Errors);
		}
	}

	/// <summary>Also MobileManager's country answer reaching RecvCountryIso's NC_TBL lookup.</summary>
	[Fact]
	public void Country_SetsTheNationCodeFromNcTbl_OnlyWhenNoneIsSet()
	{
		// Set before TestGame starts so the country answer at startup is JP, and restored to KR in
		// finally for the other tests.
		AndroidBridge.Country = "JP";
		try
		{
			using (var game = new TestGame(server: false))
			{
				Assert.True(game.RunUntil(() => Database.userInfo.usNationCode != 0, 5));
				// The looked-up code is stored both in userInfo and in the Log_Nation setting.
				Assert.Equal(392, Database.userInfo.usNationCode);
				Assert.Equal(392, Settings.GetInt("Log_Nation"));
				((UILoadMgr)UnityEngine.Object.FindObjectOfType(typeof(UILoadMgr))).SendMessage("RecvCountryIso", "US");
				// A later US answer leaves the code unchanged because one is already set.
				Assert.Equal(392, Database.userInfo.usNationCode);
			}
		}
		finally { AndroidBridge.Country = "KR"; }
	}

	[Fact]
	public void LoginChain_EachReplyReachesTheHandlerRegisteredUnderItsNumber()
	{
		using (var game = new TestGame())
		{
			Network net = Network.Inst;
			// RecvGDMSConnectRES is registered for GDMS_CONNECT_RES in both handler slots before
			// Connect; the lines below check that each reply lands under the number noted beside
			// it.
			net.AddDelegate(SID.GDMS, MID.GDMS_CONNECT_RES, net.RecvGDMSConnectRES, net.RecvGDMSConnectRES);
			net.Connect("127.0.0.1", "10002", "token");
			Assert.True(game.RunUntil(() => net.State == NetworkState.USER_Info_Received));
			Assert.NotEqual(0UL, Database.userInfo.ullGameID);								// GDMS connect
			Assert.Equal(Table.GetShopInfo().Count(s => s.Price_Cash > 0), Database.Inst.ProdIds.Count);// billing info
			Assert.Equal(5200u, Database.userInfo.Gold);										// user info, under GDMS_GOOGLE_BILLING_INFO_RES
			Assert.True(Database.weeklyRank.received);										// weekly rank notify, under GDMS_PASSWORD_CHANGE_REQ

			net.SendMSNGMessageListREQ_First();		// under GDMS_CONNECT_RES
			net.SendMSNGBuddyListREQ_First();		// under GDMS_GAME_SERVER_RES
			net.SendMSNGChallengeListREQ_First();	// under SHOP_GIFT_DRAW_RES
			net.SendUSERItemListREQ_First();		// under GDMS_APPSTORE_BILLING_INFO_RES
			net.SendMSNGAnnounceREQ();				// under MGMS_ALIVE_RES
			// Waits for all four list flags together, since the replies may arrive in any order.
			Assert.True(game.RunUntil(() => Database.messageList.isSet && Database.buddyList.isSet && Database.itemList.isSet && Database.announceList.isSet, 10));
			Assert.Equal(3, Database.buddyList.list.Count);	// Mina, Joon, Sora (10001 is not created yet)
			Assert.Equal(1, Database.announceList.count);
			net.SendMSNGAnnounceREQ();				// a second reply replaces the first
			game.Run(1);
			Assert.Equal(1, Database.announceList.list.Count);
			Assert.Empty(Host.Errors);
		}
	}

	static byte[] Page<H, R>(H header, params R[] records)
	{
		// ToBytes serializes the header, reserves size * records.Length extra bytes and reports in
		// offset where they start; each record is copied there and offset advances by SizeOf<R>,
		// so two records of size s sit at offset and offset + s.
		int offset, size = RawSerializer.SizeOf<R>();
		byte[] buf = RawSerializer.ToBytes(header, size * records.Length, out offset);
		foreach (R r in records) { RawSerializer.Copy(r, buf, offset); offset += size; }
		return buf;
	}

	/// <summary>
	/// The friend GID is the login ID plus 5000000, so 1003 gives the 5001003 that IsExistByGID
	/// checks.
	/// </summary>
	static MSNGBuddyListRES.Buddy Buddy(ulong id) { return new MSNGBuddyListRES.Buddy { ullLoginID = id, ullFriendGID = id + 5000000 }; }

	[Fact]
	public void PagedLists_AreSetWhenTheLastPageArrives_APageOfTheWrongSizeAddsNothing()
	{
		TestEnv.Init();
		Database.BuddyList buddies = Database.buddyList;
		buddies.Set(Page(new MSNGBuddyListRES { usTotPage = 3, uiCount = 1 }, Buddy(1001)));
		Assert.False(buddies.isSet);
		// This page claims two records but carries one, so nothing from it is added and 1002 is
		// missing from the final list.
		byte[] bad = Page(new MSNGBuddyListRES { usTotPage = 3, uiCount = 2 }, Buddy(1002));
		buddies.Set(bad);
		Assert.False(buddies.isSet);
		buddies.Set(Page(new MSNGBuddyListRES { usTotPage = 3, uiCount = 2 }, Buddy(1003), Buddy(1004)));
		// isSet turns true on the third reply although the second added nothing, so the wrong-size
		// page still counts toward usTotPage.
		Assert.True(buddies.isSet);
		Assert.Equal(new ulong[] { 1001, 1003, 1004 }, buddies.list.Select(b => b.ullLoginID));
		Assert.Equal(1004UL, buddies.GetByLID(1004).ullLoginID);
		Assert.True(buddies.IsExistByGID(5001003));

		// The next reply starts the list over.
		buddies.Set(Page(new MSNGBuddyListRES { usTotPage = 1, uiCount = 1 }, Buddy(1005)));
		Assert.Equal(new ulong[] { 1005 }, buddies.list.Select(b => b.ullLoginID));

		Database.MessageList messages = Database.messageList;
		// Messages are keyed by ullMsgIdx, which is why the check below reads list.Keys.
		messages.Set(Page(new MSNGMessageListRES { usTotPage = 2, uiCount = 1 }, new MSNGMessageListRES.Message { ullMsgIdx = 7 }));
		Assert.False(messages.isSet);
		messages.Set(Page(new MSNGMessageListRES { usTotPage = 2, uiCount = 1 }, new MSNGMessageListRES.Message { ullMsgIdx = 8 }));
		Assert.True(messages.isSet);
		Assert.Equal(new ulong[] { 7, 8 }, messages.list.Keys.OrderBy(k => k));
		Host.Reset();
	}

	[Fact]
	public void BillingVerifyRecord_TheNextLoadingRetriesIt_TheRefusalIsShownAndTheRecordKept()
	{
		uint cash;
		using (var game = new TestGame())
		{
			SignIn(game);
			Assert.True(game.RunUntil(() => Network.Inst.State == NetworkState.USER_Info_Received));
			cash = Database.userInfo.Cash;
			ShopInfo star = Table.GetShopInfo().First(s => s.Type == ShopInfo.eType.Star);
			// The productId comes from GetProdID for the first Star shop item, and the orderId
			// GPA.retry is the value later expected in the saved record.
			var json = SimpleJSON.JSON.Parse("{\"purchase\":{\"packageName\":\"game\",\"productId\":\"" + Database.Inst.GetProdID(star.ID.ToString())
				+ "\",\"purchaseTime\":\"1\",\"orderId\":\"GPA.retry\",\"purchaseToken\":\"token\"},\"signature\":\"sig\"}");
			// The verify is sent, then the session ends before any answer arrives, leaving the
			// record pending.
			Network.Inst.VerifyReceipt(0, false, star.ID, json, null, null);
		}	// the game ends before the answer

		// The record is kept in Settings under keys prefixed with login 10001: b00 holds "true"
		// and b06 the order ID.
		Assert.Equal("true", Settings.GetString("10001_b00", string.Empty));
		Assert.Equal("GPA.retry", Settings.GetString("10001_b06", string.Empty));
		using (var game = new TestGame(returning: true))
		{
			// The server stand-in refuses every receipt: Network shows the error and keeps the record.
			Assert.True(game.RunUntil(() => Label("popupYes/text") == Table.GetErr(30002) + "\n(Error = 30002)"), game.Show());
			Assert.Equal("true", Settings.GetString("10001_b00", string.Empty));
			Assert.Equal("GPA.retry", Settings.GetString("10001_b06", string.Empty));
			// The refusal leaves Cash at the value read before the purchase.
			Assert.Equal(cash, Database.userInfo.Cash);
			Assert.Empty(Host.Errors);
		}
	}
}
