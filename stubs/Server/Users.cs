// The game server stand-in's state: users, inbox messages and challenges in memory, seeded from
// seed.txt, plus the few game tables it needs (SHO_CAS_TBL, USE_EXP_TBL, MIS_TBL from Resources/Table).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

class User
{
	public ulong GameID;
	public string LoginID;
	public string Nick = string.Empty;
	public uint Level = 1, Gold, Cash, Hearts, FriendPoint, Trophy;
	public ulong Exp;
	public long NextHeartAt;	// unix time of the next seed while below the cap, else 0
	public ushort Nation;
	public byte Tutorial, AddSec, HeartFlag = 1, KakaoFlag = 1, ChallengeFlag = 1, ImgFlag;
	public string ImgUrl = string.Empty;
	public uint WeeklyScore, LastWeekScore, LastGameScore, PlayCount, BestCombo, Frogs, Chicks, RandBoxes, ChallengeWins;
	public ulong MaxScore, EarnedGold, TotalPlay;
	public uint[] WeeklyPlaces = new uint[5];
	public long Week, NotifiedWeek, AttendDay, StatDay;
	public uint AttendCnt;
	// today's play, for the daily mission
	public uint DayGames, DayWeights, DayCombo, DayFrogs, DayScore;
	public bool MissionPaid;
	public HashSet<ulong> Buddies = new HashSet<ulong>();
	public Dictionary<ulong, long> SeedSentAt = new Dictionary<ulong, long>();
	public List<Message> Inbox = new List<Message>();
	public Dictionary<uint, uint> Items = new Dictionary<uint, uint>();
	public HashSet<uint> Boosts = new HashSet<uint>();	// double exp / gold bought or used for the next game
	public USERGameStartREQ Playing;
	public HashSet<string> CouponsUsed = new HashSet<string>();
}

class Message
{
	public ulong Idx, FromGID;
	public string FromNick;
	public byte Type;	// 1 seed, 2 gift
	public uint ItemID, Value;
	public long SentAt;
}

class Challenge
{
	public ulong Idx, FromGID, ToGID;
	public uint FromScore, ToScore;
	public bool Answered;
}

/// <summary>
/// A prize: Type 1 item (Value = item id, Count), 2 stars, 4 gold, 5 seeds (Value = amount).
/// </summary>
struct Reward
{
	public const uint ITEM = 1, CASH = 2, GOLD = 4, SEED = 5;	// the first three are the game's eREWARD_TYPE
	public uint Type, Value, Count;
}

class World
{
	public const int HEART_MAX = 5;
	public const ulong COUPON_SENDER = 2;
	public readonly object Lock = new object();
	public readonly Dictionary<ulong, User> Users = new Dictionary<ulong, User>();
	public readonly List<Challenge> Challenges = new List<Challenge>();
	readonly List<string[]> pending_ = new List<string[]>();
	readonly Random rnd_ = new Random();
	ulong nextGID_ = 5000001, nextIdx_ = 1, nextGuest_ = 30000001;

	// rules, from the seed file
	public uint NewGold = 2000, NewCash = 10, NewHearts = HEART_MAX;
	public ushort HeartSeconds = 600, SeedWaitSeconds = 3600;
	public uint SeedFriendPoint = 10, LevelUpCash = 1, GoldUnit = 100, SilverUnit = 15;
	public ushort WinGold = 300, WinTrophy = 1, LoseGold = 100;
	public uint InviteGold, InviteHearts, MissionCash, MissionGold;
	public Reward[] Attend = new Reward[8];
	public List<Reward> Draws = new List<Reward>();
	public List<Reward> TutorialGift = new List<Reward>();
	public Dictionary<string, string[]> Coupons = new Dictionary<string, string[]>();
	public List<string> Announces = new List<string>();
	public Dictionary<string, ushort> Refused = new Dictionary<string, ushort>();	// login id -> connect error
	public string LicenseKey = "stand-in-license-key";

	// tables
	public readonly Dictionary<uint, uint[]> Shop = new Dictionary<uint, uint[]>();	// id -> SHO_CAS_TBL columns
	readonly SortedDictionary<uint, ulong> levelExp_ = new SortedDictionary<uint, ulong>();
	public readonly List<uint[]> Missions = new List<uint[]>();	// Num, Goal

