/*
 * Drives the seesaw game through TestGame and typed command strings ("click", "drag", "key"),
 * first as whole rounds started offline, online or from the lobby, then as rules called straight
 * on GameManager, ItemManager and ScoreManager. Play, Online and OfflineLobby each build a
 * TestGame and hand it back at a fixed point in the flow. PlayOn and Balance keep a round going by
 * levelling the pans and quick-dropping, while Falling, Tilt, Sprite, Label and Desc read state
 * back from Host.AllObjects and the screen text. Every test ends by requiring Host.Errors to be
 * empty, and the one test that edits LevelInfo rows restores them in a finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The balance game (SeesawPang: GameManager, ItemManager, UIGame and their helpers) played with the
/// typed commands, then the rules it rests on, called where they live.
/// </summary>
public class GameTests
{
	/// <summary>
	/// A click here cycles the weight on offer. A drag with negative x puts it on the left pan and
	/// positive x on the right, as the Weights test shows through touch_left and touch_right.
	/// </summary>
	const string Weight = "ui_game/bottom/touch";

	static GameManager Gm
	{
		// The tag is looked up on every read, so this is null until the game scene has loaded and
		// it follows a reloaded scene.
		get { GameObject go = GameObject.FindWithTag("GameController"); return go ? go.GetComponent<GameManager>() : null; }
	}

	/// <summary>The game scene loaded as the lobby's loading step loads it, offline; returns once the start overlay closed.</summary>
	static TestGame Play(Action before = null, byte tutorial = 1)
	{
		var game = new TestGame(server: false);
		// Set after TestGame is built and before the level loads, so the game scene starts
		// offline.
		Network.isNetwork = false;
		// Read when the scene loads: 1 gives a normal round, while 0 brings up ui_game_tutorial
		// (see the gift test) and 2 refills the clock at zero (see the last rule test).
		Database.userInfo.ucTutorial = tutorial;
		if (before != null)
			before();
		SceneMgr.Inst.isDestroyDone = true;
		Application.LoadLevel(SceneMgr.GameScene);
		// Waits first for the start overlay to appear and then for it to close, so the caller gets
		// a round that is already running.
		Assert.True(game.RunUntil(() => game.Has("stops/start")));
		Assert.True(game.RunUntil(() => !game.Has("stops/start")));
		return game;
	}

	/// <summary>Signs a new user in, then touches through the menu's tutorial until the game tutorial's first page.</summary>
	static TestGame Online()
	{
		Settings.SetBool("doNotShowToday", false);
		var game = new TestGame();
		game.Click("btnTnC");
		game.Click("btnKakao");
		game.Click("popupAnnounce/frame/btnBack");
		// Each pass touches the title again until the menu's tutorial cover shows, because a
		// single touch may land before the title takes input.
		Assert.True(game.RunUntil(() => { Program.Command("click load/Title"); return game.Has("tutorial/cover"); }));
		// Touches the cover every half second until the game tutorial's own cover appears, with a
		// limit of 120 instead of the default.
		Assert.True(game.RunUntil(() => { Program.Command("click tutorial/cover"); game.Run(0.5f); return game.Has("ui_game_tutorial/cover"); }, 120));
		return game;
	}

	/// <summary>Items in the air: dropped, neither landed nor below the respawn line.</summary>
	static Item[] Falling()
	{
		// A falling item has gravity on and firstHit1_ still false. Inactive objects are left out,
		// so items hidden by the game do not count.
		return Host.AllObjects.Where(go => go.activeInHierarchy).Select(go => go.GetComponent<Item>())
			.Where(i => i != null && i.rigidbody.useGravity && !i.firstHit1_).ToArray();
	}

	static int Tilt()
	{
		// localEulerAngles.z runs from 0 to 360, so values above 180 are shifted into a signed
		// angle; for example, 356 becomes -4, which is the right-heavy tilt the Weights test
		// expects.
		float z = GameObject.Find("Stage/Seesaw").transform.localEulerAngles.z;
		return Mathf.RoundToInt(z > 180 ? z - 360 : z);
	}

	static string Sprite(string path)
	{
		// The leading slash makes the path match whole names only, so "bombCount" cannot match a
		// longer name ending in those letters. First throws if no active object matches.
		return Host.AllObjects.First(go => go.activeInHierarchy && ScreenText.PathOf(go).EndsWith("/" + path)).GetComponent<UISprite>().spriteName;
	}

	/// <summary>The player's move: taps the weight up to the largest one the difference holds, drags it up onto the lighter pan.</summary>
	static void Balance(TestGame game)
	{
		GameManager gm = Gm;
		// GetWeight(true) is the left pan, so a positive diff means the left is heavier and the
		// weight goes to the right.
		int diff = gm.GetWeight(true) - gm.GetWeight(false);
		// With equal pans or an empty board, dragging a weight would only unbalance it.
		if (diff == 0 || gm.GetItemCount(true) + gm.GetItemCount(false) == 0)
			return;
		// The largest weight that does not overshoot; for example, a diff of -37 picks 25. Since
		// diff is at least 1 in size here, 1 always qualifies.
		int want = new[] { 50, 25, 10, 5, 1 }.First(w => w <= Math.Abs(diff));
		// At most five taps, so a weight that never comes up cannot loop forever. A frog stops the
		// tapping and is dropped as it is.
		for (int i = 0; i < 5 && gm.weightMan_.GetWeight() != want && !gm.weightMan_.IsFrog(); i++)
			game.Do("click " + Weight);
		// The drag goes to the lighter pan: +100 goes right when the left is heavier, and -100
		// goes left otherwise.
		game.Do("drag " + Weight + (diff > 0 ? " 100 100" : " -100 100"));
		game.Run(0.3f);
	}

	/// <summary>Plays on until the condition holds: balances what landed, quick-drops the next item onto a level board.</summary>
	static bool PlayOn(TestGame game, Func<bool> until, float seconds = 90, bool quick = true)
	{
		// Game time moves in half-second steps until the limit. Each step either levels the pans
		// or, with quick set, drops the next item at once.
		for (float t = 0; t < seconds; t += 0.5f)
		{
			if (until())
				return true;
			if (Gm.GetWeight(true) != Gm.GetWeight(false))
				Balance(game);
			else if (quick)
				game.Do("click quickDown");
			game.Run(0.5f);
		}
		// One last check after the final step, so a condition met during that step still counts.
		return until();
	}

	/// <summary>Offline from the start: terms, "play offline" answered yes three times, the title touched, the lobby settled.</summary>
	static TestGame OfflineLobby()
	{
		var game = new TestGame(server: false);
		game.Click("btnTnC");
		game.Click("btnOffline");
		// Three "play offline" prompts, with a second after each so the next popup can appear.
		for (int i = 0; i < 3; i++)
		{
			game.Click("popupYesNo/btnYes");
			game.Run(1);
		}
		// Keeps touching the title until the lobby's start button shows; Run(3) then lets the
		// lobby settle before tests click it.
		Assert.True(game.RunUntil(() => { Program.Command("click load/Title"); return game.Has("lobby/btnStart"); }));
		game.Run(3);
		return game;
	}

	[Fact]
	public void Round_StartsFromTheLobbyOffline_PreviewsFallInTurn_TheClockRuns()
	{
		using (var game = OfflineLobby())
		{
			game.Do("click lobby/btnStart");
			Assert.True(game.RunUntil(() => game.Has("stops/start")));
			string screen = game.Show();
			Assert.Contains("stops/start/Label: Start!", screen);
			// A full time bar at the start, which the later DoesNotContain check shows has moved.
			Assert.Contains("[bar] UI Root (2D)/ui_game/top/menu/timeBar: 1.00", screen);

			Assert.True(game.RunUntil(() => game.Show().Contains("[model] Stage/Spawn"), 3));
			Assert.Contains("Preview/Balloon/Label: ", game.Show());
			Item first = Falling().Single();
			// The spawn parent tells the side: SpawnLeft means the left pan, which is the argument
			// GetItemCount takes.
			bool left = first.transform.parent.name == "SpawnLeft";
			Assert.True(game.RunUntil(() => first.isHit, 10));
			Assert.Equal(1, Gm.GetItemCount(left));
			// The next item must already be falling within a second of the first one landing.
			Assert.True(game.RunUntil(() => Falling().Length == 1 && Falling()[0] != first, 1));
			// The landed item rests near y = -1, on the pan.
			Assert.InRange(first.transform.position.y, -1.2f, -0.8f);
			// The clock has run down a few seconds from its start, which shows the round's timer
			// ticks.
			Assert.InRange(Gm.UIGame_.timeCurr_, 78f, 83f);
			Assert.DoesNotContain("timeBar: 1.00", game.Show());
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void Weights_TapCycles_DragUpPutsItOnThatPan_TheSeesawTiltsAndTheTotalsShow()
	{
		using (var game = Play())
		{
			Assert.Contains("[model] Object/Weights/Item_01/model", game.Show());
			game.Do("click " + Weight);
			// One tap moves the offer from Item_01 to Item_05, that is, from weight 1 to weight 5.
			Assert.Contains("[model] Object/Weights/Item_05/model", game.Show());
			game.Do("drag " + Weight + " -100 100");
			game.Run(0.5f);
			Assert.Contains("touch_left/label: 5\n", game.Show());
			// With 5 on the left and nothing on the right, the tilt is 4. After the next tap (10)
			// goes right, the pans are 5 against 10 and the tilt is -4.
			Assert.Equal(4, Tilt());

			game.Do("click " + Weight);
			game.Do("drag " + Weight + " 100 100");
			game.Run(0.5f);
			Assert.Contains("touch_right/label: 10\n", game.Show());
			Assert.Equal(-4, Tilt());
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void Balance_Scores_BanksCoins_RaisesTheLevel_SavesEveryThirdClear()
	{
		using (var game = Play())
		{
			// Clears the saved result so the save checks below see only this round's writes.
			GameManager.ClearResult();
			ScoreManager score = Gm.UIGame_.ScoreMan_;
			Assert.True(PlayOn(game, () => Gm.itemMan_.clearCount_ >= 3));
			string screen = game.Show();
			Assert.Contains("scoreText: " + score.totalScore_.ToString("N0") + "\n", screen);
			Assert.True(score.totalScore_ > 0);
			Assert.Equal(2, LevelInfo.Now.Level);
			Assert.Contains("bonus/Time/label: +5", screen);
			// The clear count is saved only in steps of three; for example, clear_ 4 gives a saved
			// 3.
			Assert.Equal((int)(3 * (score.clear_ / 3)), Settings.GetInt("0_Save_09"));
			// The coin and score saves match the live totals only when the last save was written
			// at this clear, that is, when clear_ is exactly 3.
			if (score.clear_ == 3)
			{
				// Each gold coin is worth 100 and each silver 15, which matches the +100 or +15
				// labels checked in the bonus test.
				int coins = Settings.GetInt("0_Save_07_1") * 100 + Settings.GetInt("0_Save_07_2") * 15;
				Assert.Contains("coinText: " + coins.ToString("N0") + "\n", screen);
				Assert.Equal((int)score.totalScore_, Settings.GetInt("0_Save_02"));
			}
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void Overload_FifthItemOnASide_CostsTenSeconds_TheHammerClearsTheBoard()
	{
		using (var game = Play())
		{
			GameManager gm = Gm;
			Func<bool> five = () => gm.GetItemCount(true) == 5 || gm.GetItemCount(false) == 5;
			float before = 0;
			// Frame by frame for up to 1200 frames, with a quick drop every tenth frame, until one
			// side holds five items.
			for (int i = 0; i < 1200 && !five(); i++)
			{
				// The clock before the frame that overloaded, so the drop can be measured across
				// that one frame.
				before = gm.UIGame_.timeCurr_;
				if (i % 10 == 0)
					Program.Command("click quickDown");
				game.Frame();
			}
			Assert.True(five());
			// Ten seconds of penalty plus at most one frame's tick.
			Assert.InRange(before - gm.UIGame_.timeCurr_, 10f, 10.1f);
			// The hammer must start turning within half a second. After 1.5 s more, both pans and
			// the tilt are back to zero.
			Assert.True(game.RunUntil(() => gm.hammer_.localEulerAngles.z != 0, 0.5f));
			game.Run(1.5f);
			Assert.Equal(0, gm.GetItemCount(true) + gm.GetItemCount(false));
			Assert.Contains("touch_left/label: 0\n", game.Show());
			Assert.Equal(0, Tilt());
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void QuickDrop_TheButtonOrATapOnTheMarker_DropsTheFallingItemAtOnce()
	{
		using (var game = Play())
		{
			Assert.True(game.RunUntil(() => Falling().Length == 1, 2));
			Item first = Falling()[0];
			game.Do("click quickDown");
			Assert.True(game.RunUntil(() => first.isHit, 1));

			Assert.True(game.RunUntil(() => Falling().Length == 1, 2));
			Item second = Falling()[0];
			// The tap target on the falling item's marker drops it just as the quickDown button
			// does.
			game.Do("click item_touch_2");
			Assert.True(game.RunUntil(() => second.isHit, 1));
			Assert.Empty(Host.Errors);
		}
	}

	static List<SHOPItemBuyREQ.Item> Bought(params uint[] ids)
	{
		// Purchase entries with only the item id set, enough for SetFlags to mark them as bought.
		return ids.Select(id => new SHOPItemBuyREQ.Item { uiItemID = id }).ToList();
	}

	[Fact]
	public void ShopItems_BombHammerViewBoxPlusThirtyFewerWeightsHardMode()
	{
		using (var game = Play(() => Database.itemBuy.SetFlags(Bought(10000, 10001, 10002, 10003, 10004, 10009))))
		{
			GameManager gm = Gm;
			Assert.Equal(120f, gm.UIGame_.timeMax_);
			// The round starts at the last level in the table instead of level 1.
			Assert.Equal(Table.GetLevelInfo().Last().Level, LevelInfo.Now.Level);
			Assert.Equal("Game_IMG_ResetCount_3", Sprite("resetSeesaw/bombCount"));
			Transform box = gm.itemMan_.GenerateItem(0, true);
			Assert.Matches("^[0-9]+$", box.gameObject.Get<UILabel>("Balloon/Label").text);
			// The generated box is hidden right away, so it takes no part in the rest of the
			// round.
			box.gameObject.SetActive(false);

			Assert.True(game.RunUntil(() => gm.GetItemCount(true) + gm.GetItemCount(false) > 0, 10));
			// Using the bomb takes one charge: the count sprite goes from 3 to 2.
			game.Do("click resetSeesaw");
			Assert.Equal("Game_IMG_ResetCount_2", Sprite("resetSeesaw/bombCount"));
			var drags = new List<float>();
			Item[] falling = Falling();
			bool cleared = false;
			Assert.True(game.RunUntil(() =>
			{
				cleared |= gm.GetItemCount(true) + gm.GetItemCount(false) == 0;
				// Records the drag of each item that has newly started falling since the last
				// check.
				drags.AddRange(Falling().Except(falling).Select(i => i.rigidbody.drag));
				falling = Falling();
				// Leading items at drag 5 are skipped, and the next four must be three at 7 and
				// then 5 again.
				return drags.SkipWhile(d => d == 5f).Count() >= 4;
			}, 30));
			Assert.True(cleared);
			Assert.Equal(new[] { 7f, 7f, 7f, 5f }, drags.SkipWhile(d => d == 5f).Take(4));
			// After 20 s more of play, none of the three named items has appeared.
			game.Run(20);
			Assert.DoesNotContain(Host.AllObjects, go => new[] { "Item_07", "Item_13", "Item_36" }.Contains(go.name));
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void Bonuses_CoinsBanked_FrogOnEveryFifthComboFromLevelFour_RandomBoxWeighsATableWeight()
	{
		using (var game = Play())
		{
			GameManager gm = Gm;
			ScoreManager score = gm.UIGame_.ScoreMan_;
			bool coinSeen = false;
			// coinSeen is accumulated because the coin object may be gone by the time the coin
			// total changes.
			Assert.True(PlayOn(game, () => (coinSeen |= game.Show().Contains("/Coin_")) && Label("coinText") != "0"));
			Assert.True(coinSeen);
			Assert.Matches(@"bonus/Gold_parent/Gold/label: \+(100|15)\n", game.Show());

			// A full clock keeps the forced resets below from ending the round.
			gm.UIGame_.timeCurr_ = gm.UIGame_.timeMax_;
			// Resets until ten clears, which is level 4 by the level rule's table.
			for (int i = gm.itemMan_.clearCount_; i < 10; i++)
				gm.itemMan_.Reset(true);
			Assert.Equal(4, LevelInfo.Now.Level);
			Assert.True(PlayOn(game, () =>
			{
				// Whenever the combo falls to zero it is set to 4, so the next balance makes 5,
				// the fifth combo that offers the frog.
				if (score.combo_ == 0)
					score.combo_ = 4;
				return gm.weightMan_.IsFrog();
			}));
			Assert.Equal(5u, score.combo_);
			Assert.Contains("[model] Object/Weights/Item_Frog/model", game.Show());
			Assert.True(PlayOn(game, () => score.frogCount_ == 1));
			Assert.Matches(@"/label: \+(60|80)\n", game.Show());

			gm.itemMan_.enabled = false;
			gm.enabled = false;	// no bird or wind of the level takes the box
			// With spawning and level events off, it plays on without quick drops until nothing
			// falls and both pans are empty.
			Assert.True(PlayOn(game, () => Falling().Length == 0 && gm.GetWeight(true) + gm.GetWeight(false) == 0, 20, false));
			Transform box = gm.itemMan_.GenerateItem(0, true);
			// Down starts the box falling, which shows its "?" balloon, and QuickDown then lands
			// it.
			box.GetComponent<Item>().Down();
			Assert.Contains("Item_Box/Balloon/Label: ?", game.Show());
			uint boxes = score.randBoxCount_;
			box.GetComponent<Item>().QuickDown();
			Assert.True(game.RunUntil(() => score.randBoxCount_ > boxes, 2));
			// The box lands on the left pan, and its weight there must be one of the table's
			// positive weights.
			Assert.Contains(gm.GetWeight(true), Table.GetItemInfo().Select(i => i.WEIGHT).Where(w => w > 0));
			Assert.Empty(Host.Errors);
		}
	}

	static string Label(string path)
	{
		return Host.AllObjects.First(go => go.activeInHierarchy && ScreenText.PathOf(go).EndsWith("/" + path)).GetComponent<UILabel>().text;
	}

	[Fact]
	public void Bird_CarriesOffAFallingItem_Wind_BlowsOneToTheOtherPan()
	{
		LevelInfo[] levels = Table.GetLevelInfo();
		// Copies of each level's Bird and Wind values, which the finally block writes back because
		// the table rows are shared with later tests.
		int[] birds = levels.Select(l => l.Bird).ToArray(), winds = levels.Select(l => l.Wind).ToArray();
		try
		{
			using (var game = Play())
			{
				Gm.UIGame_.timeCurr_ = 10000;	// a stolen item tips the seesaw, each overload costs 10 s: the clock must not end the round
				foreach (LevelInfo level in levels)
					level.Bird = 1000;
				GameObject bird = Host.AllObjects.First(go => go.GetComponent<Bird>() != null);
				Item caught = null;
				// Plays without quick drops until the bird holds an Item as a child, with a limit
				// of 240.
				Assert.True(PlayOn(game, () => (caught = bird.GetComponentsInChildren<Item>().FirstOrDefault()) != null, 240, false));
				Assert.Contains("[model] Item_Bird(Clone)/" + caught.name + "/model", game.Show());
				// The bird leaves within 5 s and takes the item with it, deactivated.
				Assert.True(game.RunUntil(() => !bird.activeSelf, 5));
				Assert.False(caught.gameObject.activeSelf);
				Assert.True(game.RunUntil(() => Falling().Length > 0, 1));

				foreach (LevelInfo level in levels)
				{
					level.Bird = 0;
					level.Wind = 1000;
				}
				Item item = null;
				Transform from = null;
				Assert.True(PlayOn(game, () =>
				{
					// Follows one falling item and picks a new one once it lands. Success is its
					// parent changing mid-fall, that is, the wind moving it to the other spawn
					// side.
					if (item == null || item.firstHit1_)
						from = (item = Falling().FirstOrDefault()) ? item.transform.parent : null;
					return item && item.transform.parent != from;
				}, 120, false));
				Assert.True(game.RunUntil(() => item.isHit, 10));
				// The item lands on the pan of its new side.
				Assert.True(Gm.GetItemCount(item.transform.parent.name == "SpawnLeft") > 0);
				Assert.Empty(Host.Errors);
			}
		}
		finally
		{
			for (int i = 0; i < levels.Length; i++)
			{
				levels[i].Bird = birds[i];
				levels[i].Wind = winds[i];
			}
		}
	}

	[Fact]
	public void Fever_AtComboTen_DropsItsPattern_HoldsTheClock_ThenEnds()
	{
		using (var game = Play())
		{
			GameManager gm = Gm;
			Assert.True(PlayOn(game, () =>
			{
				// Whenever the combo is at zero it is set to 9, so the next balance reaches 10,
				// the level-one fever threshold.
				if (gm.UIGame_.ScoreMan_.combo_ == 0)
					gm.UIGame_.ScoreMan_.combo_ = 9;
				return gm.FeverMode;
			}, 60));
			string screen = game.Show();
			Assert.Contains("stops/fever/Label: Fever!", screen);
			Assert.Contains("comboLabel: 20\n", screen);
			Assert.True(game.Has("Stage/Fever"));
			Assert.Equal(1, gm.FeverLevel);
			float time = gm.UIGame_.timeCurr_;
			Assert.True(game.RunUntil(() => Falling().Length > 0, 3));
			// During fever, only Item_01 falls.
			Assert.All(Falling(), i => Assert.Equal("Item_01", i.name));
			game.Run(1);
			// The clock does not move during fever.
			Assert.Equal(time, gm.UIGame_.timeCurr_);
			// Fever lasts 20 s by the fever rule test, so 21 s is enough for it to end.
			Assert.True(game.RunUntil(() => !gm.FeverMode, 21));
			game.Run(1);
			Assert.False(game.Has("Stage/Fever"));
			Assert.True(gm.UIGame_.timeCurr_ < time);
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void Time_BarColoursAndWarning_AtZeroOfflineTimeOverSavesAndShowsTheResult()
	{
		using (var game = Play())
		{
			GameManager gm = Gm;
			GameManager.ClearResult();
			// At 29 s the time bar's foreground sprite changes within two seconds.
			gm.UIGame_.timeCurr_ = 29;
			Assert.True(game.RunUntil(() => Sprite("timeBar/Foreground") != "Game_TimeBar_01", 2));
			Assert.Equal("Game_Play_BG", Sprite("topBackground"));
			// The warning background comes once the clock drops to ten seconds or below, within
			// the 21 s that allows from 29.
			Assert.True(game.RunUntil(() => Sprite("topBackground") == "Game_Play_Warning_BG", 21));
			Assert.InRange(gm.UIGame_.timeCurr_, 0f, 10f);
			AudioSource warning = GameObject.Find("topBackground/Sound").GetComponent<AudioSource>();
			Assert.True(warning.isPlaying);
			// While the warning plays, the background music is silent.
			Assert.Equal(0f, SoundMgr.asBGM.source.volume);
			// Above ten seconds again (as a time bonus gives): the warning ends and the music is back.
			gm.UIGame_.timeCurr_ += 15;
			Assert.True(game.RunUntil(() => Sprite("topBackground") == "Game_Play_BG", 1));
			Assert.False(warning.isPlaying);
			Assert.True(SoundMgr.asBGM.source.volume > 0);
			gm.UIGame_.timeCurr_ -= 15;
			Assert.True(game.RunUntil(() => warning.isPlaying, 1));
			Assert.True(game.RunUntil(() => game.Has("stops/timeOver"), 11));
			Assert.Contains("timeOver/Label: Time over", game.Show());
			Assert.True(game.RunUntil(() => game.Has("ui_result"), 5));
			Assert.True(Settings.GetBool("0_Saved"));
			Assert.InRange(Settings.GetInt("0_Save_01"), 10, 40);
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void Time_AtZeroOnline_OffersTenSecondsOnceWithItsCountdown_ThenTimeOver()
	{
		using (var game = Online())
		{
			Database.userInfo.ucTutorial = 1;
			SceneMgr.Inst.isDestroyDone = true;
			Application.LoadLevel(SceneMgr.GameScene);
			Assert.True(game.RunUntil(() => game.Has("stops/start")));
			Assert.True(game.RunUntil(() => !game.Has("stops/start")));
			GameManager gm = Gm;
			gm.UIGame_.timeCurr_ = 1;
			// An online round at zero pauses the game and offers ten seconds to buy instead of
			// ending it.
			Assert.True(game.RunUntil(() => game.Has("stops/add10sec"), 2));
			string screen = game.Show();
			Assert.Contains("add10sec/btnTimeBuy (onTimeBuy)", screen);
			Assert.Contains("add10sec/close (onGiveUp)", screen);
			Assert.True(gm.IsPaused());
			game.Run(3);
			// The countdown sprite after three seconds on the offer.
			Assert.Equal("Menu_IMG_TimeCount_07", Sprite("add10sec/count"));
			game.Do("click btnTimeBuy");
			Assert.False(gm.IsPaused());
			Assert.InRange(gm.UIGame_.timeCurr_, 9.5f, 10f);
			Assert.True(game.RunUntil(() => game.Has("stops/timeOver"), 11));
			// The offer comes only once: the second time the clock runs out, the round goes
			// straight to time over.
			Assert.False(game.Has("stops/add10sec"));
			Assert.True(game.RunUntil(() => game.Has("ui_result"), 10));
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void Pause_HoldsTheGame_ContinueOrEscapeResumes_QuitSavesAndShowsTheResult()
	{
		using (var game = Play())
		{
			GameManager gm = Gm;
			game.Do("click btnPause");
			string screen = game.Show();
			Assert.Contains("stops/pause/Label: Paused", screen);
			Assert.Contains("(onContinue)", screen);
			// While paused, the quick-drop handler and the pan labels are gone from the screen.
			Assert.DoesNotContain("(onQuickDown)", screen);
			Assert.DoesNotContain("touch_left/label", screen);
			float time = gm.UIGame_.timeCurr_;
			game.Run(2);
			Assert.Equal(time, gm.UIGame_.timeCurr_);

			// Escape resumes the game just as Continue does, and the clock moves again.
			game.Do("key escape");
			game.Run(0.5f);
			Assert.False(game.Has("stops/pause"));
			Assert.True(gm.UIGame_.timeCurr_ < time);
			Assert.Contains("touch_left/label: 0\n", game.Show());
			game.Do("click btnPause");
			game.Do("click btnContinue");
			Assert.False(gm.IsPaused());
			game.Run(0.5f);

			GameManager.ClearResult();
			game.Do("click btnPause");
			// Quitting from the pause menu saves, shows the result and leaves Time.timeScale at 1.
			game.Do("click btnMain");
			Assert.True(game.RunUntil(() => game.Has("ui_result"), 5));
			Assert.True(Settings.GetBool("0_Saved"));
			Assert.Equal(1f, Time.timeScale);
			Assert.Empty(Host.Errors);
		}
	}

	static string Desc()
	{
		// The text after "desc: " on the tutorial's description line, or null when no such line is
		// shown.
		return ScreenText.Show().Split('\n').Where(l => l.Contains("ui_game_tutorial/bottom/devi/desc: ")).Select(l => l.Substring(l.IndexOf(": ") + 2)).FirstOrDefault();
	}

	/// <summary>Reads the page a second, touches the cover and waits for the next page's message.</summary>
	static void Next(TestGame game)
	{
		string page = Desc();
		game.Run(1);
		game.Do("click ui_game_tutorial/cover");
		// The old page is passed as the assertion message, so a stuck page is named when the test
		// fails.
		Assert.True(game.RunUntil(() => Desc() != null && Desc() != page, 30), page);
	}

	/// <summary>The game tutorial's pages, each done as it asks, up to its last page's touch.</summary>
	static void Tutorial(TestGame game)
	{
		GameManager gm = Gm;
		for (int i = 0; i < 3; i++)
			Next(game);
		// The first pages drop one item onto the right pan.
		Assert.Equal(1, gm.GetItemCount(false));
		Next(game);
		Next(game);
		string page = Desc();
		game.Do("click ui_game_tutorial/cover");
		Assert.True(game.RunUntil(() => game.Has("maskSelWeight"), 1));
		// Two taps go from 1 to 5 to 10; dragging that weight to the left gives the left pan a
		// weight of 10.
		game.Do("click " + Weight);
		game.Do("click " + Weight);
		Assert.True(game.RunUntil(() => Desc() != page, 1));
		game.Do("drag " + Weight + " -100 100");
		Assert.True(game.RunUntil(() => gm.GetWeight(true) == 10, 1));
		game.Do("click " + Weight);
		game.Do("drag " + Weight + " -100 100");
		// Together with the next weight, this balances the pans and makes the tutorial's first
		// clear.
		Assert.True(game.RunUntil(() => gm.itemMan_.clearCount_ == 1, 1));
		page = Desc();
		Assert.True(game.RunUntil(() => Desc() != null && Desc() != page, 3));
		Next(game);
		Next(game);
		Assert.Equal(0, gm.GetItemCount(false));
		Next(game);
		Next(game);
		// The later pages load four items on the right, which the bomb page then clears.
		Assert.Equal(4, gm.GetItemCount(false));
		page = Desc();
		game.Do("click resetSeesaw");
		Assert.True(game.RunUntil(() => Desc() != page, 1));
		Next(game);
		Next(game);
		// The tutorial's slow drop (drag 20) is cut short by the quickDown page.
		Assert.Equal(20f, Falling().Single().rigidbody.drag);
		page = Desc();
		game.Do("click quickDown");
		Assert.True(game.RunUntil(() => gm.GetItemCount(false) == 1, 1));
		Assert.True(game.RunUntil(() => Desc() != null && Desc() != page, 3));
		game.Do("click ui_game_tutorial/cover");
	}

	[Fact]
	public void Tutorial_FirstRunOnline_PagesForcedDropsAndDrags_GiftThenANormalGame()
	{
		using (var game = Online())
		{
			Tutorial(game);
			// Finishing the tutorial sets ucTutorial to 1 and starts a normal round.
			Assert.True(game.RunUntil(() => Database.userInfo.ucTutorial == 1, 5));
			Assert.True(game.RunUntil(() => game.Has("stops/start")));
			Assert.False(game.Has("ui_game_tutorial"));
			Assert.True(game.RunUntil(() => Falling().Length == 1, 5));
			Assert.Contains("Preview/Balloon/Label: ", game.Show());
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void Tutorial_ReplayedFromTheOptions_ReturnsToTheLobby_ThenANormalGame()
	{
		using (var game = OfflineLobby())
		{
			game.Do("click btnOption");
			game.Run(1);
			game.Do("click option/pos/btnTutorial");
			Assert.True(game.RunUntil(() => Desc() != null));
			Tutorial(game);
			Assert.True(game.RunUntil(() => game.Has("lobby/btnStart"), 10));
			game.Run(3);
			game.Do("click lobby/btnStart");
			Assert.True(game.RunUntil(() => game.Has("stops/start")));
			Assert.False(game.Has("ui_game_tutorial"));
			Assert.Empty(Host.Errors);
		}
	}

	// A refused gift is told and the last page asks again at a touch; refused as already
	// taken (10025) it still ends the tutorial in a normal game.
	[Fact]
	public void Tutorial_GiftRefused_IsToldAndAskedAgain_AlreadyTakenStillLoadsANormalGame()
	{
		using (var game = Play(tutorial: 0))
		{
			Assert.True(game.Has("ui_game_tutorial"));
			// Sends the gift refusal straight to the UI root with error code 5, as the server's
			// answer would arrive.
			GameObject.Find("UI Root (2D)").SendMessage("ErrorUSERTutorialGiftRES", (ushort)5);
			Assert.True(game.RunUntil(() => game.Has("popupYes/btnOk"), 2));
			Assert.Contains("(Error = 5)", game.Show());
			game.Do("click popupYes/btnOk");
			// After OK, the last page is shown again and the tutorial is not marked done.
			Assert.True(game.RunUntil(() => Desc() == Table.GetText(3000022u), 2));
			Assert.Equal(0, Database.userInfo.ucTutorial);
			GameObject.Find("UI Root (2D)").SendMessage("ErrorUSERTutorialGiftRES", (ushort)10025);
			Assert.True(game.RunUntil(() => game.Has("stops/start")));
			Assert.False(game.Has("ui_game_tutorial"));
			Assert.Equal(1, Database.userInfo.ucTutorial);
			Assert.Empty(Host.Errors);
		}
	}

	// The rules, where they live.

	[Fact]
	public void Rule_TiltIsFourUnderADifferenceOfTwentyFive_ThenFourPerTwentyFive_AtMostTwentyFive()
	{
		using (var game = Play())
		{
			GameManager gm = Gm;
			// Running totals: the left reaches 3, 30, 100 and 200; the right then reaches 230 and
			// 260; the last 60 brings the left to 260, so both pans are level and the tilt is 0.
			foreach (var (weight, left, tilt) in new[] { (3, true, 4), (27, true, 4), (70, true, 16), (100, true, 25), (230, false, -4), (30, false, -9), (60, true, 0) })
			{
				gm.AddWeight(weight, left, false);
				game.Run(0.4f);
				Assert.Equal(tilt, Tilt());
			}
			Assert.Contains("touch_left/label: 260\n", game.Show());
			// Only weights were added, with no items, and the score stays 0.
			Assert.Equal(0u, gm.UIGame_.ScoreMan_.totalScore_);
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void Rule_ScoreIsTheLevelScoreAnItem_PlusTheWeightBonus_PlusComboPercent_PlusFrogAndBox()
	{
		using (var game = Play())
		{
			GameManager gm = Gm;
			ScoreManager score = gm.UIGame_.ScoreMan_;
			gm.AddItem(10, true, false, Item.GOLD_UNIT);
			gm.AddWeight(10, false, false);
			// A 10 gold item balanced by a 10 weight scores 15. Then 5 silver plus 5 adds 20, two
			// 10s against two 10s add 30, and the 20 pair with its flag set adds 15 + 50 + 30,
			// which is 160 in all.
			Assert.Equal(15u, score.totalScore_);
			gm.AddItem(5, true, false, Item.SILVER_UNIT);
			gm.AddItem(5, false, false, 0);
			Assert.Equal(15u + 20, score.totalScore_);
			gm.AddItem(10, true, false, 0);
			gm.AddItem(10, true, false, 0);
			gm.AddWeight(10, false, false);
			gm.AddWeight(10, false, false);
			Assert.Equal(35u + 30, score.totalScore_);
			gm.AddItem(20, true, true, 0);
			gm.AddWeight(20, false, true);
			Assert.Equal(65u + 15 + 50 + 30, score.totalScore_);
			Assert.Equal(4u, score.combo_);
			string screen = game.Show();
			Assert.Contains("scoreText: 160\n", screen);
			Assert.Contains("comboLabel: 4\n", screen);
			// Coins: 100 for the gold item and 15 for the silver one.
			Assert.Contains("coinText: 115\n", screen);
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void Rule_TheFifthItemOnASideOverloads_TenSecondsLevelOneAndTheHammer_FourDoNot()
	{
		using (var game = Play())
		{
			GameManager gm = Gm;
			for (int i = 0; i < 3; i++)
				gm.itemMan_.Reset(true);
			Assert.Equal(2, LevelInfo.Now.Level);
			gm.UIGame_.ScoreMan_.combo_ = 3;
			float time = gm.UIGame_.timeCurr_;
			for (int i = 0; i < 4; i++)
				gm.AddItem(1, true, false, 0);
			// Four items against one weight: four on a side is not yet an overload.
			gm.AddWeight(1, false, false);
			Assert.Equal(time, gm.UIGame_.timeCurr_);
			gm.AddItem(1, true, false, 0);
			Assert.Equal(time - 10, gm.UIGame_.timeCurr_);
			Assert.Equal(1, LevelInfo.Now.Level);
			Assert.Equal(0u, gm.UIGame_.ScoreMan_.combo_);
			gm.AddItem(1, false, false, 0);
			// After the overload, an item added to the right pan is not counted.
			Assert.Equal(0, gm.GetItemCount(false));
			// Within 1.2 s the hammer clears the left pan and the right pan's weight.
			game.Run(1.2f);
			Assert.Equal(0, gm.GetItemCount(true));
			Assert.Equal(0, gm.GetWeight(false));
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void Rule_TheLevelFollowsTheClearCount_WithItsSpeedAndExtraTime()
	{
		using (var game = Play())
		{
			GameManager gm = Gm;
			// The level after each clear count, indexed by clears: 3 clears give level 2, 6 give
			// level 3 and 10 give level 4.
			int[] level = { 1, 1, 1, 2, 2, 2, 3, 3, 3, 3, 4 };
			for (int clears = 1; clears < level.Length; clears++)
			{
				float time = gm.UIGame_.timeCurr_;
				int before = LevelInfo.Now.Level;
				gm.itemMan_.Reset(true);
				Assert.Equal(level[clears], LevelInfo.Now.Level);
				Assert.Equal(LevelInfo.Now.Speed, gm.itemMan_.drag_);
				// Extra time is added only on the reset where the level changes.
				Assert.Equal(time + (before != LevelInfo.Now.Level ? LevelInfo.Now.Plus_Time : 0), gm.UIGame_.timeCurr_);
			}
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void Rule_FeverStartsAtComboTenTimesItsLevel_OncePerGame_EndsOnOverloadOrItsClock()
	{
		using (var game = Play())
		{
			GameManager gm = Gm;
			ScoreManager score = gm.UIGame_.ScoreMan_;
			for (int level = 1; level <= 6; level++)
			{
				// One short of ten times the fever level, capped at level 5, so a single balanced
				// pair reaches it; for example, level 3 sets 29 and the pair makes 30.
				score.combo_ = (uint)(10 * Math.Min(level, 5) - 1);
				gm.AddItem(10, true, false, 0);
				gm.AddWeight(10, false, false);
				game.Frame();
				// Five fevers start at 10, 20, 30, 40 and 50; the sixth try at 50 starts none.
				Assert.Equal(level <= 5, gm.FeverMode);
				if (level > 5)
					break;
				Assert.Equal(level, gm.FeverLevel);
				Assert.Equal(20f, gm.FeverTime);
				if (level == 5)
					gm.FeverTime = 1;
				else
					for (int i = 0; i < 5; i++)
						gm.AddItem(1, true, false, 0);
				game.Run(1.1f);
				Assert.False(gm.FeverMode);
			}
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void Rule_AtZeroTheTutorialRefillsTheClock()
	{
		using (var game = Play(tutorial: 2))
		{
			GameManager gm = Gm;
			gm.UIGame_.timeCurr_ = 0.1f;
			game.Run(0.5f);
			// With ucTutorial 2, the clock refills above 89 s instead of running out, and no time
			// over follows.
			Assert.True(gm.UIGame_.timeCurr_ > 89);
			Assert.False(game.Has("stops/timeOver"));
			Assert.Empty(Host.Errors);
		}
	}
}
