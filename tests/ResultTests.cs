/*
 * Drives the Menu scene through a headless TestGame and then checks three Database classes
 * directly. Each scenario passes its steps to Play, which writes the Kakao profile file, starts a
 * custom GameServer if one is given, and afterwards removes the profile and the saved-game key.
 * The steps share helpers that poll the frame loop with RunUntil: SignIn clicks through popups
 * until the lobby, Shown and Label find on-screen objects by path suffix, Tap clicks once an
 * object appears, and PlayGame steers a real game to a score. The waits read the static State and
 * Database fields the game updates. The last three tests call SHOPItemBuy, Result and MSNGRankList
 * with hand-made lists or raw serialized pages, without a running game.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The Menu scene's game start, result, challenge and ranking (UIMenuMgr, ShopItem, ChallengeItem,
/// RankItem) as the player joins them, then the rules they rest on: SHOPItemBuy's flags and cost, the
/// score history's top ten and eleventh slot, the rank list's pages. Mina (10002) is a seeded player with
/// challenges from Sora; Yuri (10007) has not played this week and her one friend, Ivan, has 20 points.
/// </summary>
public class ResultTests
{
	const string Notice = "popupAnnounce/frame/btnBack", ShopStart = "itemShop/btnStart";
	/// <summary>
	/// Profile lines are "|"-separated: kind ("me" or "friend"), login id and nickname come first;
	/// the remaining fields are passed through as they stand.
	/// </summary>
	const string Mina = "me|10002|Mina||talk-10002|false\nfriend|10003|Joon|app||false|true\nfriend|10004|Sora|app||false|true\n";
	const string Yuri = "me|10007|Yuri||talk-10007|false\nfriend|20009|Ivan|app||false|true\n";

	/// <summary>
	/// Returns None while the menu manager is missing, such as during the game scene, so State
	/// waits keep polling instead of throwing.
	/// </summary>
	static UIMenuMgr.StateMgr.State State { get { return SceneMgr.menu.Mgr ? SceneMgr.menu.Mgr.State : UIMenuMgr.StateMgr.State.None; } }

	/// <summary>Starts the program as the Kakao account given and runs the steps; a game left unfinished is not reported next time.</summary>
	static void Play(string profile, Action<TestGame> steps, Func<GameServer> server = null, bool offline = false)
	{
		TestEnv.Init();
		File.WriteAllText(Path.Combine(TestEnv.DataPath, "KakaoProfile.txt"), profile);
		// The custom server is built before TestGame; TestGame starts its own server only when no
		// custom one is given and offline is false.
		GameServer own = server != null ? server() : null;
		try
		{
			using (var game = new TestGame(server: own == null && !offline))
			{
				if (own != null)
					own.Start();
				// The saved-game key is deleted even when a step throws, so the next test's menu
				// does not find this game's result.
				try { steps(game); }
				finally { Settings.Delete(Database.userInfo.ullGameID + "_Saved"); Settings.Flush(); }
				// Reached only when the steps succeed; any error the game logged fails the test
				// here.
				Assert.Empty(Host.Errors);
			}
		}
		finally
		{
			// Runs on failure too, so a custom server never stays bound between tests.
			if (own != null)
				own.Stop();
			File.Delete(Path.Combine(TestEnv.DataPath, "KakaoProfile.txt"));
		}
	}

	/// <summary>Signs in, touches the title and closes the weekly rank and attendance popups until the lobby is set.</summary>
	static void SignIn(TestGame game)
	{
		game.Click("btnTnC");
		game.Click("btnKakao");
		// Popups are checked in this order each pass, so the notice is closed before the weekly
		// rank and attendance popups behind it.
		string[] popups = { Notice, "popupWeeklyRank/btnBack", "popupAttendCheck/btnOk" };
		Assert.True(game.RunUntil(() =>
		{
			string open = popups.FirstOrDefault(p => game.Has(p));
			// Each pass clicks the first open popup, or the title when none is open, so the title
			// is touched again until the lobby appears.
			Program.Command("click " + (open ?? "load/Title"));
			// Finishes only when no popup is left, the state is Lobby and both the weekly rank and
			// attendance received flags are false.
			return open == null && State == UIMenuMgr.StateMgr.State.Lobby && !Database.weeklyRank.received && !Database.attendCheck.received;
		}));
		game.Run(1);
	}

	static GameObject Shown(string path)
	{
		// The leading "/" makes the suffix match whole path segments: "btnStart" matches
		// "lobby/btnStart" but not "lobby/xbtnStart". The first on-screen match wins.
		return Host.AllObjects.FirstOrDefault(o => ScreenText.OnScreen(o) && ("/" + ScreenText.PathOf(o)).EndsWith("/" + path));
	}

	/// <summary>The label's text once it is on screen (panels slide in).</summary>
	static string Label(TestGame game, string path)
	{
		// The wait is capped at 10 and its result is not asserted, so the method returns null when
		// the label never shows.
		game.RunUntil(() => Shown(path) != null, 10);
		GameObject go = Shown(path);
		return go ? go.GetComponent<UILabel>().text : null;
	}

	/// <summary>Clicks the object once it is on screen.</summary>
	static void Tap(TestGame game, string path)
	{
		// On timeout the failure message carries the full screen dump from game.Show.
		Assert.True(game.RunUntil(() => Shown(path) != null), "nothing at " + path + "\n" + game.Show());
		game.Do("click " + path);
	}

	/// <summary>Touches the tab until its list shows (a touch while the screen still changes is dropped).</summary>
	static void Tab(TestGame game, string tab, string row)
	{
		// Each pass clicks the tab again and runs half a second before looking for the row, so a
		// dropped touch is simply repeated.
		Assert.True(game.RunUntil(() => { Program.Command("click " + tab); game.Run(0.5f); return Shown(row) != null; }));
	}

	/// <summary>Waits for the result screen's scores (its buttons show a moment before).</summary>
	static void ResultShown(TestGame game)
	{
		Assert.True(game.RunUntil(() => game.Has("result/pos/scoreAni") || game.Has("result/pos/bestScoreAni")));
	}

	static void Until(TestGame game, UIMenuMgr.StateMgr.State state)
	{
		Assert.True(game.RunUntil(() => State == state), "state " + State + ", not " + state + "\n" + game.Show());
	}

	/// <summary>Plays the game that loads as a player: a weight onto the lighter pan, a quick drop onto a level
	/// seesaw, until the score reaches min; then quits from the pause menu.</summary>
	static void PlayGame(TestGame game, int min = 0)
	{
		// Waits until the quick-drop button exists and the start overlay is gone, so the first
		// weight is placed in a running game.
		Assert.True(game.RunUntil(() => game.Has("ui_game/bottom/quickDown") && !game.Has("stops/start")));
		GameManager gm = GameObject.FindWithTag("GameController").GetComponent<GameManager>();
		// At most 120 turns; stops early when the GameManager is destroyed, the pause button is
		// gone or the score reaches min. With min 0 and a non-negative score the loop is skipped
		// and the game is quit at once.
		for (int i = 0; i < 120 && gm && game.Has("btnPause") && gm.UIGame_.ScoreMan_.totalScore_ < min; i++)
		{
			// The weight gap between the two sides; zero means the seesaw is level, so a quick
			// drop is used instead of a weight.
			int diff = gm.GetWeight(true) - gm.GetWeight(false);
			if (diff == 0)
				game.Do("click quickDown");
			else
			{
				// Picks the largest weight not above the gap: a gap of -37 gives 25, a gap of 3
				// gives 1. Because the gap is a nonzero integer here, 1 always matches.
				int want = new[] { 50, 25, 10, 5, 1 }.First(w => w <= Math.Abs(diff));
				// Touches the bottom area up to five times until the current weight equals want,
				// stopping early on a frog.
				for (int k = 0; k < 5 && gm.weightMan_.GetWeight() != want && !gm.weightMan_.IsFrog(); k++)
					game.Do("click ui_game/bottom/touch");
				// The drag's x sign follows the gap's sign, so the weight goes to the side
				// opposite the heavier one.
				game.Do("drag ui_game/bottom/touch " + (diff > 0 ? "100 100" : "-100 100"));
			}
			game.Run(0.5f);
		}
		// The game may end by itself meanwhile (time over, or the hammer falls).
		if (game.Has("btnPause"))
			game.Do("click btnPause");
		// The pause menu may never open if the game ended meanwhile; the wait also ends when the
		// pause button disappears.
		game.RunUntil(() => game.Has("pause/btnMain") || !game.Has("btnPause"));
		if (game.Has("pause/btnMain"))
			game.Do("click pause/btnMain");
	}

	[Fact]
	public void GameStart_MissionCheckAndItemShop_PickedItemsBoughtSeedSpent_GameLoads_ResultShowsTheDoubleBadge()
	{
		Play(Mina, game =>
		{
			SignIn(game);
			Tap(game, "lobby/btnStart");
			Until(game, UIMenuMgr.StateMgr.State.ItemShop);
			Assert.StartsWith("Daily mission", Label(game, "itemShop/mission"));
			Assert.Contains("shopItem_global(Clone)/Label: Lv. 8\n", game.Show());	// HardMode is locked below level 8

			Tap(game, "icon/Hammer");
			Tap(game, "icon/DoubleExp");
			// The two picks together cost 3 stars and 300 gold; the next lines check that exactly
			// these amounts are taken at the start.
			Assert.Equal("3", Label(game, "itemShop/totalStar"));
			Assert.Equal("300", Label(game, "itemShop/totalGold"));
			// After the second tap the explanation shows item 10006's description text from the
			// shop grid.
			Assert.Equal(ShopItem.grid_[10006].Info_.Disc_Item, Label(game, "itemShop/explanation"));

			uint gold = Database.userInfo.Gold, stars = Database.userInfo.Cash, seeds = Database.userInfo.Seed;
			Tap(game, ShopStart);
			Assert.True(game.RunUntil(() => game.Has("ui_game/bottom/quickDown")));
			Assert.Equal(gold - 300, Database.userInfo.Gold);
			Assert.Equal(stars - 3, Database.userInfo.Cash);
			// Besides the item prices, starting a normal game spends one seed.
			Assert.Equal(seeds - 1, Database.userInfo.Seed);
			Assert.Equal(1, Database.itemBuy.cntBombHammer_);

			PlayGame(game);
			ResultShown(game);
			// The exp badge shows because an exp-doubling item was bought; no gold-doubling item
			// was picked, so that badge stays hidden.
			Assert.Equal("x2", Label(game, "result/pos/expDouble/Label"));
			Assert.False(game.Has("result/pos/goldDouble"));
		});
	}

	[Fact]
	public void GameStart_ShortOfSeedsGoldOrStars_OpensThatShop_OfflineTheGameLoadsAtOnce()
	{
		Play(Mina, game =>
		{
			SignIn(game);
			Tap(game, "lobby/btnStart");
			Until(game, UIMenuMgr.StateMgr.State.ItemShop);
			Tap(game, "icon/Hammer");
			Tap(game, "icon/DoubleExp");
			Database.USERInfo me = Database.userInfo;
			// The cases build on each other, so each one is short of exactly one resource: seeds
			// 0; then seeds 5 and 299 gold, one short of 300; then gold 300 and 2 stars, one short
			// of 3.
			var cases = new[] {
				Tuple.Create<Action, string, UIMenuMgr.StateMgr.State>(() => me.Seed = 0, "seeds", UIMenuMgr.StateMgr.State.Shop_Seed),
				Tuple.Create<Action, string, UIMenuMgr.StateMgr.State>(() => { me.Seed = 5; me.Gold = 299; }, "gold", UIMenuMgr.StateMgr.State.Shop_Gold),
				Tuple.Create<Action, string, UIMenuMgr.StateMgr.State>(() => { me.Gold = 300; me.Cash = 2; }, "stars", UIMenuMgr.StateMgr.State.Shop_Star) };
			foreach (var c in cases)
			{
				c.Item1();
				Tap(game, ShopStart);
				Assert.True(game.RunUntil(() => game.Has("popupYes/btnOk")));
				Assert.Equal("Not enough " + c.Item2 + ".", Label(game, "popupYes/text"));
				Tap(game, "popupYes/btnOk");
				// The popup's OK leads to the shop of the missing resource; its back button
				// returns to the item shop for the next case.
				Until(game, c.Item3);
				Tap(game, "shop/pos/btnBack");
				Until(game, UIMenuMgr.StateMgr.State.ItemShop);
			}
			Assert.Equal(300u, me.Gold);	// nothing was bought
		});

		// A second run without a server: the offline path skips the item shop, and the start
		// button loads the game directly.
		Play(Mina, game =>
		{
			Tap(game, "btnTnC");
			Tap(game, "btnOffline");
			// TouchTitle keeps touching the title and answers the yes/no popup until the lobby
			// state is reached.
			Assert.True(game.TouchTitle(() => State == UIMenuMgr.StateMgr.State.Lobby, "popupYesNo/btnYes"));
			game.Run(2);
			Tap(game, "lobby/btnStart");
			Assert.True(game.RunUntil(() => game.Has("ui_game/bottom/quickDown")));
			Assert.False(game.Has("itemShop/btnStart"));
		}, offline: true);
	}

	/// <summary>The stand-in server with a gold-only daily mission that is always "play 3 games".</summary>
	static GameServer GoldMissionServer()
	{
		string dir = Path.Combine(TestEnv.DataPath, "gold-mission");
		string tables = Path.Combine(Host.ResourcesPath, "Table");
		Directory.CreateDirectory(dir);
		foreach (string t in new[] { "SHO_CAS_TBL.txt", "USE_EXP_TBL.txt" })
			File.Copy(Path.Combine(tables, t), Path.Combine(dir, t), true);
		// The mission table keeps only its first two lines.
		File.WriteAllLines(Path.Combine(dir, "MIS_TBL.txt"), File.ReadAllLines(Path.Combine(tables, "MIS_TBL.txt")).Take(2));
		// Replace changes every occurrence of "\nmission 1 300" in the seed, not only the first
		// one.
		string seed = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.txt")).Replace("\nmission 1 300", "\nmission 0 300");
		File.WriteAllText(Path.Combine(dir, "seed.txt"), seed);
		return new GameServer(Path.Combine(dir, "seed.txt"), tablesDir: dir);
	}

	[Fact]
	public void Result_ScoreBonusGoldExpBestAndHistory_LobbyThroughRankUpThenLevelUp_RestartPlaysAgain()
	{
		TestEnv.Init();
		// Zeroing the stored best score and the history count makes this run's first game both the
		// new best and the only history entry.
		Settings.SetInt("bestScore", 0);
		Settings.SetInt("ScoreData_Count", 0);
		Play(Yuri, game =>
		{
			SignIn(game);
			Tap(game, "lobby/btnStart");
			Tap(game, ShopStart);
			PlayGame(game, 30);	// Ivan has 20 this week
			ResultShown(game);
			Assert.True(game.Has("bestScoreAni"));
			USERGameStopRES res = Database.result.res;
			Assert.True(res.uiFinalScore >= 30);
			Assert.Equal(res.uiFinalScore.ToString("N0"), Label(game, "result/pos/finalScore"));
			// The level bonus label is the final score minus the score earned in play, shown with
			// thousands separators.
			Assert.Equal("+" + (res.uiFinalScore - res.uiGetScore).ToString("N0"), Label(game, "result/pos/LvBonus"));
			Assert.Equal("(1.0%)", Label(game, "result/pos/LvPer"));
			Assert.Equal(res.uiFinalGold.ToString("N0"), Label(game, "result/pos/gold"));
			Assert.Equal(res.uiExp.ToString("N0"), Label(game, "result/pos/exp"));
			Assert.Equal(res.uiFinalScore.ToString("N0"), Label(game, "result/pos/bestScore"));
			// The best score is kept locally in Settings as well as shown.
			Assert.Equal((int)res.uiFinalScore, Settings.GetInt("bestScore"));
			Assert.Equal(res.uiFinalScore, Database.result.GetDataList().Single().Score);

			Tap(game, "result/pos/btnLobby");
			Assert.True(game.RunUntil(() => game.Has("rankUp/btnClose")));
			// A score of at least 30 beats Ivan's 20, so Yuri moves to rank 1 and Ivan is shown
			// below her.
			Assert.Equal("1", Label(game, "rankUp/up/rank"));
			Assert.Equal("Ivan", Label(game, "rankUp/down/balloon/nickName"));
			Tap(game, "rankUp/btnClose");
			Until(game, UIMenuMgr.StateMgr.State.Lobby);

			// Two more games (the second through Play again) bring 100 experience: level 2.
			Tap(game, "lobby/btnStart");
			Tap(game, ShopStart);
			PlayGame(game, 1);
			ResultShown(game);
			Tap(game, "result/pos/btnRestart");
			Until(game, UIMenuMgr.StateMgr.State.ItemShop);
			Tap(game, ShopStart);
			PlayGame(game, 1);
			ResultShown(game);
			// Three games so far: the first one and the two just played.
			Assert.Equal(3, Database.result.GetDataList().Count);
			Tap(game, "result/pos/btnLobby");
			Assert.True(game.RunUntil(() => game.Has("levelUp/btnClose")));
			Assert.Equal("2", Label(game, "levelUp/nowLevel"));
			// The level-up screen reports the new level and one star as its reward.
			Assert.Equal("1", Label(game, "levelUp/plusStar"));
			Tap(game, "levelUp/btnClose");
			Until(game, UIMenuMgr.StateMgr.State.Lobby);

			// The third game finished today's mission: its gold-only pay shows before the item shop.
			uint gold = Database.userInfo.Gold;
			Tap(game, "lobby/btnStart");
			Assert.True(game.RunUntil(() => game.Has("popupYes/btnOk")));
			Assert.Equal("Mission complete! / You got 300 gold.", Label(game, "popupYes/text").Replace("\n", " / "));
			Tap(game, "popupYes/btnOk");
			// The gold arrives after the popup closes, so this polls instead of checking once.
			Assert.True(game.RunUntil(() => Database.userInfo.Gold == gold + 300));
			Until(game, UIMenuMgr.StateMgr.State.ItemShop);
		}, GoldMissionServer);
	}

	[Fact]
	public void Challenge_TwoTabs_FinishedOneShowsTheWinAndPays_DeletedOneIsCancelled_AFriendIsChallengedAfterTheVsScreen()
	{
		Play(Mina, game =>
		{
			SignIn(game);
			Tap(game, "btnChallenge");
			Until(game, UIMenuMgr.StateMgr.State.Challenge);
			Assert.Equal("Joon", Label(game, "GridBuddy/List/item_0001/nickName"));
			Tab(game, "tabChallengeList", "GridChallenge/List/item_0002");
			// Three challenges are seeded; row 0002 is the finished one.
			Assert.Equal(3, Database.challengeList.list.Count);
			Assert.False(game.Has("item_0002/btnDelete"));	// a finished challenge can only be viewed

			uint gold = Database.userInfo.Gold, trophies = Database.userInfo.uiTrophy;
			Tap(game, "GridChallenge/List/item_0002/button");
			Assert.True(game.RunUntil(() => game.Has("popupVSResultWin/btnEnd")));
			Assert.Equal("3,500", Label(game, "popupVSResultWin/right/Score"));
			// Viewing the finished won challenge pays 300 gold and one trophy immediately.
			Assert.Equal(gold + 300, Database.userInfo.Gold);
			Assert.Equal(trophies + 1, Database.userInfo.uiTrophy);
			Tap(game, "popupVSResultWin/btnEnd");

			Tap(game, "GridChallenge/List/item_0001/btnDelete");
			Tap(game, "popupYesNo/btnYes");
			// Starting from three, viewing the finished challenge and deleting row 0001 leaves
			// one.
			Assert.True(game.RunUntil(() => Database.challengeList.list.Count == 1));
			Assert.False(game.Has("GridChallenge/List/item_0001"));

			Tab(game, "tabBuddyList", "GridBuddy/List/item_0001/button");
			Tap(game, "GridBuddy/List/item_0001/button");
			Until(game, UIMenuMgr.StateMgr.State.ItemShop);
			Assert.Equal("Joon", Label(game, "challengeTarget/text"));
			Tap(game, ShopStart);
			Assert.True(game.RunUntil(() => game.Has("popupVSStart/right/Label")));
			Assert.EndsWith("Joon", Label(game, "popupVSStart/right/Label"));
			Assert.True(game.RunUntil(() => game.Has("ui_game/bottom/quickDown")));
			// Sending a challenge starts a game with ucGameType 1; answering one gives 2, as the
			// next test checks.
			Assert.Equal(1, Database.Inst.gameStartREQ.ucGameType);
		});
	}

	[Fact]
	public void ChallengeGame_AnsweredAndLost_RetryChallengesBack_ThenTheWaitPanelClosesToTheLobby()
	{
		Play(Mina, game =>
		{
			SignIn(game);
			Tap(game, "btnChallenge");
			Tab(game, "tabChallengeList", "GridChallenge/List/item_0000/button");
			Tap(game, "GridChallenge/List/item_0000/button");	// Sora's, 10 points
			Until(game, UIMenuMgr.StateMgr.State.ItemShop);
			uint seeds = Database.userInfo.Seed;
			Tap(game, ShopStart);
			PlayGame(game);
			Assert.True(game.RunUntil(() => game.Has("popupVSResultLose/btnRetry")));
			// The game was an answer to a challenge, so the result has type 2.
			Assert.Equal(2, Database.result.res.ucGameType);
			Assert.Equal(seeds, Database.userInfo.Seed);	// answering costs no seed
			Assert.Equal("10", Label(game, "popupVSResultLose/right/Score"));
			// Even a lost answer pays 100 gold.
			Assert.Equal("+100", Label(game, "popupVSResultLose/reward/gold"));

			Tap(game, "popupVSResultLose/btnRetry");
			Until(game, UIMenuMgr.StateMgr.State.ItemShop);
			Assert.Equal("Sora", Label(game, "challengeTarget/text"));
			Tap(game, ShopStart);
			PlayGame(game);
			Assert.True(game.RunUntil(() => game.Has("popupVSResultWait/btnClose")));
			// The retry sends a new challenge back, so this game is type 1 and ends in the wait
			// panel.
			Assert.Equal(1, Database.result.res.ucGameType);
			Tap(game, "popupYesNo/btnNo");	// no KakaoTalk message
			Assert.True(game.RunUntil(() => !game.Has("popupYesNo")));
			// One more second so the wait panel settles before it is closed.
			game.Run(1);
			Tap(game, "popupVSResultWait/btnClose");
			Until(game, UIMenuMgr.StateMgr.State.Lobby);
		});
	}

	/// <summary>A result asked for as the other tab is touched: the rows hide with the action, yet take taps after.</summary>
	[Fact]
	public void Challenge_ResultAskedAsTheTabChanges_TheRowsStillTakeTaps()
	{
		Play(Mina, game =>
		{
			SignIn(game);
			Tap(game, "btnChallenge");
			Until(game, UIMenuMgr.StateMgr.State.Challenge);
			Tab(game, "tabChallengeList", "GridChallenge/List/item_0002");
			// Both commands go out before any frame runs, so the result request and the tab change
			// overlap.
			Program.Command("click GridChallenge/List/item_0002/button");
			Program.Command("click tabBuddyList");
			// Waits until the challenge list has hidden, so the next Tab call starts from the
			// buddy tab.
			Assert.True(game.RunUntil(() => Shown("GridChallenge/List/item_0002") == null));
			Tab(game, "tabChallengeList", "GridChallenge/List/item_0001/btnDelete");
			Tap(game, "GridChallenge/List/item_0001/btnDelete");
			// Only a 5-second wait: the rows must react soon after the tabs settle. No is chosen
			// so nothing is deleted.
			Assert.True(game.RunUntil(() => game.Has("popupYesNo/btnYes"), 5));
			game.Do("click popupYesNo/btnNo");
		});
	}

	/// <summary>Ghost plays but the server knows no such player, and Sora is a buddy Kakao lists to invite.</summary>
	[Fact]
	public void ChallengeFriends_LastAppFriendWithNoBuddyIsDropped_TheListOpensAndRedraws()
	{
		// Sora's app-friend entry becomes Ghost with id 10099, and Sora is appended again as an
		// invite-only friend.
		Play(Mina.Replace("10004|Sora|app", "10099|Ghost|app") + "friend|10004|Sora|invite||false|true\n", game =>
		{
			SignIn(game);
			Tap(game, "btnChallenge");
			Until(game, UIMenuMgr.StateMgr.State.Challenge);
			// The player's own row comes first in the buddy list, ahead of Joon.
			Assert.Equal("Mina", Label(game, "GridBuddy/List/item_0000/nickName"));
			Assert.Equal("Joon", Label(game, "GridBuddy/List/item_0001/nickName"));
			Assert.Null(KakaoFriends.Instance.GetAppFriend("10099"));
			Tab(game, "tabChallengeList", "GridChallenge/List/item_0000");
			// Switching tabs back and forth redraws the buddy list; Joon must still be in row
			// 0001.
			Tab(game, "tabBuddyList", "GridBuddy/List/item_0001");
			Assert.Equal("Joon", Label(game, "GridBuddy/List/item_0001/nickName"));
		});
	}

	[Fact]
	public void Ranking_UnrankedOwnRow_PagesFetchedAsTheListScrolls_AnotherPlayerChallengedFromTheirRow()
	{
		Play(Yuri, game =>
		{
			SignIn(game);
			Tap(game, "btnRank");
			Until(game, UIMenuMgr.StateMgr.State.EntireRank);
			// Yuri has not played this week, so her own row shows "-" for both rank and score.
			Assert.Equal("-", Label(game, "myInfo/420_86_rank(Clone)/rank/text"));
			Assert.Equal("-", Label(game, "myInfo/420_86_rank(Clone)/score"));
			Assert.Equal("Alex", Label(game, "GridBuddy/List/item_0000/nickName"));
			Assert.Equal(10, Database.rankList.listWorld.Count);

			// The drag scrolls the list far enough to ask for the next page; the world list grows
			// from 10 to 12, so that page was short and the last one.
			game.Do("drag GridBuddy/List/item_0003 0 600");
			Assert.True(game.RunUntil(() => Database.rankList.listWorld.Count == 12));
			game.Do("drag GridBuddy/List/item_0006 0 600");
			Assert.Equal("Ivan", Label(game, "GridBuddy/List/item_0011/nickName"));
			// Rows are zero-based, so row 0010 holds rank 11.
			Assert.Equal("11", Label(game, "GridBuddy/List/item_0010/rank/text"));

			Tap(game, "GridBuddy/List/item_0010/button");	// Hye, not a friend
			Until(game, UIMenuMgr.StateMgr.State.ItemShop);
			Tap(game, ShopStart);
			Assert.True(game.RunUntil(() => game.Has("popupVSStart/right/Label")));
			Assert.Equal("Hye", Label(game, "popupVSStart/right/Label"));
			Assert.True(game.RunUntil(() => game.Has("ui_game/bottom/quickDown")));
		});
	}

	[Fact]
	public void ItemBuy_FlagsCountOwnedHammersUpToThree_CostAddsPrices_BalancesTakenFromTheReply()
	{
		TestEnv.Init();
		Database.itemList.list.Clear();
		// The player already owns one item 10000 before this purchase.
		Database.itemList.list[10000] = new USERItemListRES.Item { uiItemID = 10000, uiRemainCnt = 1 };
		var items = new List<SHOPItemBuyREQ.Item> {
			new SHOPItemBuyREQ.Item { uiItemID = 10000, uiItemValue = 1, uiSpentGold = 300 },
			new SHOPItemBuyREQ.Item { uiItemID = 10006, uiItemValue = 1, uiSpentCash = 3 },
			new SHOPItemBuyREQ.Item { uiItemID = 10002, uiItemValue = 1, uiSpentGold = 500 } };
		var buy = new Database.SHOPItemBuy();
		buy.SetFlags(items);
		// One owned plus one bought in this list gives 2; adding item 10001 below raises it to 3.
		Assert.Equal(2, buy.cntBombHammer_);
		Assert.True(buy.hasExpDouble_ && buy.hasViewBox_);
		Assert.False(buy.hasGoldDouble_ || buy.hasHardMode_);
		items.Add(new SHOPItemBuyREQ.Item { uiItemID = 10001, uiItemValue = 1, uiSpentGold = 800 });
		buy.SetFlags(items);
		Assert.Equal(3, buy.cntBombHammer_);

		// Stars: 3 from item 10006. Gold: 300 + 500 + 800 = 1600.
		buy.CalcCost(items);
		Assert.Equal(3u, buy.beforeStar);
		Assert.Equal(1600u, buy.beforeGold);
		Database.userInfo.Cash = 10;
		Database.userInfo.Gold = 2000;
		// Validation takes the balances from the reply values, not from subtracting the cost: cash
		// 10 becomes 7 and gold 2000 becomes 400.
		buy.Validation(7, 400);
		Assert.Equal(7u, Database.userInfo.Cash);
		Assert.Equal(400u, Database.userInfo.Gold);
		buy.CalcCost(new List<SHOPItemBuyREQ.Item>());
		buy.Validation(0, 0);	// nothing bought: balances kept
		Assert.Equal(400u, Database.userInfo.Gold);
	}

	[Fact]
	public void ScoreHistory_TopTenByScore_TheLastGameBelowThemInAnEleventhSlot()
	{
		TestEnv.Init();
		Settings.SetInt("ScoreData_Count", 0);
		var result = new Database.Result();
		foreach (uint score in new uint[] { 300, 900, 100, 700, 500, 1000, 200, 800, 400, 600 })
			result.AddDataList(new Database.Result.Data { Score = score });
		List<Database.Result.Data> list = result.GetDataList();
		Assert.Equal(new uint[] { 1000, 900, 800, 700, 600, 500, 400, 300, 200, 100 }, list.Select(d => d.Score));
		Assert.Equal(600u, list.Single(d => d.type == Database.Result.Data.Type.Last).Score);

		// 50 is below all ten, so it goes to an eleventh slot marked Last, and the tenth entry,
		// 100, becomes Normal.
		result.AddDataList(new Database.Result.Data { Score = 50, Combo = 7 });
		list = result.GetDataList();
		Assert.Equal(11, list.Count);
		Assert.Equal(50u, list[10].Score);
		Assert.Equal(7u, list[10].Combo);
		Assert.Equal(Database.Result.Data.Type.Last, list[10].type);
		Assert.Equal(Database.Result.Data.Type.Normal, list[9].type);

		// 5000 tops the list and takes the Last mark at index 0; the list is back to ten, so 50
		// and 100 drop and index 9 holds 200.
		result.AddDataList(new Database.Result.Data { Score = 5000 });
		list = result.GetDataList();
		Assert.Equal(10, list.Count);
		Assert.Equal(Database.Result.Data.Type.Last, list[0].type);
		Assert.Equal(200u, list[9].Score);
	}

	static byte[] RankPage(ushort nation, int count)
	{
		// ToBytes writes the header with room for count records after it and reports where they
		// start; each User record goes at offset + i * size.
		int offset, size = RawSerializer.SizeOf<MSNGRankListRES.User>();
		byte[] buf = RawSerializer.ToBytes(new MSNGRankListRES { uiCount = (uint)count, usNationCode = nation }, size * count, out offset);
		for (int i = 0; i < count; i++)
			RawSerializer.Copy(new MSNGRankListRES.User { usRank = (ushort)(i + 1), ullGameID = (ulong)(100 + i), szNickName = "P" + i, szImgUrl = "" }, buf, offset + i * size);
		return buf;
	}

	[Fact]
	public void RankList_FullPagesOfTenAskForMore_CanRequestOnlyLaterMultiplesOfTenBelow500()
	{
		TestEnv.Init();
		var ranks = new Database.MSNGRankList();
		// Set returns true for a full page of ten, meaning more pages can be asked for.
		Assert.True(ranks.Set(RankPage(0, 10)));
		Assert.False(ranks.Set(RankPage(0, 2)));	// a short page is the last
		// Nation 0 pages fill listWorld and nation 82 pages fill listLocal: 10 + 2 world rows and
		// 10 local rows. An empty page returns false.
		Assert.False(ranks.Set(RankPage(82, 0)));
		Assert.True(ranks.Set(RankPage(82, 10)));
		Assert.Equal(12, ranks.listWorld.Count);
		Assert.Equal(10, ranks.listLocal.Count);

		// CanRequest holds only for multiples of 10 above uiRequestedPos and below 500: at 0
		// requested, 10 is allowed but 0 and 15 are not; at 10 requested, 20 and 490 are, 10 and
		// 500 are not.
		Assert.False(ranks.CanRequest(0));
		Assert.True(ranks.CanRequest(10));
		Assert.False(ranks.CanRequest(15));
		ranks.uiRequestedPos = 10;
		Assert.False(ranks.CanRequest(10));
		Assert.True(ranks.CanRequest(20));
		Assert.True(ranks.CanRequest(490));
		Assert.False(ranks.CanRequest(500));
		// Clear empties the lists and resets the requested position, so 10 can be requested again.
		ranks.Clear();
		Assert.Empty(ranks.listWorld);
		Assert.True(ranks.CanRequest(10));
	}
}