	public World(string seedFile, string tablesDir)
	{
		LoadTables(tablesDir ?? FindTables());
		if (seedFile != null && File.Exists(seedFile))
			foreach (string raw in File.ReadAllLines(seedFile))
			{
				string line = raw.Split('#')[0].Trim();
				if (line.Length > 0)
					SeedLine(line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
			}
		ApplyPending();
	}

	public static long Now() { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
	public static long Today() { return Now() / 86400; }
	public static long ThisWeek() { return (Today() + 3) / 7; }	// weeks start on Monday

	void SeedLine(string[] f)
	{
		Func<int, uint> n = i => uint.Parse(f[i]);
		switch (f[0])
		{
		case "newplayer": NewGold = n(1); NewCash = n(2); NewHearts = n(3); break;
		case "heart": HeartSeconds = (ushort)n(1); SeedWaitSeconds = (ushort)n(2); SeedFriendPoint = n(3); break;
		case "coin": GoldUnit = n(1); SilverUnit = n(2); break;
		case "levelup": LevelUpCash = n(1); break;
		case "versus": WinGold = (ushort)n(1); WinTrophy = (ushort)n(2); LoseGold = (ushort)n(3); break;
		case "invite": InviteGold = n(1); InviteHearts = n(2); break;
		case "mission": MissionCash = n(1); MissionGold = n(2); break;
		case "attend": Attend[n(1)] = ParseReward(f, 2); break;
		case "draw": Draws.Add(ParseReward(f, 1)); break;
		case "tutorial": TutorialGift.Add(ParseReward(f, 1)); break;
		case "coupon": Coupons[f[1]] = f.Skip(2).ToArray(); break;
		case "announce": Announces.Add(f[1]); break;
		case "refuse": Refused[f[1]] = (ushort)n(2); break;
		case "license": LicenseKey = f[1]; break;
		case "user":
			User u = Create(f[1]);
			u.Nick = f[2];
			u.Level = n(3);
			u.Exp = LevelExp(u.Level);
			u.Gold = n(4);
			u.Cash = n(5);
			u.WeeklyScore = n(6);
			u.MaxScore = n(7);
			u.LastWeekScore = n(8);
			u.Trophy = n(9);
			if (f.Length > 10) u.FriendPoint = n(10);
			u.LastGameScore = u.WeeklyScore;
			u.Tutorial = 1;
			break;
		default: pending_.Add(f); break;	// buddy / message / challenge, once their users exist
		}
	}

	static Reward ParseReward(string[] f, int at)
	{
		uint type = f[at] == "item" ? Reward.ITEM : f[at] == "stars" ? Reward.CASH : f[at] == "gold" ? Reward.GOLD : Reward.SEED;
		return new Reward { Type = type, Value = uint.Parse(f[at + 1]), Count = f.Length > at + 2 ? uint.Parse(f[at + 2]) : 0 };
	}

	/// <summary>
	/// Applies the seed's buddy, message and challenge lines whose users all exist by now.
	/// </summary>
	void ApplyPending()
	{
		foreach (string[] f in pending_.ToArray())
		{
			User a = FindLogin(f[1]), b = FindLogin(f[2]);
			if (a == null || b == null)
				continue;
			pending_.Remove(f);
			switch (f[0])
			{
			case "buddy": Link(a, b); break;
			case "message": a.Inbox.Add(NewMessage(b.GameID, b.Nick, f[3] == "gift" ? (byte)2 : (byte)1, f.Length > 4 ? uint.Parse(f[4]) : 0, f.Length > 5 ? uint.Parse(f[5]) : 1)); break;
			case "challenge": Challenges.Add(new Challenge { Idx = nextIdx_++, FromGID = b.GameID, ToGID = a.GameID, FromScore = uint.Parse(f[3]),
				ToScore = f.Length > 4 ? uint.Parse(f[4]) : 0, Answered = f.Length > 4 }); break;
			}
		}
	}

	public User Create(string loginId)
	{
		if (loginId == null)
			loginId = (nextGuest_++).ToString();
		User u = new User { GameID = nextGID_++, LoginID = loginId, Gold = NewGold, Cash = NewCash, Hearts = NewHearts, HeartFlag = 1 };
		u.Week = ThisWeek();
		Users.Add(u.GameID, u);
		ApplyPending();
		return u;
	}

	public void Delete(User u)
	{
		Users.Remove(u.GameID);
		foreach (ulong b in u.Buddies)
			if (Users.ContainsKey(b))
				Users[b].Buddies.Remove(u.GameID);
		Challenges.RemoveAll(c => c.FromGID == u.GameID || c.ToGID == u.GameID);
	}

	public User Find(ulong gid)
	{
		User u;
		return Users.TryGetValue(gid, out u) ? u : null;
	}

	public User FindLogin(string loginId)
	{
		return Users.Values.FirstOrDefault(u => u.LoginID == loginId);
	}

	public static void Link(User a, User b)
	{
		if (a == b) return;
		a.Buddies.Add(b.GameID);
		b.Buddies.Add(a.GameID);
	}

	public Message NewMessage(ulong fromGid, string fromNick, byte type, uint itemId, uint value)
	{
		return new Message { Idx = nextIdx_++, FromGID = fromGid, FromNick = fromNick, Type = type, ItemID = itemId, Value = value, SentAt = Now() };
	}

	public ulong NextIdx() { return nextIdx_++; }

	/// <summary>
	/// Brings a user up to now: seeds refilled, a new week (last week's score kept), a new day.
	/// </summary>
	public void Refresh(User u)
	{
		long now = Now();
		while (u.Hearts < HEART_MAX && u.NextHeartAt > 0 && now >= u.NextHeartAt)
		{
			u.Hearts++;
			u.NextHeartAt = u.Hearts < HEART_MAX ? u.NextHeartAt + HeartSeconds : 0;
		}
		if (u.Week != ThisWeek())
		{
			u.LastWeekScore = u.Week == ThisWeek() - 1 ? u.WeeklyScore : 0;
			u.WeeklyScore = 0;
			u.Week = ThisWeek();
		}
		if (u.StatDay != Today())
		{
			u.StatDay = Today();
			u.DayGames = u.DayWeights = u.DayCombo = u.DayFrogs = u.DayScore = 0;
			u.MissionPaid = false;
		}
	}

	public void UseHeart(User u)
	{
		if (u.Hearts == HEART_MAX)
			u.NextHeartAt = Now() + HeartSeconds;
		u.Hearts--;
	}

	public uint HeartWait(User u)
	{
		return u.Hearts < HEART_MAX && u.NextHeartAt > 0 ? (uint)Math.Max(0, u.NextHeartAt - Now()) : 0;
	}

	/// <summary>
	/// Gives a prize; returns nothing, the caller reads the balances.
	/// </summary>
	public void Give(User u, Reward r)
	{
		switch (r.Type)
		{
		case Reward.ITEM: AddItem(u, r.Value, r.Count); break;
		case Reward.CASH: u.Cash += r.Value; break;
		case Reward.GOLD: u.Gold += r.Value; break;
		case Reward.SEED: u.Hearts += r.Value; break;
		}
	}

	public static void AddItem(User u, uint id, uint count)
	{
		uint have;
		u.Items.TryGetValue(id, out have);
		u.Items[id] = have + count;
	}

	public Reward Draw() { return Draws[rnd_.Next(Draws.Count)]; }

	/// <summary>
	/// The player and the buddies, best weekly score first: the buddy list and friend ranks.
	/// </summary>
	public List<User> Circle(User u)
	{
		List<User> list = u.Buddies.Select(Find).Where(b => b != null).ToList();
		list.Add(u);
		return list.OrderByDescending(b => b.WeeklyScore).ThenBy(b => b.GameID).ToList();
	}

	/// <summary>
	/// Players with a best score, best first; nation 0 is everyone.
	/// </summary>
	public List<User> Ranked(uint nation)
	{
		return Users.Values.Where(x => x.MaxScore > 0 && (nation == 0 || x.Nation == nation))
			.OrderByDescending(x => x.MaxScore).ThenBy(x => x.GameID).ToList();
	}

	public ulong LevelExp(uint level)
	{
		ulong exp;
		if (levelExp_.TryGetValue(level, out exp))
			return exp;
		return levelExp_.Count > 0 ? ulong.MaxValue : (ulong)(level - 1) * (level - 1) * 100;
	}

	public uint LevelFor(ulong exp, uint current)
	{
		uint level = current;
		while (LevelExp(level + 1) <= exp)
			level++;
		return level;
	}

	/// <summary>
	/// Today's daily mission (Num, Goal), or null when MIS_TBL has none.
	/// </summary>
	public uint[] TodayMission()
	{
		return Missions.Count == 0 ? null : Missions[(int)(Today() % Missions.Count)];
	}

	public static uint MissionProgress(User u, uint num)
	{
		switch (num)
		{
		case 1: return u.DayGames;
		case 2: return u.DayWeights;
		case 3: return u.DayCombo;
		case 4: return u.DayFrogs;
		default: return u.DayScore;
		}
	}

	static string FindTables()
	{
		foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
			for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
			{
				string dir = Path.Combine(d.FullName, "Resources", "Table");
				if (Directory.Exists(dir))
					return dir;
			}
		return null;
	}

	/// <summary>
	/// Reads the leading number columns of the game's own tables (the first line is the header).
	/// </summary>
	void LoadTables(string dir)
	{
		if (dir == null)
			return;
		foreach (uint[] row in Rows(dir, "SHO_CAS_TBL", 8))
			Shop[row[0]] = row;
		foreach (uint[] row in Rows(dir, "USE_EXP_TBL", 2))
			levelExp_[row[0]] = row[1];
		Missions.AddRange(Rows(dir, "MIS_TBL", 2));
	}

	static IEnumerable<uint[]> Rows(string dir, string name, int cols)
	{
		string path = Path.Combine(dir, name + ".txt");
		if (!File.Exists(path))
			yield break;
		foreach (string line in File.ReadAllLines(path).Where(l => l.Trim().Length > 0).Skip(1))
		{
			string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			uint[] row = new uint[cols];
			for (int i = 0; i < cols; i++)
				row[i] = uint.Parse(f[i]);
			yield return row;
		}
	}
}
