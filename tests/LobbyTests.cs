/*
 * The tests drive the Menu scene through TestGame and check what the player sees. Play writes a
 * Kakao profile file, builds a game with or without its server, and runs the steps. It then
 * requires that Host logged no errors, and it deletes the profile whatever happens. The helpers
 * find on-screen objects by path suffix and read their label or sprite. Before a click they wait
 * until UIMenuMgr's private isSetStateWorking flag is false. Screen tests sign in or go offline,
 * clear the first-day popups and assert on the text dump from game.Show(). Rule tests call
 * Cor_SetState directly, move seed timers, feed a serialized buddy page to Database.BuddyList and
 * write Database fields to watch the labels follow.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The Menu scene's lobby (UIMenuMgr, LobbyUser) as the player joins them, then the rules they
/// rest on: the state stack, the seed refill, Database's buddy list indexes and the setters that
/// write the labels. Sora (10004) is a seeded player past the tutorial with 250 friend points.
/// </summary>
public class LobbyTests
{
	/// <summary>
	/// Path suffix of the lobby's start button; its presence is how the helpers tell that the lobby
	/// is drawn.
	/// </summary>
	const string Lobby = "lobbyGroup/lobby/btnStart";
	/// <summary>
	/// Each line holds '|'-separated fields: one "me" line and two "friend" lines. The photo test
	/// fills the empty field after "app" in Mina's line with a URL.
	/// </summary>
	const string Sora = "me|10004|Sora||talk-10004|false\nfriend|10002|Mina|app||false|true\nfriend|10003|Joon|app||false|true\n";

	/// <summary>
	/// Play writes this file and deletes it in its finally block. A null profile leaves no file at
	/// all.
	/// </summary>
	static string ProfilePath { get { return Path.Combine(TestEnv.DataPath, "KakaoProfile.txt"); } }

	/// <summary>
	/// This is read anew on every use, so it always refers to the menu manager of the game that is
	/// running now.
	/// </summary>
	static UIMenuMgr Menu { get { return SceneMgr.menu.Mgr; } }

	/// <summary>Starts the program for the Kakao profile given (null: the default new player) and runs the steps; seedLines are added to the server's seed.</summary>
	static void Play(string profile, Action<TestGame> steps, bool server = true, string seedLines = null)
	{
		TestEnv.Init();
		// With no profile written, the game signs in as the default new player. The tutorial and
		// offline tests rely on this.
		if (profile != null)
			File.WriteAllText(ProfilePath, profile);
		try
		{
			// The Host.Errors check runs inside the using block, before the game is disposed. The
			// using also disposes the game when a step throws.
			using (var game = new TestGame(server, seedLines: seedLines))
			{
				steps(game);
				Assert.Empty(Host.Errors);
			}
		}
		finally { File.Delete(ProfilePath); }
	}

	/// <summary>Signs in through Kakao, closes the notice and touches the title until the lobby shows.</summary>
	static void SignIn(TestGame game)
	{
		// The terms button must be clicked before the Kakao button. TouchTitle keeps tapping the
		// title until the lobby's start button appears and returns false if it never does.
		game.Click("btnTnC");
		game.Click("btnKakao");
		Assert.True(game.TouchTitle(() => game.Has(Lobby)));
	}

	/// <summary>Closes the weekly rank and attendance popups a first sign-in of the week and day brings.</summary>
	static void ClosePopups(TestGame game)
	{
		game.Click("popupWeeklyRank/btnBack");
		game.Click("popupAttendCheck/btnOk");
		// Waiting for both the popup to go and the Lobby state means callers start from a settled
		// lobby with no slide still running.
		Assert.True(game.RunUntil(() => !game.Has("popupAttendCheck") && Menu.State == UIMenuMgr.StateMgr.State.Lobby));
	}

	/// <summary>
	/// Reaches the lobby without signing in. It takes the offline button, confirms the yes/no popup
	/// that touching the title brings, and waits for the Lobby state.
	/// </summary>
	static void Offline(TestGame game)
	{
		game.Click("btnTnC");
		game.Click("btnOffline");
		Assert.True(game.TouchTitle(() => game.Has(Lobby), "popupYesNo/btnYes"));
		Assert.True(game.RunUntil(() => Menu.State == UIMenuMgr.StateMgr.State.Lobby));
	}

	static GameObject Object(string path)
	{
		// The leading '/' makes the match cover whole path segments, so "btnStart" cannot match
		// "xbtnStart". The method returns null when no on-screen object matches.
		return Host.AllObjects.FirstOrDefault(go => ScreenText.OnScreen(go) && ScreenText.PathOf(go).EndsWith("/" + path));
	}

	/// <summary>Whether an on-screen object's path ends with the given one (a panel slid aside is not).</summary>
	static bool Shown(string path)
	{
		return Object(path) != null;
	}

	/// <summary>Clicks the object once it is on screen and no state change runs.</summary>
	static void Tap(TestGame game, string path)
	{
		// The failure message carries the whole screen dump, so a missing path can be looked up in
		// it.
		Assert.True(game.RunUntil(() => Shown(path) && !Busy), "nothing at " + path + "\n" + game.Show());
		game.Do("click " + path);
	}

	static string Label(string path)
	{
		GameObject go = Object(path);
		// Unity's GameObject bool test is false for a missing or destroyed object, and Label then
		// returns null instead of throwing.
		return go ? go.GetComponent<UILabel>().text : null;
	}

	/// <summary>A state change is running (Cor_SetState drops others meanwhile).</summary>
	static bool Busy
	{
		// The private field is read by reflection, so renaming it in UIMenuMgr breaks every wait
		// that uses Busy.
		get { return (bool)typeof(UIMenuMgr).GetField("isSetStateWorking", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Menu); }
	}

	static string Sprite(string path)
	{
		// Unlike Label, this throws when nothing at the path is on screen.
		return Object(path).GetComponent<UISprite>().spriteName;
	}

	static string Logged(Action act)
	{
		// Console.Out is put back in finally even when the action throws, so later output is not
		// swallowed.
		TextWriter console = Console.Out;
		var log = new StringWriter();
		Console.SetOut(log);
		try { act(); }
		finally { Console.SetOut(console); }
		return log.ToString();
	}

	// ---- screens -------------------------------------------------------------------------

	[Fact]
	public void MenuStart_SendsTheResultAGameLeftUnsent_ThenItsResultLeadsToTheLobby()
	{
		TestEnv.Init();
		File.WriteAllText(ProfilePath, Sora);
		// The first game is not in a using block. Its server must keep running while the second
		// game starts without one, so it is disposed only in the finally block.
		var first = new TestGame();
		try
		{
			SignIn(first);
			ClosePopups(first);
			string top = first.Show();
			Assert.Contains("top/pos/Lv: 9\n", top);
			Assert.Contains("btnGoldShop/Gold: 9,100\n", top);
			Assert.Contains("btnStarShop/StarGem: 30\n", top);
			Tap(first, "lobby/btnStart");
			Tap(first, "itemShop/btnStart");
			Assert.True(first.RunUntil(() => first.Has("ui_game/top/menu/btnPause")));

			// The program ends in the game, after its last save, a hammer used and the +10 s bought.
			ulong id = Database.userInfo.ullGameID;
			Assert.True(Settings.GetBool(id + "_Saved"));
			Settings.SetInt(id + "_Save_02", 1000);
			Settings.SetInt(id + "_Save_08", 44);
			Settings.SetInt(id + "_bomb", 1);
			Settings.SetBool(id + "_add10", true);
			// Flushing writes the keys out so the second TestGame, a fresh start, reads them.
			Settings.Flush();
			using (var game = new TestGame(server: false, returning: true))	// the first game's server still runs
			{
				Assert.True(game.TouchTitle(() => game.Has("result/pos/btnLobby")));
				Assert.True(game.RunUntil(() => Label("result/pos/finalScore") == "1,090"));	// 1000 and level 9's 9 %
				top = game.Show();
				Assert.Contains("btnStarShop/StarGem: 25\n", top);			// the +10 s: 5 stars
				Assert.Contains("top/pos/ExpBar: 0.05\n", top);				// 44 of level 9's 900
				// Once the result has been sent, the saved game's keys are cleared.
				Assert.False(Settings.GetBool(id + "_Saved") || Settings.GetBool(id + "_add10"));
				Assert.Equal(0, Settings.GetInt(id + "_bomb"));
				Assert.Equal(3, Database.buddyList.list.Count);

				game.Run(1.5f);	// a best score plays its sound for a second first
				game.Do("click result/pos/btnLobby");
				// Waiting for item_0002 means all three buddy rows are drawn again.
				Assert.True(game.RunUntil(() => game.Has("lobby/Grid/List/item_0002")));
				// Coming back from the result leaves a stack holding only Lobby.
				Assert.Equal(new[] { UIMenuMgr.StateMgr.State.Lobby }, Menu.StateList);
				Assert.Empty(Host.Errors);
			}
		}
		finally
		{
			first.Dispose();
			File.Delete(ProfilePath);
		}
	}

	[Fact]
	public void Lobby_ListsTheFriendsInFiveRows_ThenWeeklyRankAndAttendance_ItsRewardAfterOk()
	{
		// Builds five friend lines with login IDs 20001 to 20005. For example, i = 0 gives "2000"
		// + "1", which is 20001, for Alex.
		string friends = string.Concat(new[] { "Alex", "Bora", "Chris", "Dana", "Eun" }.Select((n, i) => "friend|2000" + (i + 1) + "|" + n + "|app||false|true\n"));
		Play(Sora + friends, game =>
		{
			SignIn(game);
			Assert.True(game.RunUntil(() => game.Has("popupWeeklyRank/btnBack")));
			string screen = game.Show();
			// Eight players, best weekly score first, in five rows; the first five hold the medals.
			Assert.Contains("Grid/List/item_0000/rankLabel/WeekRank1(Clone)/rank: 1\n", screen);
			Assert.Contains("Grid/List/item_0000/nickName: Alex\n", screen);
			Assert.Contains("Grid/List/item_0004/photoFrame/levelBack/level: 9\n", screen);
			Assert.Contains("Grid/List/item_0004/nickName: Sora\n", screen);
			Assert.Contains("Grid/List/item_0004/score: 12,100\n", screen);
			Assert.DoesNotContain("item_0005", screen);
			// Last week among the buddies of then: Mina 9,100, Joon 7,300, Sora 6,600.
			Assert.Contains("popupWeeklyRank/inFrame/info/info1: 3\n", screen);
			Assert.Contains("popupWeeklyRank/inFrame/score: 6,600\n", screen);
			Assert.Contains("popupWeeklyRank/Grid/0003/nickName: Sora\n", screen);

			game.Do("click popupWeeklyRank/btnBack");
			Assert.True(game.RunUntil(() => game.Has("popupAttendCheck/btnOk")));
			// The description nests two table texts, filled with day 1 and an amount of 300. That
			// amount matches the gold rising from 8,800 to 9,100 after Ok.
			Assert.Equal(string.Format(Table.GetText(1020009), 1, string.Format(Table.GetText(1020008), 300)), Label("popupAttendCheck/inFrame/desc"));
			Assert.True(game.Has("popupAttendCheck/inFrame/day1/stamp"));
			Assert.False(game.Has("popupAttendCheck/inFrame/day2/stamp"));
			Assert.Contains("btnGoldShop/Gold: 8,800\n", game.Show());
			game.Do("click popupAttendCheck/btnOk");
			Assert.True(game.RunUntil(() => Label("btnGoldShop/Gold") == "9,100"));
			// Both received flags are clear once their popups have been shown and closed.
			Assert.False(Database.weeklyRank.received || Database.attendCheck.received);

			// A drag on a row scrolls: the rows going out show the next players, without medals.
			game.Do("drag lobby/Grid/List/item_0001 0 180");
			screen = game.Show();
			// After the drag, rows from item_0005 on exist, and their rank label holds a plain
			// number with no medal child.
			Assert.Contains("Grid/List/item_0005/rankLabel: 6\n", screen);
			Assert.Contains("Grid/List/item_0006/nickName: Mina\n", screen);
			Assert.DoesNotContain("item_0000", screen);
			Assert.DoesNotContain("item_0005/rankLabel/WeekRank", screen);
		});
	}

	/// <summary>Keep-alives every ten seconds: answered, they keep an idle player on; the first one after the
	/// server restarts finds the link gone, and the game joins again, its weekly rank notify replacing the rows.</summary>
	[Fact]
	public void KeepAlive_AnIdleLobbyStaysOn_AServerRestartIsNoticedAndJoinedAgain()
	{
		Play(Sora, game =>
		{
			SignIn(game);
			ClosePopups(game);
			// For 50 seconds nothing moves the state away from USER_Info_Received, which spans
			// about five keep-alive rounds.
			Assert.False(game.RunUntil(() => Network.Inst.State != NetworkState.USER_Info_Received, 50));

			// A new GameServer is started after the one the game was using has been stopped.
			game.Server.Stop();
			var server = new GameServer();
			server.Start();
			try
			{
				// Eleven seconds is enough for one ten-second keep-alive round to find the link
				// gone.
				Assert.True(game.RunUntil(() => Network.Inst.State == NetworkState.MGMS_Disconnected, 11));
				Assert.True(game.RunUntil(() => Network.Inst.State == NetworkState.USER_Info_Received && Database.weeklyRank.received));
				// The list count equals the notify's uiCount, so the rows were replaced, not
				// appended.
				Assert.Equal((int)Database.weeklyRank.uiCount, Database.weeklyRank.list.Count);
				Assert.False(game.RunUntil(() => Network.Inst.State != NetworkState.USER_Info_Received, 30));
			}
			finally { server.Stop(); }
		});
	}

	[Fact]
	public void Seeds_FiveHearts_ASeedToAFriendAsksForTheKakaoMessageFirst_OwnRowTurnsReceivingOffAndOn()
	{
		Play(Sora, game =>
		{
			SignIn(game);
			ClosePopups(game);
			// A full stock of seeds shows MAX instead of a countdown.
			Assert.Equal("MAX", Label("seed/btnSeedShop/cntSeed"));
			Assert.All(Enumerable.Range(1, 5), i => Assert.Equal("Menu_IMG_Heart", Sprite("seed/Seed_" + i + "/SeedTemp")));

			// Rows: Sora, Mina, Joon.
			string log = Logged(() =>
			{
				game.Do("click item_0001/btnSeed");
				Assert.True(game.RunUntil(() => game.Has("popupYesNo/btnYes")));
				Assert.StartsWith("Mina ", Label("popupYesNo/text"));
			});
			// No Kakao message is logged before Yes is chosen.
			Assert.DoesNotContain("Kakao link message", log);
			log = Logged(() =>
			{
				game.Do("click popupYesNo/btnYes");
				Assert.True(game.RunUntil(() => Label("popupYes/text") == string.Format(Table.GetText(1030014), "Mina")));
			});
			Assert.Contains("Kakao link message 2597 to 10002 (Mina) sender_name=Sora", log);
			game.Do("click popupYes/btnOk");
			// The row's seed button now counts down in minutes and seconds, starting at 59:xx.
			Assert.Matches("^59:[0-5][0-9]$", Label("item_0001/btnSeed/Label"));
			// While the wait runs, the button loses its OnSeed handler, so it cannot be sent
			// twice.
			Assert.DoesNotContain("item_0001/btnSeed (OnSeed)", game.Show());
			Assert.Equal("60/100", Label("lobby/giftPoint/text"));	// 10 friend points a seed

			// The player's own row is found by the game ID of the network connection.
			Database.Buddy me = Database.buddyList.GetByGID(Network.Inst.GameID);
			game.Do("click item_0000/btnSeed");
			// On the player's own row the seed button toggles ucHeartFlag, 1 to 0 and back, and
			// the sprite follows the flag.
			Assert.True(game.RunUntil(() => me.ucHeartFlag == 0));
			Assert.Equal("Menu_B_AP_OFF", Sprite("item_0000/btnSeed"));
			game.Do("click item_0000/btnSeed");
			Assert.True(game.RunUntil(() => me.ucHeartFlag == 1));
			Assert.Equal("Menu_B_AP_ON", Sprite("item_0000/btnSeed"));
		});
	}

	/// <summary>A seed waits three seconds before the next may go to that friend; the row redrawn after the wait can send again.</summary>
	[Fact]
	public void Seeds_AfterTheWaitTheRedrawnRowCanSendAgain()
	{
		Play(Sora, game =>
		{
			SignIn(game);
			ClosePopups(game);
			Tap(game, "item_0001/btnSeed");
			// Choosing No sends the seed without the Kakao message.
			Tap(game, "popupYesNo/btnNo");	// no Kakao message
			Tap(game, "popupYes/btnOk");
			// This is the sprite shown during the wait. Within five seconds it turns back to the
			// normal send sprite.
			Assert.Equal("Menu_Frame_03", Sprite("item_0001/btnSeed"));
			Assert.True(game.RunUntil(() => Sprite("item_0001/btnSeed") == "Menu_B_Send_Normal", 5));
			// Going to the rank screen and back redraws the lobby rows. The redrawn row must still
			// be sendable and must have its OnSeed handler back.
			Tap(game, "btnRank");
			Tap(game, "entireRank/pos/btnBack");
			Assert.True(game.RunUntil(() => Shown("lobby/Grid/List/item_0001") && !Busy));
			Assert.Equal("Menu_B_Send_Normal", Sprite("item_0001/btnSeed"));
			Assert.Contains("item_0001/btnSeed (OnSeed)", game.Show());
		}, seedLines: "heart 600 3 10\n");
	}

	[Fact]
	public void ChallengeFlag_OwnRowAsksAndTurnsAcceptingChallengesOffAndOn()
	{
		Play(Sora, game =>
		{
			SignIn(game);
			ClosePopups(game);
			Database.Buddy me = Database.buddyList.GetByGID(Network.Inst.GameID);
			Assert.Equal("Menu_B_VS_ON", Sprite("item_0000/btnVS"));
			// Each step gives the popup's text ID, the ucChallengeFlag expected after Yes and the
			// sprite expected after that. The first click turns challenges off and the second
			// turns them on.
			foreach (var step in new[] { Tuple.Create(1030009u, 0, "Menu_B_VS_OFF"), Tuple.Create(1030010u, 1, "Menu_B_VS_ON") })
			{
				game.Do("click item_0000/btnVS");
				Assert.True(game.RunUntil(() => Label("popupYesNo/text") == Table.GetText(step.Item1) && game.Has("popupYesNo/btnYes")));
				game.Do("click popupYesNo/btnYes");
				Assert.True(game.RunUntil(() => me.ucChallengeFlag == step.Item2 && !game.Has("popupYesNo")));
				Assert.Equal(step.Item3, Sprite("item_0000/btnVS"));
			}
			// A friend's row shows the plain VS sprite, not the on/off pair.
			Assert.Equal("Menu_B_VS_Normal", Sprite("item_0001/btnVS"));
		});
	}

	/// <summary>Escape while the answered popup is still on screen does not answer it again.</summary>
	[Fact]
	public void ChallengeFlag_YesThenEscapeAsThePopupCloses_TheYesHolds()
	{
		Play(Sora, game =>
		{
			SignIn(game);
			ClosePopups(game);
			Database.Buddy me = Database.buddyList.GetByGID(Network.Inst.GameID);
			game.Do("click item_0000/btnVS");
			Assert.True(game.RunUntil(() => game.Has("popupYesNo/btnYes")));
			game.Do("click popupYesNo/btnYes");
			// Escape arrives while the popup is closing. The flag must still end at 0, within five
			// seconds.
			game.Do("key escape");
			Assert.True(game.RunUntil(() => me.ucChallengeFlag == 0 && !game.Has("popupYesNo"), 5));
			Assert.Equal("Menu_B_VS_OFF", Sprite("item_0000/btnVS"));
		});
	}

	[Fact]
	public void Profile_ARowsPhotoShowsLevelScoreStatsAndAnimal()
	{
		Play(Sora, game =>
		{
			SignIn(game);
			ClosePopups(game);
			game.Do("click item_0001/photoFrame");	// Mina: level 6, best 15,200
			Assert.True(game.RunUntil(() => game.Has("popupUserInfo/btnBack")));
			string screen = game.Show();
			Assert.Contains("popupUserInfo/nickName: Mina\n", screen);
			Assert.Contains("popupUserInfo/inFrame1/level: 6\n", screen);
			Assert.Contains("popupUserInfo/inFrame1/score: 15,200\n", screen);
			Assert.Contains("popupUserInfo/inFrame2/l01_maxCombo: 0\n", screen);
			// The animal is shown as a model under popupUserInfo/animal.
			Assert.Contains("[model] UIMenuMgr/UI Root (2D)/ui_lobby/center/popup/popupUserInfo/animal/Rabbit_model\n", screen);
			Assert.Contains("popupUserInfo/btnClick (onUserInfoClick)", screen);
			game.Do("click popupUserInfo/btnBack");
			Assert.True(game.RunUntil(() => !game.Has("popupUserInfo")));
		});
	}

	[Fact]
	public void Photo_ThatIsNoImage_LeavesTheFrameEmptyAndIsNotCached()
	{
		string url = "file://" + Path.Combine(TestEnv.DataPath, "mina-photo.txt");
		TestEnv.Init();
		File.WriteAllText(url.Substring(7), "not an image");
		// The URL goes into the empty field after "app" in Mina's friend line.
		Play(Sora.Replace("Mina|app|", "Mina|app|" + url), game =>
		{
			SignIn(game);
			ClosePopups(game);
			// A photo that fails to load leaves the empty-frame sprite on the row.
			Assert.Equal("Menu_Frame_Photo_empty", Sprite("item_0001/photoFrame"));	// Mina
			Texture2D cached;
			Assert.False(ImageLoader.IsCached(url, out cached));
		});
	}

	[Fact]
	public void GiftDraw_PicksOneOfThree_ThePrizeIsAddedAndTheOthersShowDecoys()
	{
		Play(Sora, game =>
		{
			SignIn(game);
			ClosePopups(game);
			uint gold = Database.userInfo.Gold;
			// With 250 friend points the badge reads 2, one draw for each full 100 points.
			Assert.Equal("2", Label("btnGetGift/giftCount/count"));
			game.Do("click lobby/btnGetGift");
			Assert.True(game.RunUntil(() => game.Has("popupGift/btnTake")));
			Assert.Equal("2", Label("popupGift/count"));
			game.Do("click popupGift/btnTake");
			Assert.True(game.RunUntil(() => game.Has("popupGiftSelect/item2")));
			game.Do("click popupGiftSelect/item2");
			Assert.True(game.RunUntil(() => game.Has("popupGiftSelect/result3/desc")));
			// After the pick, the two other choices are hidden and all three result slots show
			// text.
			Assert.False(game.Has("popupGiftSelect/item1") || game.Has("popupGiftSelect/item3"));
			string prize = Label("popupGiftSelect/result2/desc");
			// Each result reads either as an item name, a count and " 개", or as a gold amount
			// followed by " 골드".
			Assert.All(new[] { prize, Label("popupGiftSelect/result1/desc"), Label("popupGiftSelect/result3/desc") },
				text => Assert.Matches(@"^(.+ \d+ 개|[\d,]+ 골드)$", text));

			game.Do("click popupGiftSelect/cover");
			Assert.True(game.RunUntil(() => !game.Has("popupGiftSelect")));
			// One draw costs 100 friend points, so 250 drops to 150.
			Assert.Equal(150u, Database.userInfo.FriendPoint);
			Assert.Equal("1", Label("popupGift/count"));
			if (prize.EndsWith(" 골드"))
				Assert.Equal(gold + uint.Parse(prize.Split(' ')[0].Replace(",", "")), Database.userInfo.Gold);
			else
				Assert.Contains(Database.itemList.list.Values, item => prize == Table.GetShopItemInfoByID(item.uiItemID).Name + " " + item.uiRemainCnt + " 개");
			game.Do("click popupGift/btnBack");
			Assert.True(game.RunUntil(() => !game.Has("popupGift")));
			Assert.Equal("1", Label("btnGetGift/giftCount/count"));
		});
	}

	[Fact]
	public void Tutorial_FirstRun_AngelBalloonsAndTaps_EndInTheTutorialGame()
	{
		Play(null, game =>
		{
			game.Click("btnTnC");
			game.Click("btnKakao");
			Assert.True(game.TouchTitle(() => game.Has("tutorial/angel/angel/balloonR/descR")));
			Assert.Equal(0, Database.userInfo.ucTutorial);
			// The click is sent on each check inside RunUntil, so it repeats until the condition
			// holds or time runs out.
			Func<string, Func<bool>, bool> tap = (path, until) => game.RunUntil(() => { Program.Command("click tutorial/" + path); return until(); });
			Assert.True(tap("coverT", () => game.Has("balloonL/descL")));										// onTutoPassOut
			Assert.True(tap("coverB", () => Label("balloonR/descR") == Table.GetText(3000002)));
			// The item shop step waits for a tap on the button it points at (onTutoPassIn), not outside.
			game.RunUntil(() => { Program.Command("click tutorial/coverT"); return false; }, 4);
			Assert.Equal(Table.GetText(3000002), Label("balloonR/descR"));
			Assert.False(game.Has("itemShop/btnStart"));
			Assert.True(tap("cover", () => Label("balloonL/descL") == Table.GetText(3000003)));
			// The item shop slides in within three seconds of the tap on the pointed-at button.
			Assert.True(game.RunUntil(() => Shown("itemShop/btnStart"), 3));
			Assert.True(tap("coverT", () => Label("balloonL/descL") == Table.GetText(3000004)));
			Assert.True(tap("cover", () => game.Has("ui_game_tutorial")));
		});
	}

	[Fact]
	public void Navigation_EscapeClosesTheTopPopupElseGoesBack_BackReturns_LobbyAsksToQuit()
	{
		Play(Sora, game =>
		{
			SignIn(game);
			Assert.True(game.RunUntil(() => game.Has("popupWeeklyRank/btnBack")));
			// The first escape closes the weekly rank popup, and the attendance popup follows it.
			game.Do("key escape");
			Assert.True(game.RunUntil(() => game.Has("popupAttendCheck/btnOk")));
			Assert.False(game.Has("popupWeeklyRank"));
			game.Do("key escape");
			Assert.True(game.RunUntil(() => !game.Has("popupAttendCheck")));

			// Clicks go through Tap, which waits for the target to be shown and idle. Other
			// commands are sent as they are. The helper then waits up to ten seconds for exactly
			// the given stack with no state change running.
			Func<string, UIMenuMgr.StateMgr.State[], bool> to = (command, states) =>
			{
				if (command.StartsWith("click "))
					Tap(game, command.Substring(6));
				else
					game.Do(command);
				return game.RunUntil(() => Menu.StateList.SequenceEqual(states) && !Busy, 10);
			};
			var lobby = UIMenuMgr.StateMgr.State.Lobby;
			var shop = UIMenuMgr.StateMgr.State.ItemShop;
			Assert.True(to("click btnRank", new[] { lobby, UIMenuMgr.StateMgr.State.EntireRank }));
			Assert.True(to("click entireRank/pos/btnBack", new[] { lobby }));
			Assert.True(Shown("lobby/Grid/List/item_0000"), game.Show());
			Assert.True(to("click lobby/btnStart", new[] { lobby, shop }));
			Assert.True(to("click btnGoldShop", new[] { lobby, shop, UIMenuMgr.StateMgr.State.Shop_Gold }));
			// Escape from the gold shop pops only that entry, back to the item shop.
			Assert.True(to("key escape", new[] { lobby, shop }));
			Assert.True(Shown("itemShop/btnStart"));
			Assert.True(to("click itemShop/btnBack", new[] { lobby }));
			Assert.True(to("click btnOption", new[] { lobby, UIMenuMgr.StateMgr.State.Option }));
			Assert.True(to("key escape", new[] { lobby }));

			// With only Lobby on the stack, escape asks whether to quit instead of going back. No
			// keeps the lobby.
			game.Do("key escape");
			Assert.True(game.RunUntil(() => Label("popupYesNo/text") == Table.GetText(1000014) && game.Has("popupYesNo/btnNo")));
			game.Do("click popupYesNo/btnNo");
			Assert.True(game.RunUntil(() => !game.Has("popupYesNo")));
			Assert.True(game.Has(Lobby));
		});
	}

	// ---- rules --------------------------------------------------------------------------

	/// <summary>Cor_SetState pushes, pops or replaces the entry on top; BeforeState is the one below it.</summary>
	[Fact]
	public void StateStack_CorSetStateKeepsOneShopEntry_BackPops_ALobbyResets_ChangesDuringOneAreDropped()
	{
		Play(null, game =>
		{
			Offline(game);
			// After each change, the helper waits until it has finished and then half a second
			// more, so the next call is not dropped.
			Action<UIMenuMgr.StateMgr.State> go = state =>
			{
				Menu.SendMessage("Cor_SetState", state);
				Assert.True(game.RunUntil(() => !Busy, 10));
				game.Run(0.5f);
			};
			// An anonymous object gives the states short names for the asserts below.
			var S = new { Lobby = UIMenuMgr.StateMgr.State.Lobby, Shop = UIMenuMgr.StateMgr.State.ItemShop, Gold = UIMenuMgr.StateMgr.State.Shop_Gold,
				Star = UIMenuMgr.StateMgr.State.Shop_Star, Challenge = UIMenuMgr.StateMgr.State.Challenge, Message = UIMenuMgr.StateMgr.State.Message };
			Assert.Equal(UIMenuMgr.StateMgr.State.None, Menu.BeforeState);
			go(S.Shop);
			go(S.Gold);
			Assert.Equal(S.Shop, Menu.BeforeState);
			// A shop asked for over a shop replaces the top entry instead of stacking a third
			// shop.
			go(S.Star);
			Assert.Equal(new[] { S.Lobby, S.Shop, S.Star }, Menu.StateList);
			go(S.Gold);
			Assert.Equal(new[] { S.Lobby, S.Shop, S.Gold }, Menu.StateList);

			// Back from a shop pops it; a change asked for while that one slides is dropped.
			Menu.SendMessage("Cor_SetState", Menu.BeforeState);
			// This second request arrives while the first is still running, so it is dropped and
			// the stack keeps Shop.
			Menu.SendMessage("Cor_SetState", S.Lobby);
			Assert.True(game.RunUntil(() => !Busy, 10));
			Assert.Equal(new[] { S.Lobby, S.Shop }, Menu.StateList);
			Assert.Equal(S.Lobby, Menu.BeforeState);

			// Going to Lobby clears the stack back to a single entry.
			go(S.Lobby);
			Assert.Equal(new[] { S.Lobby }, Menu.StateList);
			go(S.Challenge);
			go(S.Message);
			Assert.Equal(new[] { S.Lobby, S.Challenge, S.Message }, Menu.StateList);
			go(Menu.BeforeState);	// back to the challenge screen: one Challenge entry
			Assert.Equal(new[] { S.Lobby, S.Challenge }, Menu.StateList);
			go(S.Lobby);
			Assert.Equal(new[] { S.Lobby }, Menu.StateList);
		}, server: false);
	}

	/// <summary>Offline with no seeds five are given; then one seed each time the timer runs out, the timer moving on by usHeartDuration, up to five.</summary>
	[Fact]
	public void SeedRefill_FiveOfflineWithNone_ThenOnePerHeartDurationUpToFive()
	{
		Play(null, game =>
		{
			Offline(game);
			Database.USERInfo user = Database.userInfo;
			// An offline player with no seeds is given all five.
			Assert.Equal(5u, user.Seed);
			Assert.Equal("MAX", Label("seed/btnSeedShop/cntSeed"));

			int now = Util.GetTimeT();
			user.usHeartDuration = 600;
			user.uiNextHeartSec = (uint)(now - 601);	// two refills due
			user.Seed = 2;
			Assert.Equal("Menu_IMG_Heart_bg", Sprite("seed/Seed_3/SeedTemp"));
			Menu.SendMessage("Cor_LobbyGroup_Heart_Init");
			Assert.True(game.RunUntil(() => user.Seed == 4, 2.5f));	// one a tick
			// Refills were due at now-601 and now-1. Each one moves the timer 600 seconds on, so
			// it ends at now-601+1200, which is now+599. The next refill is therefore just under
			// ten minutes away, as the label checked below shows.
			Assert.Equal((uint)(now - 601 + 1200), user.uiNextHeartSec);
			game.Run(3);
			Assert.Equal(4u, user.Seed);
			Assert.Matches("^(9:5[0-9]|10:00)$", Label("seed/btnSeedShop/cntSeed"));
			Assert.Equal("Menu_IMG_Heart", Sprite("seed/Seed_4/SeedTemp"));
			Assert.Equal("Menu_IMG_Heart_bg", Sprite("seed/Seed_5/SeedTemp"));

			// Setting the timer to now makes one more refill due, which brings the seeds to five.
			user.uiNextHeartSec = (uint)Util.GetTimeT();
			Assert.True(game.RunUntil(() => user.Seed == 5, 2));
			game.Run(3);
			Assert.Equal(5u, user.Seed);
			// At five seeds no further refill comes, and the label goes back to MAX.
			Assert.Equal("MAX", Label("seed/btnSeedShop/cntSeed"));
		}, server: false);
	}

	static byte[] Page(params MSNGBuddyListRES.Buddy[] buddies)
	{
		// ToBytes writes the header with room for size times count bytes after it and returns in
		// offset where that room starts. Each record is then copied in back to back.
		int offset, size = RawSerializer.SizeOf<MSNGBuddyListRES.Buddy>();
		byte[] buf = RawSerializer.ToBytes(new MSNGBuddyListRES { usTotPage = 1, uiCount = (uint)buddies.Length }, size * buddies.Length, out offset);
		foreach (var b in buddies) { RawSerializer.Copy(b, buf, offset); offset += size; }
		return buf;
	}

	[Fact]
	public void BuddyList_IndexesByGameAndLoginID_UnknownIDsGiveDefaults()
	{
		// This test has no Play call, so it builds the list straight from a serialized page and
		// resets Host itself at the end.
		TestEnv.Init();
		Database.BuddyList list = Database.buddyList;
		list.Set(Page(new MSNGBuddyListRES.Buddy { ullFriendGID = 501, ullLoginID = 10002, szFriendNick = "Mina", ucKakaoFlag = 1 },
			new MSNGBuddyListRES.Buddy { ullFriendGID = 503, ullLoginID = 10004, szFriendNick = "Sora", uiLastGameScore = 0 }));
		// Index 1 because Sora's record is the second one in the page.
		Assert.Equal(1, list.GetIndex(503));
		Assert.Equal("10004", list.GetLoginID(503));
		Assert.Equal(501UL, list.GetGameID(10002));
		Assert.Equal("Sora", list.GetByLID(10004).szFriendNick);
		// The lookup by game ID returns the stored record object itself, not a copy.
		Assert.Same(list.list[0], list.GetByGID(501));
		Assert.Equal(1, list.GetKakaoFlag(501));
		list.SetKakaoFlag(501, 0);
		// SetKakaoFlag writes into the stored record in place.
		Assert.Equal(0, list.list[0].ucKakaoFlag);
		Assert.Equal(Database.Inst.GetClassName(0, "Sora"), list.GetClassName(503));

		Assert.Equal(-1, list.GetIndex(999));
		Assert.Equal(string.Empty, list.GetLoginID(999));
		Assert.Equal(0UL, list.GetGameID(999));
		Assert.Null(list.GetByLID(999));
		// Unlike GetByLID, which gives null for an unknown ID, GetByGID gives a default record
		// whose game ID is 0.
		Assert.Equal(0UL, list.GetByGID(999).ullFriendGID);
		Assert.Equal(0, list.GetKakaoFlag(999));
		list.SetKakaoFlag(999, 1);
		Assert.Equal(string.Empty, list.GetClassName(999));
		Host.Reset();
	}

	[Fact]
	public void Setters_WriteTheTopBarAndLobbyLabels_OnlyWhileTheMenuIsLive()
	{
		TestEnv.Init();
		// With no menu running, the setter keeps the value and writes no label.
		Database.userInfo.Gold = 77;	// no menu: kept, nothing written
		Assert.Equal(77u, Database.userInfo.Gold);
		Play(null, game =>
		{
			Offline(game);
			Database.USERInfo user = Database.userInfo;
			user.Gold = 12345;
			user.Cash = 1000;
			user.Level = 3;
			user.Exp = 450;	// level 3 from 300, level 4 from 600
			user.FriendPoint = 345;
			Database.Inst.ChallengeCount = 2;
			Database.Inst.MessageCount = 0;
			string screen = game.Show();
			Assert.Contains("btnGoldShop/Gold: 12,345\n", screen);
			Assert.Contains("btnStarShop/StarGem: 1,000\n", screen);
			Assert.Contains("top/pos/Lv: 3\n", screen);
			// The bar is (450-300)/(600-300), which is 0.50.
			Assert.Contains("top/pos/ExpBar: 0.50\n", screen);
			Assert.Contains("lobby/giftPoint: 0.45\n", screen);
			// 345 friend points give 3 gift draws on the badge and 45 toward the next draw, that
			// is 45/100 and a bar of 0.45.
			Assert.Contains("lobby/giftPoint/text: 45/100\n", screen);
			Assert.Contains("[button] UIMenuMgr/UI Root (2D)/ui_lobby/center/lobbyGroup/lobby/btnGetGift (onGetGift)\n", screen);
			Assert.Contains("btnGetGift/giftCount/count: 3\n", screen);
			Assert.Contains("btnChallenge/challengeCount/count: 2\n", screen);
			// A message count of 0 hides the message badge.
			Assert.DoesNotContain("btnMessage/messageCount", screen);

			user.FriendPoint = 99;
			user.Exp = 100;	// below the level: an empty bar
			screen = game.Show();
			// Below 100 points the gift button loses its handler and its badge.
			Assert.DoesNotContain("btnGetGift (onGetGift)", screen);
			Assert.DoesNotContain("giftCount", screen);
			Assert.Contains("top/pos/ExpBar: 0.00\n", screen);
		}, server: false);
	}
}
