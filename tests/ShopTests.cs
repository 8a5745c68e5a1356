/*
 * Runs each Menu screen test through Play, which writes Joon's Kakao profile, redirects Console
 * output into log_ so Kakao link messages and opened URLs can be read back, signs in and clears
 * the daily popups, then restores the console and deletes the profile. Taps, label reads and popup
 * checks poll the frame loop and also wait until UIMenuMgr's private isSetStateWorking flag, read
 * by reflection, is false, so no touch is sent during a state change. Inbox opens its own GSocket
 * to the test server's game port to read another player's inbox, so a sent gift is checked where
 * it arrives. MessageList_ feeds Database.MessageList hand-built raw pages without a game.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// The Menu scene's inbox, shops, gifts, invitations, options and boasting (UIMenuMgr and the rows
/// MessageItem, CashShopItem, GiftShopItem, GiftShopBuddyItem, GiftShopRequestBuddyItem, InviteItem,
/// BoastItem) as the player joins them, then the rules they rest on. The player is Joon (10003), a
/// seeded player past the tutorial with 5 stars, two seeds and two gifts in the inbox (Mina's gift:
/// 5 seeds, Sora's: 1,000 gold) and Alex's challenge. The star shop's unpaid purchase is
/// BillingTests' StarPurchase test.
/// </summary>
public class ShopTests
{
	/// <summary>
	/// The lobby start button; SignIn treats its appearance as the end of sign-in.
	/// </summary>
	const string Lobby = "lobbyGroup/lobby/btnStart";
	/// <summary>
	/// The last three friend lines are invite entries: the invite test expects the first two to be
	/// refused and Yuna's row to be invitable.
	/// </summary>
	const string Joon = "me|10003|Joon||talk-10003|false\nfriend|10002|Mina|app||false|true\nfriend|10004|Sora|app||false|true\n"
		+ "friend|10005|Hana|invite||true|true\nfriend|10006|Tae|invite||false|false\nfriend|10008|Yuna|invite||false|true\n";

	static string ProfilePath { get { return Path.Combine(TestEnv.DataPath, "KakaoProfile.txt"); } }

	static UIMenuMgr Menu { get { return SceneMgr.menu.Mgr; } }

	/// <summary>
	/// Replaced on each Play; tests search it for "Kakao link message" and "OpenURL" lines.
	/// </summary>
	static StringWriter log_;

	/// <summary>Signs Joon in to the lobby (past the weekly rank and attendance popups unless kept), runs the steps, logging to log_;
	/// seedLines are added to the server's seed.</summary>
	static void Play(Action<TestGame> steps, bool keepPopups = false, string seedLines = null)
	{
		TestEnv.Init();
		File.WriteAllText(ProfilePath, Joon);
		// A test that ends at a purchase's popup (BillingTests' does) leaves the rows' shared flag set.
		CashShopItem.isGridWorking_ = false;
		// The original writer is kept so the finally block can restore it even when a step fails.
		TextWriter console = Console.Out;
		log_ = new StringWriter();
		Console.SetOut(log_);
		try
		{
			// seedLines are passed through to the server's seed, so a test can add inbox rows such
			// as an unknown gift.
			using (var game = new TestGame(seedLines: seedLines))
			{
				SignIn(game);
				if (!keepPopups)
				{
					// Closed in this order because the attendance popup lies behind the weekly
					// rank popup; the wait also needs Lobby and no running state change.
					game.Click("popupWeeklyRank/btnBack");
					game.Click("popupAttendCheck/btnOk");
					Assert.True(game.RunUntil(() => !game.Has("popupAttendCheck") && Menu.State == UIMenuMgr.StateMgr.State.Lobby && !Busy));
				}
				steps(game);
				Assert.Empty(Host.Errors);
			}
		}
		finally
		{
			Console.SetOut(console);
			File.Delete(ProfilePath);
		}
	}

	static void SignIn(TestGame game)
	{
		game.Click("btnTnC");
		game.Click("btnKakao");
		// TouchTitle keeps touching the title until the lobby button shows; on failure the screen
		// dump is the message.
		Assert.True(game.TouchTitle(() => game.Has(Lobby)), game.Show());
	}

	/// <summary>A state change runs (Cor_SetState drops others meanwhile).</summary>
	static bool Busy
	{
		get { return Flag("isSetStateWorking"); }
	}

	static bool Flag(string name)
	{
		// GetField returns null for a renamed field, so this throws instead of quietly reading
		// false.
		return (bool)typeof(UIMenuMgr).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Menu);
	}

	static void Shown(TestGame game, string path)
	{
		// Also waits for no state change, so a following Label or Sprite reads the settled screen.
		Assert.True(game.RunUntil(() => Object(path) != null && !Busy), "nothing at " + path + "\n" + game.Show());
	}

	static GameObject Object(string path)
	{
		// The leading "/" makes the suffix match whole path segments, as in "tabGold" matching
		// "shop/pos/tabGold" only.
		return Host.AllObjects.FirstOrDefault(go => ScreenText.OnScreen(go) && ("/" + ScreenText.PathOf(go)).EndsWith("/" + path));
	}

	/// <summary>Clicks the object once it is on screen and no state change runs.</summary>
	static void Tap(TestGame game, string path)
	{
		// A path may end in "#n" as in "btnSelect#1"; the full path goes to ScreenText.Find and
		// the click command, while the on-screen check uses the part before '#'.
		Assert.True(game.RunUntil(() => ScreenText.Find(path) != null && Object(path.Split('#')[0]) != null && !Busy), "nothing at " + path + "\n" + game.Show());
		game.Do("click " + path);
	}

	/// <summary>Waits for the one-button popup, checks its text and closes it.</summary>
	static void Told(TestGame game, string text)
	{
		Assert.True(game.RunUntil(() => Label("popupYes/text") == text), text + " was not told\n" + game.Show());
		game.Do("click popupYes/btnOk");
		// Waiting for the text to change lets two Told calls in a row each see their own popup,
		// even when the second popup appears right after the first closes.
		Assert.True(game.RunUntil(() => Label("popupYes/text") != text));
	}

	static string Label(string path)
	{
		GameObject go = Object(path);
		// Returns null when the object is not on screen; Sprite below throws in that case instead.
		return go ? go.GetComponent<UILabel>().text : null;
	}

	static string Sprite(string path)
	{
		return Object(path).GetComponent<UISprite>().spriteName;
	}

	static ulong Gid(ulong loginId)
	{
		// First throws when no buddy has that login id, failing the test at the lookup.
		return Database.buddyList.list.First(b => b.ullLoginID == loginId).ullFriendGID;
	}

	/// <summary>A player's inbox on the server, asked on the game port as that player (null: the server knows no such player).</summary>
	static List<MSNGMessageListRES.Message> Inbox(TestGame game, ulong gid)
	{
		// The socket carries the other player's game id, so the server answers with that player's
		// inbox.
		var sock = new GSocket { GameID = gid };
		sock.Connect("127.0.0.1", game.Server.GamePort);
		sock.Send(SID.MSNG, MID.MSNG_MESSAGE_LIST_REQ, null);
		GPacketInfo pi = null;
		// Polls every 5 ms for at most 5 seconds, dropping any packet that is not an MSNG service
		// packet with the GDMS_CONNECT_RES message id.
		for (Stopwatch watch = Stopwatch.StartNew(); pi == null && watch.ElapsedMilliseconds < 5000; Thread.Sleep(5))
		{
			pi = sock.GetMessage();
			if (pi != null && (pi.svcId != (byte)SID.MSNG || pi.msgId != (ushort)MID.GDMS_CONNECT_RES))
				pi = null;
		}
		sock.Close();
		Assert.NotNull(pi);
		// A nonzero result means the server knows no such player; the logout test relies on this
		// null.
		if (pi.result != 0)
			return null;
		int hdr = RawSerializer.SizeOf<MSNGMessageListRES>(), size = RawSerializer.SizeOf<MSNGMessageListRES.Message>();
		// Messages follow the header back to back: message i starts at hdr + i * size, so the
		// second one is at hdr + size.
		return Enumerable.Range(0, (int)RawSerializer.ToStruct<MSNGMessageListRES>(pi.data).uiCount)
			.Select(i => RawSerializer.ToStruct<MSNGMessageListRES.Message>(pi.data, hdr + i * size)).ToList();
	}

	/// <summary>From the gold, star or seed shop to the gift shop of that kind, then to the send screen of its first row.</summary>
	static void SendScreen(TestGame game, string shop, string grid)
	{
		Tap(game, shop);
		Tap(game, "shop/pos/btnGift");
		// Row 0001 is the first row of the chosen gift grid.
		Tap(game, "shopGift/pos/" + grid + "/0001/btnBuy");
		Assert.True(game.RunUntil(() => Menu.State == UIMenuMgr.StateMgr.State.Gift_Send && !Busy));
	}

	// ---- screens -------------------------------------------------------------------------

	[Fact]
	public void Inbox_TabsWithCounts_AcceptOneAndAll_ReadGoneWhenLeft_ChallengeStartsTheGame()
	{
		Play(game =>
		{
			uint seeds = Database.userInfo.Seed, gold = Database.userInfo.Gold;
			Tap(game, "btnMessage");
			Shown(game, "GridSeed/0002_Sora/button");
			string screen = game.Show();
			// Counts per tab before anything is accepted: two seed messages, two gifts, one
			// challenge.
			Assert.Contains("tabSeed/messageCount/count: 2\n", screen);
			Assert.Contains("tabGift/messageCount/count: 2\n", screen);
			Assert.Contains("tabChallenge/messageCount/count: 1\n", screen);

			Tap(game, "GridSeed/0001_Mina/button");
			Told(game, "Mina gave you\na seed.");
			// Mina's seed message gives one seed and lowers the seed tab's count to 1.
			Assert.Equal(seeds + 1, Database.userInfo.Seed);
			Assert.Equal("1", Label("tabSeed/messageCount/count"));

			// Accept all takes the open tab only: both gifts, valued by the server's reply.
			Tap(game, "message/pos/tabGift");
			Shown(game, "GridGift/0002_Mina/button");
			Tap(game, "btnAcceptAll");
			Told(game, "Sora gave you\n1000 gold.");
			Told(game, "Mina gave you\n5 seeds.");
			Assert.Equal(gold + 1000, Database.userInfo.Gold);
			// Seeds grow by 6 in total: 1 from the seed message and 5 from Mina's gift.
			Assert.Equal(seeds + 6, Database.userInfo.Seed);
			// The count label is removed when a tab has no messages left, not shown as 0.
			Assert.Null(Object("tabGift/messageCount/count"));
			Assert.Equal("1", Label("tabSeed/messageCount/count"));

			Tap(game, "message/pos/btnBack");
			Tap(game, "btnMessage");
			Tap(game, "message/pos/tabSeed");
			Shown(game, "GridSeed/0002_Sora/button");
			// Accepted messages disappear only after the inbox is left and reopened; Sora's seed
			// message is the one left.
			Assert.Null(Object("GridSeed/0001_Mina"));
			Assert.Equal(1, Database.messageList.list.Count);

			Tap(game, "message/pos/tabChallenge");
			Shown(game, "GridChallenge/0001_Alex/button");
			Tap(game, "GridChallenge/0001_Alex/button");
			Assert.True(game.RunUntil(() => Menu.State == UIMenuMgr.StateMgr.State.ItemShop && !Busy));
			// Accepting a challenge from the inbox starts a game of type 2.
			Assert.Equal(2, Database.Inst.gameStartREQ.ucGameType);
			Tap(game, "itemShop/btnStart");
			Assert.True(game.RunUntil(() => game.Has("ui_game/top/menu/btnPause")));
			Settings.SetBool(Database.userInfo.ullGameID + "_Saved", false);	// no result left for the next test's menu
			Settings.Flush();
		});
	}

	/// <summary>Alex's gift is of an item the shop table does not know: it gives nothing, and the other gifts can still be taken.</summary>
	[Fact]
	public void Inbox_AGiftOfAnUnknownItemLeavesTheOtherRowsWorking()
	{
		Play(game =>
		{
			uint gold = Database.userInfo.Gold;
			Tap(game, "btnMessage");
			Shown(game, "GridSeed/0002_Sora/button");
			game.Run(1);	// the screen has slid in
			Tap(game, "message/pos/tabGift");
			// The extra seed line's gift shows as row 0003.
			Shown(game, "GridGift/0003_Alex/button");
			Tap(game, "GridGift/0003_Alex/button");
			// One second after the unknown gift's tap, so its reply is handled before the next row
			// is tapped.
			game.Run(1);
			Tap(game, "GridGift/0001_Sora/button");
			Told(game, "Sora gave you\n1000 gold.");
			Assert.Equal(gold + 1000, Database.userInfo.Gold);
		}, seedLines: "message 10003 20001 gift 9999 1\n");
	}

	[Fact]
	public void Shops_TabsAndGoldForStarsFromTheServer_SeedsWithTooFewStarsSaySo()
	{
		Play(game =>
		{
			uint seeds = Database.userInfo.Seed, gold = Database.userInfo.Gold;
			Tap(game, "btnGoldShop");
			Tap(game, "shop/pos/tabSeed");
			Shown(game, "shop/pos/GridSeed/0005/btnBuy");
			Assert.Null(Object("shop/pos/GridGold"));
			Tap(game, "shop/pos/tabGold");
			Shown(game, "shop/pos/GridGold/0005/btnBuy");
			Assert.Equal("5", Label("GridGold/0001/btnBuy/price"));
			// The tab sprite shows which shop tab is selected.
			Assert.Equal("Menu_TB_GoldShop_Normal", Sprite("shop/pos/tabGold"));

			// 5 stars buy 1,000 gold: exactly enough.
			Tap(game, "GridGold/0001/btnBuy");
			Shown(game, "popupImageYesNo/text");
			Assert.Equal("Buy 1,000 gold?", Label("popupImageYesNo/text"));
			Tap(game, "popupImageYesNo/btnYes");
			// Waits for both the star balance and the rows' shared flag, so the next tap is not
			// ignored by a busy grid.
			Assert.True(game.RunUntil(() => Database.userInfo.Cash == 0 && !CashShopItem.isGridWorking_));
			Assert.Equal(gold + 1000, Database.userInfo.Gold);
			string screen = game.Show();
			Assert.Contains("btnStarShop/StarGem: 0\n", screen);
			// The lobby's star and gold counters follow the new balances, gold with thousands
			// separators.
			Assert.Contains(string.Format("btnGoldShop/Gold: {0:N0}\n", gold + 1000), screen);

			// 2 stars for 5 seeds, with none left: no exchange is asked for.
			Tap(game, "shop/pos/tabSeed");
			Shown(game, "shop/pos/GridSeed/0001/btnBuy");
			Tap(game, "GridSeed/0001/btnBuy");
			Tap(game, "popupImageYesNo/btnYes");
			Told(game, "Not enough stars.");
			Assert.Equal(seeds, Database.userInfo.Seed);
			// The refused seed purchase changes neither seeds nor stars.
			Assert.Equal(0u, Database.userInfo.Cash);
		});
	}

	[Fact]
	public void Gifts_FriendsPickedWithCountAndTotal_GoldGiftReachesTheFriend_StarGiftEndsUnpaid()
	{
		Play(game =>
		{
			ulong sora = Gid(10004);
			SendScreen(game, "btnGoldShop", "GridGold");
			Tap(game, "desc/btnSend");
			// Sending with no friend picked only shows a message, which must go before the rows
			// are touched.
			Assert.True(game.RunUntil(() => Label("popupMsg/text") == "Pick a friend to send to."));
			Assert.True(game.RunUntil(() => Object("popupMsg/text") == null));

			Tap(game, "btnSelect#1");	// Sora
			Tap(game, "btnSelect#2");	// Mina
			Assert.Equal("2", Label("02_equation/multiply/count"));
			// Each pick adds one gift at 5 stars: two picks give 2 and 10, dropping one gives 1
			// and 5.
			Assert.Equal("10", Label("03_result/total"));
			Tap(game, "btnSelect#2");
			Assert.Equal("1", Label("02_equation/multiply/count"));
			Assert.Equal("5", Label("03_result/total"));

			Tap(game, "desc/btnSend");
			Tap(game, "popupYesNo/btnYes");	// the Kakao message too
			Told(game, "You sent 1,000 gold\nto Sora.");
			// The Kakao message is logged with its template number, the friend's login id and the
			// sender's name.
			Assert.Contains("Kakao link message 2596 to 10004 (Sora) sender_name=Joon", log_.ToString());
			// The one gold gift cost all 5 stars, and the pick count resets after sending.
			Assert.Equal(0u, Database.userInfo.Cash);
			Assert.Equal("0", Label("02_equation/multiply/count"));
			// Single also fails the test if more than one gift from Joon is in Sora's inbox.
			MSNGMessageListRES.Message gift = Inbox(game, sora).Single(m => m.ullReqFriendGID == Database.userInfo.ullGameID);
			Assert.Equal(2, gift.ucMsgType);
			// The server stores the gift as message type 2 for item 2001.
			Assert.Equal(2001u, gift.uiItemID);

			// Stars as a gift are paid for through billing, which answers unpaid.
			Tap(game, "shopGiftSend/pos/btnBack");
			Tap(game, "shopGift/pos/tabStar");
			Shown(game, "shopGift/pos/GridStar/0001/btnBuy");
			Tap(game, "shopGift/pos/GridStar/0001/btnBuy");
			Tap(game, "btnSelect#1");
			// One star gift at 1,100, shown with a thousands separator.
			Assert.Equal("1,100", Label("03_result/total"));
			Tap(game, "desc/btnSend");
			Assert.True(game.RunUntil(() => Object("popupYes/text") != null));
			Assert.StartsWith("Purchase Error - ", Label("popupYes/text"));
			// The unpaid star gift added no message to Sora's inbox and took no stars.
			Assert.Single(Inbox(game, sora).Where(m => m.ullReqFriendGID == Database.userInfo.ullGameID));
			Assert.Equal(0u, Database.userInfo.Cash);
		});
	}

	[Fact]
	public void GiftRequest_AKakaoMessageOnceAMinutePerFriendAndKind()
	{
		Play(game =>
		{
			foreach (UIMenuMgr.StateMgr.State kind in new[] { UIMenuMgr.StateMgr.State.Gift_Star, UIMenuMgr.StateMgr.State.Gift_Gold })
				Settings.SetInt(Gid(10004) + "_" + kind + "_RequestTime", 0);
			Tap(game, "btnStarShop");
			Tap(game, "shop/pos/btnGift");
			Tap(game, "shopGift/pos/btnRequest");
			Tap(game, "shopGiftRequest/pos/scrollView/Table/126_150(Clone)/btnSelect#1");	// Sora
			Tap(game, "popupYesNo/btnYes");
			Told(game, "Sora님에게\n별 조르기 메시지를 보냈습니다.");
			Tap(game, "btnSelect#1");
			// A second request to the same friend for the same kind within a minute is refused,
			// and only one Kakao message is logged.
			Told(game, "1분 이내에 카카오톡으로\n조르기 메시지를 다시 보내실 수 없어요.");
			Assert.Single(log_.ToString().Split('\n').Where(l => l.StartsWith("Kakao link message 2592 to 10004")));

			Tap(game, "shopGiftRequest/pos/btnBack");
			Tap(game, "shopGift/pos/tabGold");
			Shown(game, "shopGift/pos/GridGold/0001/btnBuy");
			Tap(game, "shopGift/pos/btnRequest");
			Tap(game, "btnSelect#1");
			Tap(game, "popupYesNo/btnYes");
			// The gold request is a different kind, so it goes through right after the star
			// request.
			Told(game, "Sora님에게\n골드 조르기 메시지를 보냈습니다.");
			Assert.Contains("Kakao link message 2593 to 10004 (Sora)", log_.ToString());
		});
	}

	[Fact]
	public void Invite_BlockedAndUnsupportedAreTold_OtherwiseKakaoMessageLockedRowAndReward()
	{
		Play(game =>
		{
			uint gold = Database.userInfo.Gold, seeds = Database.userInfo.Seed;
			Tap(game, "btnInvite");
			Shown(game, "item_0002/btnInvite");
			Assert.Equal("Hana", Label("invite/pos/GridBuddy/List/item_0000/nickName"));
			Tap(game, "item_0000/btnInvite");
			Told(game, "초대 메시지 수신을 차단한 유저입니다.");
			Tap(game, "item_0001/btnInvite");
			Told(game, "지원하지 않는 OS를 사용하는 유저입니다.");
			// A refused invite also turns off the row's collider, so that row takes no more taps.
			Assert.False(Object("item_0000/btnInvite").GetComponent<BoxCollider>().enabled);

			Assert.Equal("Yuna", Label("item_0002/nickName"));
			Tap(game, "item_0002/btnInvite");
			Tap(game, "popupYesNo/btnYes");
			Told(game, "초대하기 보상을 받았습니다.\n\n(100 골드, 씨앗 1 개)");
			Assert.Contains("Kakao link message 2629 to 10008 (Yuna)", log_.ToString());
			Assert.Equal("Menu_B_Invite_BW", Sprite("item_0002/btnInvite"));
			// After inviting, the button shows its grey sprite and its collider is off.
			Assert.False(Object("item_0002/btnInvite").GetComponent<BoxCollider>().enabled);
			// The invite reward adds 100 gold and one seed.
			Assert.Equal(gold + 100, Database.userInfo.Gold);
			Assert.Equal(seeds + 1, Database.userInfo.Seed);
		});
	}

	[Fact]
	public void Options_SoundsKeptInSettings_FlagsSentToTheServer_HelpLinksAndTutorial()
	{
		// Both sounds start on here and are turned on again in finally, so the result does not
		// depend on earlier tests.
		Settings.SetBool("Option_BGM", true);
		Settings.SetBool("Option_EffectSound", true);
		try
		{
			Play(game =>
			{
				Tap(game, "btnOption");
				// The game-info block shows the login id; waiting for it ensures the option screen
				// is filled in.
				Assert.True(game.RunUntil(() => Label("gameInfo/info_5") == "10003" && !Busy));
				Assert.Equal("Menu_IMG_ONbg", Sprite("option/pos/btnBGM"));
				Tap(game, "btnBGM");
				Assert.True(game.RunUntil(() => !Flag("optionProcessing_")));
				Assert.False(Settings.GetBool("Option_BGM", true));
				// Turning BGM off also sets that sound type's volume to 0.
				Assert.Equal(0f, SoundMgr.vols[SoundMgr.Type.BGM]);
				Assert.Equal("Menu_IMG_OFFbg", Sprite("option/pos/btnBGM"));
				Tap(game, "btnEffectSound");
				Assert.True(game.RunUntil(() => !Flag("optionProcessing_")));
				Assert.False(Settings.GetBool("Option_EffectSound", true));
				Assert.Equal(0f, SoundMgr.vols[SoundMgr.Type.SE]);

				Tap(game, "btnAlarm");
				Assert.True(game.RunUntil(() => Sprite("option/pos/btnAlarm") == "Menu_IMG_OFFbg" && !Flag("optionProcessing_")));
				// The alarm toggle is sent to the server and reflected in the buddy list's Kakao
				// flag for the player.
				Assert.Equal(0, Database.buddyList.GetKakaoFlag(Network.Inst.GameID));
				Tap(game, "btnPhoto");
				Assert.True(game.RunUntil(() => Sprite("option/pos/btnPhoto") == "Menu_IMG_ONbg" && !Flag("optionProcessing_")));
				Assert.Equal((byte)1, Database.userInfo.ucImgFlag);

				Tap(game, "btnPhotoHelp");
				Told(game, "When ON, other players can see your profile photo.");
				Assert.True(game.RunUntil(() => !Flag("optionProcessing_")));
				Tap(game, "btnInquiry");
				Tap(game, "btnBlog");
				// The help buttons open URLs, which the test host logs to the console.
				Assert.Contains("OpenURL: http://localhost/inquiry\n", log_.ToString());
				Assert.Contains("OpenURL: http://localhost/blog\n", log_.ToString());

				Tap(game, "btnTutorial");
				Assert.True(game.RunUntil(() => game.Has("ui_game_tutorial/cover")));
			});
		}
		finally
		{
			Settings.SetBool("Option_BGM", true);
			Settings.SetBool("Option_EffectSound", true);
			Settings.Flush();
		}
	}

	[Fact]
	public void Options_LogoutAndUnregister_BackToTheTermsWithTheAccountForgotten()
	{
		Play(game =>
		{
			string token = Path.Combine(TestEnv.DataPath, "KakaoToken.txt");
			Tap(game, "btnOption");
			Tap(game, "btnLogout");
			Tap(game, "popupYesNo/btnYes");
			Assert.True(game.RunUntil(() => ScreenText.Find("btnTnC") != null));
			// Logging out deletes the stored Kakao token.
			Assert.False(File.Exists(token));

			SignIn(game);	// the weekly rank and attendance came at the first today
			ulong me = Database.userInfo.ullGameID;
			Tap(game, "btnOption");
			Tap(game, "btnProvideInfo");
			Tap(game, "popupProvideInfo/btnOk");
			Tap(game, "popupYesNo/btnNo");	// No at the last question closes the consent too
			// Waits until both popups and the cover are gone, so the next tap is not blocked.
			Assert.True(game.RunUntil(() => Object("popupYesNo/btnNo") == null && Object("popupProvideInfo/btnOk") == null && !game.Has("cover/cover")), game.Show());
			Tap(game, "btnProvideInfo");
			Tap(game, "popupProvideInfo/btnOk");
			Tap(game, "popupYesNo/btnYes");
			Assert.True(game.RunUntil(() => ScreenText.Find("btnTnC") != null));
			Assert.False(File.Exists(token));
			// Unregistering clears the stored login id as well as the token.
			Assert.Equal(string.Empty, Settings.GetString("LoginID"));
			Assert.Null(Inbox(game, me));	// the server forgot the player too
		});
	}

	[Fact]
	public void Boast_FromTheWeeklyRankAndOnesOwnProfile_CapturesTheScreenAndListsFriends()
	{
		Play(game =>
		{
			string capture = Path.Combine(TestEnv.DataPath, "capture_for_image_message.png");
			// Deleted first, so its existence afterwards proves the boast made a new capture.
			File.Delete(capture);
			Tap(game, "popupWeeklyRank/btnBoast");
			Assert.True(game.RunUntil(() => Object("popupBoast/GridBuddy/List/item_0001/button") != null));
			Assert.True(File.Exists(capture));
			Assert.Equal("Mina", Label("popupBoast/GridBuddy/List/item_0000/nickName"));
			Assert.Equal("Sora", Label("popupBoast/GridBuddy/List/item_0001/nickName"));
			Tap(game, "popupBoast/GridBuddy/List/item_0000/button");
			Tap(game, "popupYesNo/btnYes");
			Told(game, "Mina 님에게 자랑 메시지를 보냈습니다.");
			// The boast message carries the capture's path, the sender's name and the weekly rank.
			Assert.Contains("Kakao link message 2603 to 10002 (Mina) image=" + capture + " sender_name=Joon rank=2", log_.ToString());
			Tap(game, "popupBoast/btnClose");
			Assert.True(game.RunUntil(() => Object("popupBoast/title") == null));
			Tap(game, "popupWeeklyRank/btnBack");
			game.Click("popupAttendCheck/btnOk");

			// One's own row opens the profile, whose button boasts (one message a friend a day).
			File.Delete(capture);
			// Finds Joon's own lobby row by its nickname label and uses the label's parent as the
			// row path.
			string row = ScreenText.PathOf(Host.AllObjects.First(go => ScreenText.OnScreen(go)
				&& ScreenText.PathOf(go).Contains("lobby/Grid/List/") && go.GetComponent<UILabel>() && go.GetComponent<UILabel>().text == "Joon").transform.parent.gameObject);
			Tap(game, row + "/photoFrame");
			Tap(game, "popupUserInfo/btnClick");
			Assert.True(game.RunUntil(() => Object("popupBoast/GridBuddy/List/item_0001/button") != null));
			Assert.True(File.Exists(capture));
			Assert.Equal(BoastItem.BoastType.UserInfo, BoastItem.boastType_);
			// Mina's row was boasted to earlier in this test, so its collider is off.
			Assert.False(Object("popupBoast/GridBuddy/List/item_0000/button").GetComponent<BoxCollider>().enabled);
		}, keepPopups: true);
	}

	[Fact]
	public void Boast_FromTheLevelUpAndRankUpScreensAfterAGame()
	{
		Play(first =>
		{
			Tap(first, "lobby/btnStart");
			Tap(first, "itemShop/btnStart");
			Assert.True(first.RunUntil(() => first.Has("ui_game/top/menu/btnPause")));
			// The game ends unsent with 13,000 points and 500 experience: level 5, past Sora.
			ulong id = Database.userInfo.ullGameID;
			Settings.SetInt(id + "_Save_02", 13000);
			// Written as the game's save keys, so the next TestGame finds an unsent game with
			// these numbers.
			Settings.SetInt(id + "_Save_08", 500);
			Settings.Flush();
			string capture = Path.Combine(TestEnv.DataPath, "capture_for_image_message.png");
			File.Delete(capture);
			using (var game = new TestGame(server: false, returning: true))	// the first game's server still runs
			{
				Assert.True(game.TouchTitle(() => game.Has("result/pos/btnLobby")));
				game.Run(1.5f);
				Tap(game, "result/pos/btnLobby");
				Tap(game, "levelUp/btnBoast");
				Shown(game, "popupBoast/GridBuddy/List/item_0001/button");
				Assert.Equal(BoastItem.BoastType.LevelUp, BoastItem.boastType_);
				Assert.True(File.Exists(capture));
				Tap(game, "popupBoast/btnClose");
				Assert.True(game.RunUntil(() => Object("popupBoast/title") == null));

				File.Delete(capture);
				Tap(game, "levelUp/btnClose");
				Tap(game, "rankUp/btnBoast");
				Shown(game, "popupBoast/GridBuddy/List/item_0001/button");
				Assert.Equal(BoastItem.BoastType.RankUp, BoastItem.boastType_);
				// The rank-up boast records the new rank, 1.
				Assert.Equal(1, BoastItem.boastRank_);
				Assert.False(File.Exists(capture));	// a rank-up boast goes without a picture
				Assert.Empty(Host.Errors);
			}
		});
	}

	// ---- rules --------------------------------------------------------------------------

	static byte[] Page(ushort pages, params ulong[] indexes)
	{
		// Builds a raw message-list reply: a header with count and total pages, then one type-1
		// message per index at consecutive offsets.
		int offset, size = RawSerializer.SizeOf<MSNGMessageListRES.Message>();
		byte[] body = RawSerializer.ToBytes(new MSNGMessageListRES { uiCount = (uint)indexes.Length, usTotPage = pages }, size * indexes.Length, out offset);
		foreach (ulong idx in indexes)
		{
			RawSerializer.Copy(new MSNGMessageListRES.Message { ullMsgIdx = idx, ucMsgType = 1 }, body, offset);
			offset += size;
		}
		return body;
	}

	[Fact]
	public void MessageList_IsSetOnceEveryPageCame_TheNextFetchStartsOver()
	{
		var list = new Database.MessageList();
		list.Set(Page(2, 1, 2));
		// The first of two pages leaves isSet false.
		Assert.False(list.isSet);
		list.Set(Page(2, 3));
		// With the second page every page has come, and the list holds the messages of both pages.
		Assert.True(list.isSet);
		Assert.Equal(new ulong[] { 1, 2, 3 }, list.list.Keys.OrderBy(k => k));
		list.Set(Page(1, 4));
		// A new one-page fetch starts over: the earlier three messages are dropped.
		Assert.Equal(new ulong[] { 4 }, list.list.Keys);
	}

	[Fact]
	public void GiftSend_KakaoMessageOnceAMinutePerFriendAndKind_TheGiftGoesEachTime()
	{
		Play(game =>
		{
			ulong sora = Gid(10004);
			// Resets the stored send time for seed gifts to Sora, so the first send also sends a
			// Kakao message.
			Settings.SetInt(sora + "_" + UIMenuMgr.StateMgr.State.Gift_Seed + "_GiftSendTime", 0);
			SendScreen(game, "lobbyGroup/seed/btnSeedShop", "GridSeed");
			Tap(game, "btnSelect#1");
			Tap(game, "desc/btnSend");
			Tap(game, "popupYesNo/btnYes");
			Told(game, "You sent 5 seeds\nto Sora.");
			Tap(game, "btnSelect#1");
			Tap(game, "desc/btnSend");
			// Within a minute the Kakao message is refused, yet the gift still goes to the inbox.
			Told(game, "1분 이내에 카카오톡으로\n선물 메시지를 다시 보내실 수 없어요.\n게임 내 메시지함으로만 전달됩니다.");
			Told(game, "You sent 5 seeds\nto Sora.");
			Assert.Single(log_.ToString().Split('\n').Where(l => l.StartsWith("Kakao link message 2597 to 10004")));
			// Both sends reached Sora as seed gifts, item 3001.
			Assert.Equal(2, Inbox(game, sora).Count(m => m.ullReqFriendGID == Database.userInfo.ullGameID && m.uiItemID == 3001));
			// Each seed gift costs 2 stars: 5 - 2 - 2 = 1.
			Assert.Equal(1u, Database.userInfo.Cash);
		});
	}
}
