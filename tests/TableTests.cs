/*
 * Covers how the program stores and reads its data: Settings saved to XML and read back, the
 * private generic Table.LoadInfo reading text tables, lookups on the shipped tables, text format
 * placeholders, and Util file and timer helpers. The constructor calls TestEnv.Init before every
 * test, so Host is reset and points at the run's one data folder. Settings and Host are
 * process-wide, so these tests rely on the assembly setting that runs tests one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using Xunit;

public class TableTests
{
	public TableTests()
	{
		TestEnv.Init();
	}

	[Fact]
	public void Settings_FlushWritesXmlThatAFreshStartReadsBackAsTheSameTypes()
	{
		Settings.SetInt("t_int", 42);
		Settings.SetFloat("t_float", 1.5f);
		Settings.SetBool("t_bool", true);
		Settings.SetString("t_string", "two words");
		// Flush writes Settings.xml into the data folder that TestEnv.Init gave Host.
		Settings.Flush();

		string file = Path.Combine(TestEnv.DataPath, "Settings.xml");
		// Each entry is saved as an element named after its .NET type, with key and val
		// attributes, so reading it back can restore the same type.
		Assert.Contains("<System.Int32 key=\"t_int\" val=\"42\" />", File.ReadAllText(file));

		// A fresh start of the program: the static constructor reads Settings.xml again.
		typeof(Settings).TypeInitializer.Invoke(null, null);

		Assert.True(Settings.HasKey("t_int") && Settings.HasKey("t_float") && Settings.HasKey("t_bool") && Settings.HasKey("t_string"));
		Assert.Equal(42, Settings.GetInt("t_int"));
		Assert.Equal(1.5f, Settings.GetFloat("t_float"));
		Assert.True(Settings.GetBool("t_bool"));
		Assert.Equal("two words", Settings.GetString("t_string"));
	}

	[Fact]
	public void LoadInfo_TakesTheHeaderAsColumnCountAndStopsAtARowWithAnotherCount()
	{
		// A private fixture table goes under a separate resources root, so the shipped tables stay
		// untouched.
		string root = Path.Combine(TestEnv.DataPath, "res");
		Directory.CreateDirectory(Path.Combine(root, "Table"));
		File.WriteAllText(Path.Combine(root, "Table", "STOP_TBL.txt"),
			"\nType Value Count\n1\t10000\t1\n\n4 \"500\" 0\n1 2 3 4\n4 700 0\n");

		// ResourcesPath is swapped only inside try, and the finally restores it, so later tests
		// read the shipped tables again.
		string old = Host.ResourcesPath;
		Host.ResourcesPath = root;
		try
		{
			MethodInfo load = typeof(Table).GetMethod("LoadInfo", BindingFlags.NonPublic | BindingFlags.Static)
				.MakeGenericMethod(typeof(RandomInfo));
			var rows = (List<RandomInfo>)load.Invoke(null, new object[] { "STOP_TBL" });

			// Trace: the blank first line is skipped and "Type Value Count" fixes three columns.
			// The tab row gives 10000, and the quoted "500" is read as 500. "1 2 3 4" has four
			// columns, so reading stops there and the "700" row is never returned.
			Assert.Equal(new uint[] { 10000, 500 }, rows.Select(r => r.Value));
			// A table with no file yields an empty list, not an exception.
			Assert.Empty((List<RandomInfo>)load.Invoke(null, new object[] { "NO_SUCH_TBL" }));
		}
		finally
		{
			Host.ResourcesPath = old;
		}
	}

	[Fact]
	public void TableDecimals_ReadWithAPoint_UnderALocaleWhoseSeparatorIsAComma()
	{
		System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
		// Under de-DE the decimal separator is a comma, so a parse that follows the culture would
		// misread the point-written table decimals.
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
		try
		{
			MethodInfo load = typeof(Table).GetMethod("LoadInfo", BindingFlags.NonPublic | BindingFlags.Static);
			var exp = (List<ExpInfo>)load.MakeGenericMethod(typeof(ExpInfo)).Invoke(null, new object[] { Table.USE_EXP_TBL });
			Assert.Equal(1.1f, exp[1].Scale);
			var items = (List<ItemInfo>)load.MakeGenericMethod(typeof(ItemInfo)).Invoke(null, new object[] { Table.ITEM_TBL });
			Assert.Equal(0.3f, items[0].CENTER);
		}
		finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
	}

	[Fact]
	public void ShippedTables_LoadWithWhatTheGameLooksUp()
	{
		// Levels 1..N in order: ItemManager finds levels by number and sums stages from level 1.
		LevelInfo[] levels = Table.GetLevelInfo();
		Assert.True(levels.Length > 1);
		for (int i = 0; i < levels.Length; i++)
		{
			Assert.Equal(i + 1, levels[i].Level);
			Assert.True(levels[i].Stage > 0 && levels[i].Speed > 0);
		}

		// Every weight a level, a fever pattern or the tutorial drops has an item row (GenerateItem
		// indexes by weight), each weight once.
		int[] items = Table.GetItemInfo().Select(x => x.WEIGHT).ToArray();
		Assert.Equal(items.Length, items.Distinct().Count());
		var dropped = new HashSet<int> { 1, 5, 10, 15, 25, 2, 50, 45, 35, 30, 31, 36, 20, 7, 11, 3 };
		// Each level has 21 use flags; LevelInfo.GetWeight maps a flag's index to the item weight
		// it drops.
		foreach (LevelInfo level in levels)
			for (int i = 0; i < 21; i++)
				if (level.use[i])
					dropped.Add(LevelInfo.GetWeight(i));
		// Weight 0 is not in the starting set, so it proves that at least one level flag maps to
		// it.
		Assert.Contains(0, dropped);
		Assert.All(dropped, w => Assert.Contains(w, items));

		Assert.NotEmpty(Table.GetWeightInfo());
		// InRange is inclusive, so weight IDs 0 through 7 pass.
		Assert.All(Table.GetWeightInfo(), w => Assert.InRange(w.ID, 0, 7));

		// The item shop fills 8 slots; 10008 is bought after a game; names come from SCP_TBL.
		ShopItemInfo[] shop = Table.GetShopItemInfo();
		// Only rows whose Show is not zero count toward the 8 shop slots.
		Assert.True(shop.Count(s => s.Show != 0) >= 8);
		Assert.NotNull(Table.GetShopItemInfoByID(10008));
		Assert.All(shop, s => Assert.DoesNotContain("Not Find", s.Name + s.Disc_Item));

		foreach (ShopInfo.eType type in new[] { ShopInfo.eType.Star, ShopInfo.eType.Gold, ShopInfo.eType.Seed })
			Assert.Equal(5, Table.GetShopInfo().Count(s => s.Type == type));

		// Experience: levels from 1 without gaps, rising thresholds, a photo for each.
		ExpInfo[] exp = Table.GetExpInfo();
		for (int i = 0; i < exp.Length; i++)
		{
			Assert.Equal(i + 1, exp[i].Level);
			Assert.NotNull(exp[i].Photo);
			if (i > 0)
				Assert.True(exp[i].Exp > exp[i - 1].Exp);
		}

		Dictionary<ushort, NationInfo> nations = Table.GetNationInfoByCode();
		Assert.Contains(nations.Values, n => n.ALPHA2 == "KR");
		Assert.Contains(nations.Values, n => n.ALPHA2 == "US");
	}

	[Theory]
	[InlineData(0, new uint[] { 1000006, 1000007, 1000009, 1000010, 1000011, 1000012, 1000013, 1020003, 1020004, 1020005,
		1020012, 1030002, 1030009, 1030010, 1030011, 2001000, 2001001, 3000002, 3000003, 3000004, 3000005, 3000006,
		3000007, 3000008, 3000009, 3000010, 3000011, 3000012, 3000013, 3000014, 3000015, 3000016, 3000017, 3000018,
		3000019, 3000020, 3000021, 3000022, 4000000, 4000001, 4000002 })]
	[InlineData(1, new uint[] { 1020002, 1020007, 1020008, 1020010, 1020011, 1030005, 1030006, 1030007, 1030008, 1030013,
		1030014, 1030015, 2001002, 2001006, 2001010, 2001011, 2020006, 2020007 })]
	[InlineData(2, new uint[] { 1020006, 1020009, 1030004, 1030012, 2001003, 2001004, 2001005, 2001007, 2001008, 2001009,
		2020005 })]
	public void Texts_FitTheFormatArgumentsOfTheirCallSites(int argCount, uint[] ids)
	{
		// With argCount 2 the arguments are "#0#" and "#1#". A text missing {1} fails the Contains
		// check, and one using {2} makes string.Format throw.
		object[] args = Enumerable.Range(0, argCount).Select(i => (object)("#" + i + "#")).ToArray();
		foreach (uint id in ids)
		{
			string text = Table.GetText(id);
			string shown = string.Format(text, args);
			Assert.True(text.Length > 0 && args.All(a => shown.Contains((string)a)), id + ": " + text);
		}
	}

	[Fact]
	public void Lookups_FollowTheTableRules()
	{
		// Id 0 and an unknown id both give back the fallback; with no fallback given, an unknown
		// id gives an empty string.
		Assert.Equal("proxy", Table.GetText(0, "proxy"));
		Assert.Equal("proxy", Table.GetText(999u, "proxy"));
		Assert.Equal(string.Empty, Table.GetText(999u));
		Assert.Contains("\n", Table.GetText(1000009));
		Assert.Equal("undefine description - id = 99999", Table.GetErr(99999));

		// A status that is not a number is shown as message(status), while an unknown numeric code
		// gets the "Unknown status" form.
		Assert.Equal("msg(abc)", Table.GetKakaoErrorString("abc", "msg"));
		Assert.Equal("Unknown status : msg (12345)", Table.GetKakaoErrorString("12345", "msg"));

		// Title ranges: Min inclusive, Max exclusive.
		NameInfo below = Table.GetNameInfo(Table.GetNameInfo()[1].Min - 1);
		// One below the second row's Min lands in the first row, and Min itself lands in the
		// second.
		NameInfo at = Table.GetNameInfo(Table.GetNameInfo()[1].Min);
		Assert.Same(Table.GetNameInfo()[0], below);
		Assert.Same(Table.GetNameInfo()[1], at);

		// The daily mission: complete at its goal, described with progress and goal.
		MissionInfo mission = Table.GetMissionInfo(1);
		Assert.False(mission.IsComplete(mission.Goal - 1));
		Assert.True(mission.IsComplete(mission.Goal));
		Assert.Contains("1/" + mission.Goal, mission.GetDesc(1));
		// An unknown mission id gives null, not an exception.
		Assert.Null(Table.GetMissionInfo(999));

		// Gift draw fillers: a shop item the gift popup can name, or gold.
		for (int i = 0; i < 100; i++)
		{
			// The draw is random, so 100 draws give many chances to hit each kind of filler.
			RandomInfo r = Table.GetRandomItem();
			Assert.True(r.Type == 4 || (r.Type == 1 && Table.GetShopItemInfoByID(r.Value) != null));
		}
	}

	[Fact]
	public void Util_CachesFilesInTheDataFolderAndShowsTimers()
	{
		// The profile-photo cache (ImageLoader) writes, checks and reads back under the data folder.
		Util.WriteFile("th", "photo.png", Encoding.ASCII.GetBytes("png"));
		Assert.True(File.Exists(Path.Combine(TestEnv.DataPath, "th", "photo.png")));
		// IsFileExist takes a path relative to the data folder, with a forward slash.
		Assert.True(Util.IsFileExist("th/photo.png"));
		Assert.Equal("png", Encoding.ASCII.GetString(Util.ReadFile("th", "photo.png")));

		// 125.7 seconds is cut to 125, which shows as 2 minutes and 05 seconds with the seconds
		// padded to two digits. 3660 seconds shows as 61:00, so minutes are never carried into
		// hours.
		Assert.Equal("2:05", Util.Sec4MS(125.7f));
		Assert.Equal("61:00", Util.Sec4MS(3660));
	}
}
