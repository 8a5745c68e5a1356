// The game server stand-in's answers: one small handler per request Network.cs, UILoadMgr.cs,
// UIMenuMgr.Requests.cs and UIGameTutorial.cs send, replying with the (service, message) pair their handler
// is registered under. Error codes are those of the game's ERR_TBL.
using System;
using System.Collections.Generic;
using System.Linq;

public partial class GameServer
{
	const byte GAME_CODE = 3;
	const uint LOOPBACK = 0x7F000001;	// 127.0.0.1, most significant byte first
	const ushort ERR_PACKET = 2, ERR_SIGN_IN = 1001, ERR_ID_USED = 1002, ERR_NO_USER = 10001,
		ERR_NO_CASH = 10002, ERR_NO_GOLD = 10003, ERR_NO_SEED = 10004, ERR_NO_FRIEND_POINT = 10005,
		ERR_PLAYING = 10017, ERR_NOT_PLAYING = 10018, ERR_TUTORIAL_DONE = 10025, ERR_NO_FRIEND = 20001,
		ERR_SEED_WAIT = 20002, ERR_NO_MESSAGE = 20003, ERR_NO_CHALLENGE = 20005, ERR_CHALLENGE_OFF = 20006,
		ERR_NO_RANK = 21006, ERR_NO_ITEM = 30001, ERR_NOT_VERIFIED = 30002, ERR_MISSION = 30003, ERR_DONE_TODAY = 30004;
	static readonly byte[] Empty = new byte[0];

	/// <summary>
	/// Dispatches one request. A handler that refuses returns its error code, and the error goes
	/// out as an empty reply. A pair with no case gets no reply at all, not even an error.
	/// </summary>
	void Handle(Session s, st_PktHdr hdr, byte[] body)
	{
		SID sid = (SID)hdr.ucSvcId;
		MID mid = (MID)hdr.usMsgId;
		// Binds the session to a user only while it has none, so a later header with a different
		// game id does not rebind it.
		if (s.User == null && hdr.ullGameID != 0)
			s.User = world_.Find(hdr.ullGameID);
		if (Verbose)
			Console.WriteLine("{0} from {1}", Name(sid, mid), s.User == null ? "-" : s.User.LoginID);
		User u = s.User;
		// Only connect and duplicate check may run without a user; billing info and game server
		// requests still need one.
		bool signIn = sid == SID.GDMS && (mid == MID.GDMS_CONNECT_REQ || mid == MID.GDMS_DUPLICATE_CHECK_REQ);
		// A USER_INFO_REQ on the game port may name its user in the body.
		if (u == null && sid == SID.USER && mid == MID.USER_INFO_REQ && Read<USERInfoREQ>(body) != null)
			u = s.User = world_.FindLogin(Read<USERInfoREQ>(body).szLoginID);
		if (u == null && !signIn)
		{
			// Each reply is numbered one after its request.
			s.Send(sid, (MID)(hdr.usMsgId + 1), Empty, ERR_NO_USER);
			return;
		}
		if (u != null)
			world_.Refresh(u);

		ushort err;
		switch ((sid, mid))
		{
		case (SID.GDMS, MID.GDMS_CONNECT_REQ): err = Connect(s, Read<GDMSConnectREQ>(body)); break;
		case (SID.GDMS, MID.GDMS_DUPLICATE_CHECK_REQ): err = DuplicateCheck(s, Read<GDMSDuplicateCheckREQ>(body)); break;
		case (SID.GDMS, MID.GDMS_GOOGLE_BILLING_INFO_REQ): err = BillingInfo(s); break;
		case (SID.GDMS, MID.GDMS_GAME_SERVER_REQ): err = GameServerInfo(s); break;
		case (SID.GDMS, MID.GDMS_GOOGLE_BILLING_VERIFY_REQ): err = ERR_NOT_VERIFIED; break;	// no store signature can be checked here: every receipt is refused
		case (SID.MGMS, MID.MGMS_ALIVE_REQ): s.Send(SID.MGMS, MID.MGMS_ALIVE_RES, Empty, 0); err = 0; break;
		// The reply goes out before the session is closed.
		case (SID.MGMS, MID.MGMS_DISCONNECT_REQ): s.Send(SID.MGMS, MID.MGMS_DISCONNECT_RES, Empty, 0); s.Close(); err = 0; break;
		case (SID.USER, MID.USER_INFO_REQ): err = Info(s, u, Read<USERInfoREQ>(body)); break;
		case (SID.USER, MID.USER_ADDITIONAL_INFO_REQ): err = AdditionalInfo(s, u); break;
		case (SID.USER, MID.USER_NICKNAME_CHANGE_REQ): err = NicknameChange(s, u, Read<USERNicknameChangeREQ>(body)); break;
		// The reply goes out before the user is deleted. Clearing s.User makes every later request
		// except sign-in answer ERR_NO_USER.
		case (SID.USER, MID.USER_DELETE_REQ): s.Send(SID.USER, MID.USER_DELETE_RES, Empty, 0); world_.Delete(u); s.User = null; err = 0; break;
		case (SID.USER, MID.USER_GAME_START_REQ): err = GameStart(s, u, Read<USERGameStartREQ>(body)); break;
		case (SID.USER, MID.USER_GAME_STOP_REQ): err = GameStop(s, u, Read<USERGameStopREQ>(body)); break;
		case (SID.USER, MID.USER_ITEM_LIST_REQ): err = ItemList(s, u); break;
		case (SID.USER, MID.USER_ITEM_USE_REQ): err = ItemUse(s, u, body); break;
		case (SID.USER, MID.USER_FLAG_CHANGE_REQ): err = FlagChange(s, u, Read<USERFlagChangeREQ>(body)); break;
		case (SID.USER, MID.USER_BUDDY_INFO_REQ): err = BuddyInfo(s, Read<USERBuddyInfoREQ>(body)); break;
		case (SID.USER, MID.USER_TUTORIAL_GIFT_REQ): err = TutorialGift(s, u); break;
		case (SID.SHOP, MID.SHOP_CASH_BUY_REQ): err = ERR_NOT_VERIFIED; break;	// stars for money need a verified receipt
		case (SID.SHOP, MID.SHOP_CURRENCY_EXCHANGE_REQ): err = Exchange(s, u, Read<SHOPCurrencyExchangeREQ>(body)); break;
		case (SID.SHOP, MID.SHOP_ITEM_BUY_REQ): err = ItemBuy(s, u, body); break;
		case (SID.SHOP, MID.SHOP_GIFT_DRAW_REQ): err = GiftDraw(s, u); break;
		case (SID.SHOP, MID.SHOP_COUPON_INPUT_REQ): err = Coupon(s, u, Read<SHOPCouponInputREQ>(body)); break;
		case (SID.SHOP, MID.SHOP_DAILY_MISSION_REQ): err = DailyMission(s, u); break;
		case (SID.SHOP, MID.SHOP_DAILY_MISSION_PAY_REQ): err = DailyMissionPay(s, u); break;
		case (SID.SHOP, MID.SHOP_WEEKLY_ATTEND_REQ): err = WeeklyAttend(s, u); break;
		case (SID.MSNG, MID.MSNG_ANNOUNCE_REQ): err = Announce(s); break;
		case (SID.MSNG, MID.MSNG_REMAINTIME_REQ): s.Send(SID.MSNG, MID.MSNG_REMAINTIME_RES, Body(new MSNGRemainTimeRES()), 0); err = 0; break;
		case (SID.MSNG, MID.MSNG_MESSAGE_LIST_REQ): err = MessageList(s, u); break;
		case (SID.MSNG, MID.MSNG_BUDDY_LIST_REQ): err = BuddyList(s, u); break;
		case (SID.MSNG, MID.MSNG_CHALLENGE_LIST_REQ): err = ChallengeList(s, u); break;
		case (SID.MSNG, MID.MSNG_RANK_LIST_REQ): err = RankList(s, Read<MSNGRankListREQ>(body)); break;
		case (SID.MSNG, MID.MSNG_RANK_REQ): err = Rank(s, Read<MSNGRankREQ>(body)); break;
		case (SID.MSNG, MID.MSNG_MESSAGE_SEND_REQ): err = MessageSend(s, u, Read<MSNGMessageSendREQ>(body)); break;
		case (SID.MSNG, MID.MSNG_MESSAGE_CONFIRM_REQ): err = MessageConfirm(s, u, Read<MSNGMessageConfirmREQ>(body)); break;
		case (SID.MSNG, MID.MSNG_CHALLENGE_CANCEL_REQ): err = ChallengeCancel(s, u, Read<MSNGChallengeCancelREQ>(body)); break;
		case (SID.MSNG, MID.MSNG_CHALLENGE_RESULT_REQ): err = ChallengeResult(s, u, Read<MSNGChallengeResultREQ>(body)); break;
		case (SID.MSNG, MID.MSNG_CHALLENGE_COUNT_CHECK_REQ): err = ChallengeCountCheck(s, Read<MSNGChallengeCountCheckREQ>(body)); break;
		case (SID.MSNG, MID.MSNG_BUDDY_ADD_REQ): err = BuddyAdd(s, u, body); break;
		case (SID.MSNG, MID.MSNG_BUDDY_DELETE_REQ): err = BuddyDelete(s, u, body); break;
		// No reply is sent here, so the client gets nothing back for this request.
		default:
			if (Verbose)
				Console.WriteLine("  (no answer for {0})", Name(sid, mid));
			return;
		}
		// Every handler returns an error only before it has sent anything; returning one after a
		// Send would give the client two replies.
		if (err != 0)
			s.Send(sid, (MID)(hdr.usMsgId + 1), Empty, err);
	}

	// ---- GDMS ---------------------------------------------------------------------------

	ushort Connect(Session s, GDMSConnectREQ r)
	{
		if (r == null)
			return ERR_PACKET;
		ushort refused;
		// The refused list is checked first, so a refused id gets its stored code even when the
		// user exists or creation is asked.
		if (r.szLoginID != null && world_.Refused.TryGetValue(r.szLoginID, out refused))
			return refused;
		// "guest" is never looked up, so each guest connect with ucCreate set creates another
		// user, with a null login id passed to Create.
		bool guest = r.szLoginID == "guest";
		User u = guest ? null : world_.FindLogin(r.szLoginID);
		if (u == null)
		{
			// An unknown id is created only when ucCreate is non-zero and the id is not empty.
			if (r.ucCreate == 0 || string.IsNullOrEmpty(r.szLoginID))
				return ERR_SIGN_IN;
			u = world_.Create(guest ? null : r.szLoginID);
		}
		s.User = u;
		s.Send(SID.GDMS, MID.GDMS_CONNECT_RES, Body(new GDMSConnectRES { ullGameID = u.GameID, szLoginID = u.LoginID }), 0);
		return 0;
	}

	ushort DuplicateCheck(Session s, GDMSDuplicateCheckREQ r)
	{
		if (r == null)
			return ERR_PACKET;
		if (world_.FindLogin(r.szLoginID) != null)
			return ERR_ID_USED;
		s.Send(SID.GDMS, MID.GDMS_DUPLICATE_CHECK_RES, Empty, 0);
		return 0;
	}

	/// <summary>
	/// A product for every SHO_CAS_TBL row sold for money (Price_Cash), named item_ID.
	/// </summary>
	ushort BillingInfo(Session s)
	{
		// Column 7 is the money price and column 0 the item id: a row with id 5 and a money price
		// gives "item_5".
		List<GDMSGoogleBillingInfoRES.ProductID> prods = world_.Shop.Values.Where(row => row[7] > 0)
			.Select(row => new GDMSGoogleBillingInfoRES.ProductID { szGoogleProdID = "item_" + row[0] }).ToList();
		// uiProdCnt must equal the number of ProductID records ListBody appends after the header.
		GDMSGoogleBillingInfoRES res = new GDMSGoogleBillingInfoRES { ucGameCode = GAME_CODE, szGoogleLicenseKey = world_.LicenseKey, uiProdCnt = (uint)prods.Count };
		s.Send(SID.GDMS, MID.GDMS_GOOGLE_BILLING_INFO_RES, ListBody(res, prods), 0);
		return 0;
	}

	ushort GameServerInfo(Session s)
	{
		// The address is always loopback, so clients are sent to this same machine's GamePort.
		GDMSGameServerRES res = new GDMSGameServerRES { ucGameCode = GAME_CODE, uiServerIPAddr = LOOPBACK, usServerPort = (ushort)GamePort };
		s.Send(SID.GDMS, MID.GDMS_GAME_SERVER_RES, Body(res), 0);
		return 0;
	}

	// ---- USER ---------------------------------------------------------------------------

	ushort Info(Session s, User u, USERInfoREQ r)
	{
		// The nation code is overwritten only when the body parses, and then on every info
		// request.
		if (r != null)
			u.Nation = (ushort)r.uiNationCode;
		USERInfoRES res = new USERInfoRES
		{
			szNickName = u.Nick, szInGameNick = u.Nick, uiGold = u.Gold, uiCash = u.Cash, uiHeart = u.Hearts,
			uiNextHeartSec = world_.HeartWait(u), usHeartDuration = world_.HeartSeconds, uiFriendPnt = u.FriendPoint,
			uiLevel = u.Level, ullExp = u.Exp, ullWeeklyScore = u.WeeklyScore, uiWeeklyRank = (uint)world_.Circle(u).IndexOf(u) + 1,
			uiTrophy = u.Trophy, ucTutorial = u.Tutorial, ucAddSec = u.AddSec, ucGameStatus = (byte)(u.Playing == null ? 0 : 1),
			usNationCode = u.Nation,
		};
		s.Send(SID.USER, MID.USER_INFO_RES, Body(res), 0);
		// The weekly notice follows the info reply, at most once per ThisWeek value.
		if (u.NotifiedWeek != World.ThisWeek())
			WeeklyRank(s, u);
		return 0;
	}

	/// <summary>
	/// Last week's standing among the buddies, once a week.
	/// </summary>
	void WeeklyRank(Session s, User u)
	{
		// The week is marked before the notice is built, so a failure below does not repeat it.
		u.NotifiedWeek = World.ThisWeek();
		// Ties on last week's score are broken by GameID, so the rank is stable between calls.
		List<User> circle = world_.Circle(u).OrderByDescending(b => b.LastWeekScore).ThenBy(b => b.GameID).ToList();
		int rank = circle.IndexOf(u) + 1;
		// Only the first WeeklyPlaces.Length places are tallied; AdditionalInfo and BuddyInfo read
		// five of them.
		if (rank <= u.WeeklyPlaces.Length)
			u.WeeklyPlaces[rank - 1]++;
		List<MSNGWeeklyRankNotify.Buddy> top = circle.Take(5).Select(b => new MSNGWeeklyRankNotify.Buddy
			{ ullGameID = b.GameID, szNickName = b.Nick, ucLevel = (byte)b.Level, uiLastScore = b.LastWeekScore }).ToList();
		MSNGWeeklyRankNotify hdr = new MSNGWeeklyRankNotify
		{
			usMyRank = (ushort)rank, usDefeatCount = (ushort)circle.Count(b => b.LastWeekScore < u.LastWeekScore),
			uiMyScore = u.LastWeekScore, uiChallengeWin = u.ChallengeWins, uiCount = (uint)top.Count,
		};
		s.Send(SID.MSNG, MID.MSNG_WEEKLY_RANK_NOTIFY, ListBody(hdr, top), 0);
	}

	ushort AdditionalInfo(Session s, User u)
	{
		USERAdditionalInfoRES res = new USERAdditionalInfoRES
		{
			ullMaxScore = u.MaxScore, ullEarnedGold = u.EarnedGold, tTotalPlay = u.TotalPlay, uiPlayCnt = u.PlayCount,
			uiCombo = u.BestCombo, uiWeekly1st = u.WeeklyPlaces[0], uiWeekly2nd = u.WeeklyPlaces[1], uiWeekly3rd = u.WeeklyPlaces[2],
			uiWeekly4th = u.WeeklyPlaces[3], uiWeekly5th = u.WeeklyPlaces[4], usWinRewardGold = world_.WinGold,
			usWinRewardTrophy = world_.WinTrophy, usLoseRewardGold = world_.LoseGold, ucImgFlag = u.ImgFlag,
		};
		s.Send(SID.USER, MID.USER_ADDITIONAL_INFO_RES, Body(res), 0);
		return 0;
	}

	ushort NicknameChange(Session s, User u, USERNicknameChangeREQ r)
	{
		if (r == null)
			return ERR_PACKET;
		// A null nickname is stored as the empty string.
		u.Nick = r.szNickName ?? string.Empty;
		s.Send(SID.USER, MID.USER_NICKNAME_CHANGE_RES, Body(new USERNicknameChangeRES { szNickName = u.Nick }), 0);
		return 0;
	}

	/// <summary>
	/// A game costs a seed, except when answering a challenge (type 2).
	/// </summary>
	ushort GameStart(Session s, User u, USERGameStartREQ r)
	{
		if (r == null)
			return ERR_PACKET;
		// Only one game at a time; GameStop clears Playing.
		if (u.Playing != null)
			return ERR_PLAYING;
		if (r.ucGameType == 2)
		{
			// An answer needs an open, unanswered challenge addressed to this user under that
			// message index.
			if (!world_.Challenges.Any(c => c.Idx == r.ullMsgIdx && c.ToGID == u.GameID && !c.Answered))
				return ERR_NO_CHALLENGE;
		}
		else
		{
			// Every type other than 2, including solo (0), spends a seed.
			if (u.Hearts == 0)
				return ERR_NO_SEED;
			world_.UseHeart(u);
		}
		// Kept so GameStop knows the type, opponent and message index.
		u.Playing = r;
		s.Send(SID.USER, MID.USER_GAME_START_RES, Body(new USERGameStartRES { uiGoldValue = world_.GoldUnit, uiSilverValue = world_.SilverUnit }), 0);
		return 0;
	}

	/// <summary>
	/// Records the game: the score plus Level percent, coins into gold, experience and level-ups
	/// (a level-up bonus notify goes first); a challenge game (type 1) challenges the opponent, an
	/// answer (type 2) settles the challenge.
	/// </summary>
	ushort GameStop(Session s, User u, USERGameStopREQ r)
	{
		if (r == null)
			return ERR_PACKET;
		USERGameStartREQ game = u.Playing;
		if (game == null)
			return ERR_NOT_PLAYING;
		// Cleared first, so a repeated stop answers ERR_NOT_PLAYING.
		u.Playing = null;

		// Integer arithmetic in uint: score 1000 at level 15 gives 1000 + 15000 / 100 = 1150.
		uint final = r.uiGetScore + r.uiGetScore * u.Level / 100;
		// Three gold and five silver coins at units 100 and 10 give 350 gold.
		uint gold = r.usGetGold * world_.GoldUnit + r.usGetSilver * world_.SilverUnit;
		uint exp = r.uiExp;
		if (u.Boosts.Contains(10007)) gold *= 2;
		if (u.Boosts.Contains(10006)) exp *= 2;
		// All boosts end with this game, whether or not they applied.
		u.Boosts.Clear();
		USERGameStopRES res = new USERGameStopRES
		{
			ucGameType = game.ucGameType, uiGetScore = r.uiGetScore, uiFinalScore = final, uiLevelScore = u.Level,
			uiFinalGold = gold, uiExp = exp, uiCombo = r.uiCombo, szReqNick = game.szReqNickName,
		};

		uint oldLevel = u.Level;
		u.Gold += gold;
		u.EarnedGold += gold;
		u.Exp += exp;
		// oldLevel was taken before the experience was added, so several levels can be gained at
		// once.
		u.Level = world_.LevelFor(u.Exp, u.Level);
		if (u.Level > oldLevel)
		{
			res.uiUpLevel = u.Level;
			// Paid per level gained: two levels at LevelUpCash 5 give 10 cash.
			res.uiUpBonusCash = (u.Level - oldLevel) * world_.LevelUpCash;
			u.Cash += res.uiUpBonusCash;
		}
		u.PlayCount++;
		u.TotalPlay += r.uiLapTime;
		u.BestCombo = Math.Max(u.BestCombo, r.uiCombo);
		u.Frogs += r.uiFrog;
		u.Chicks += r.uiChick;
		u.RandBoxes += r.uiRandBox;
		u.LastGameScore = final;
		u.WeeklyScore = Math.Max(u.WeeklyScore, final);
		u.MaxScore = Math.Max(u.MaxScore, final);
		if (!string.IsNullOrEmpty(r.szImgUrl))
			u.ImgUrl = r.szImgUrl;
		u.DayGames++;
		// A null szWeightUse counts as zero.
		u.DayWeights += (uint)(r.szWeightUse ?? Empty).Sum(b => b);
		u.DayCombo = Math.Max(u.DayCombo, r.uiCombo);
		u.DayFrogs += r.uiFrog;
		u.DayScore = Math.Max(u.DayScore, final);

		if (game.ucGameType == 2)
		{
			// If the challenger no longer exists, the challenge stays unanswered and nothing is
			// paid.
			Challenge c = world_.Challenges.FirstOrDefault(x => x.Idx == game.ullMsgIdx && x.ToGID == u.GameID && !x.Answered);
			User from = c == null ? null : world_.Find(c.FromGID);
			if (from != null)
			{
				c.ToScore = final;
				c.Answered = true;
				// Strictly higher wins. A tie loses here and also loses in ChallengeResult, so
				// both sides get LoseGold.
				bool win = final > c.FromScore;
				res.uiResult = win ? 1u : 0u;
				res.uiReqScore = c.FromScore;
				res.uiReqLevel = from.Level;
				res.szReqNick = from.Nick;
				res.uiChallengeGold = win ? world_.WinGold : world_.LoseGold;
				res.uiGetTrophy = win ? world_.WinTrophy : 0u;
				u.Gold += res.uiChallengeGold;
				u.Trophy += res.uiGetTrophy;
				if (win) u.ChallengeWins++;
			}
		}
		else if (game.ucGameType != 0)
		{
			User to = world_.Find(game.ullReqGameID);
			if (to != null)
			{
				world_.Challenges.Add(new Challenge { Idx = world_.NextIdx(), FromGID = u.GameID, ToGID = to.GameID, FromScore = final });
				res.uiReqLevel = to.Level;
				res.szReqNick = to.Nick;
			}
		}

		// The level-up notify must precede the stop reply.
		if (res.uiUpLevel != 0)
			s.Send(SID.SHOP, MID.SHOP_LEVELUP_BONUS_NOTIFY, Body(new SHOPLevelUpBonusNOTI()), 0);
		s.Send(SID.USER, MID.USER_GAME_STOP_RES, Body(res), 0);
		return 0;
	}

	ushort ItemList(Session s, User u)
	{
		List<USERItemListRES.Item> items = u.Items.Select(kv => new USERItemListRES.Item { uiItemID = kv.Key, uiRemainCnt = kv.Value }).ToList();
		s.Send(SID.USER, MID.USER_ITEM_LIST_RES, ListBody(new USERItemListRES { uiItemCnt = (uint)items.Count }, items), 0);
		return 0;
	}

	/// <summary>
	/// Owned items are spent; double exp / gold count for the next game either way.
	/// </summary>
	ushort ItemUse(Session s, User u, byte[] body)
	{
		USERItemUseREQ r = Read<USERItemUseREQ>(body);
		if (r == null)
			return ERR_PACKET;
		// The record count comes from the header's uiItemCnt.
		foreach (USERItemUseREQ.Item item in ReadList<USERItemUseREQ, USERItemUseREQ.Item>(body, r.uiItemCnt))
		{
			uint have;
			if (u.Items.TryGetValue(item.uiItemID, out have))
			{
				// Using more than is held removes the entry without an error. Unowned items are
				// skipped, yet boosts below are still added.
				if (have > item.uiItemValue) u.Items[item.uiItemID] = have - item.uiItemValue;
				else u.Items.Remove(item.uiItemID);
			}
			if (item.uiItemID == 10006 || item.uiItemID == 10007)
				u.Boosts.Add(item.uiItemID);
		}
		s.Send(SID.USER, MID.USER_ITEM_USE_RES, Body(new USERItemUseRES()), 0);
		return 0;
	}

	ushort FlagChange(Session s, User u, USERFlagChangeREQ r)
	{
		if (r == null)
			return ERR_PACKET;
		switch (r.ucFlagType)
		{
		case 1: u.HeartFlag = r.ucFlagValue; break;
		case 2: u.KakaoFlag = r.ucFlagValue; break;
		case 3: u.ChallengeFlag = r.ucFlagValue; break;
		case 4: u.ImgFlag = r.ucFlagValue; break;
		// An unknown flag type changes nothing.
		default: return ERR_PACKET;
		}
		s.Send(SID.USER, MID.USER_FLAG_CHANGE_RES, Body(new USERFlagChangeRES { ucFlagType = r.ucFlagType, ucFlagValue = r.ucFlagValue }), 0);
		return 0;
	}

	ushort BuddyInfo(Session s, USERBuddyInfoREQ r)
	{
		// Any user may be looked up, not only buddies.
		User b = r == null ? null : world_.Find(r.ullGameID);
		if (b == null)
			return ERR_NO_FRIEND;
		USERBuddyInfoRES res = new USERBuddyInfoRES
		{
			ullGameID = b.GameID, szNickName = b.Nick, uiLevel = b.Level, ullMaxScore = b.MaxScore, uiLastGameScore = b.LastGameScore,
			uiCombo = b.BestCombo, uiFrog = b.Frogs, uiChick = b.Chicks, uiRandBox = b.RandBoxes, uiWeekly1st = b.WeeklyPlaces[0],
			uiWeekly2nd = b.WeeklyPlaces[1], uiWeekly3rd = b.WeeklyPlaces[2], uiWeekly4th = b.WeeklyPlaces[3], uiWeekly5th = b.WeeklyPlaces[4],
		};
		s.Send(SID.USER, MID.USER_BUDDY_INFO_RES, Body(res), 0);
		return 0;
	}

	ushort TutorialGift(Session s, User u)
	{
		// A non-zero Tutorial means the gift was already given.
		if (u.Tutorial != 0)
			return ERR_TUTORIAL_DONE;
		foreach (Reward r in world_.TutorialGift)
			world_.Give(u, r);
		u.Tutorial = 1;
		s.Send(SID.USER, MID.USER_TUTORIAL_GIFT_RES, Empty, 0);
		return 0;
	}

	// ---- SHOP ---------------------------------------------------------------------------

	ushort Exchange(Session s, User u, SHOPCurrencyExchangeREQ r)
	{
		if (r == null)
			return ERR_PACKET;
		// Cash is the only balance checked; gold and seeds are added as the request names them.
		if (u.Cash < r.uiSpentCash)
			return ERR_NO_CASH;
		u.Cash -= r.uiSpentCash;
		u.Gold += r.uiBuyGold;
		u.Hearts += r.uiBuySeed;
		s.Send(SID.SHOP, MID.SHOP_CURRENCY_EXCHANGE_RES, Body(new SHOPCurrencyExchangeRES { uiCash = u.Cash, uiGold = u.Gold, uiSeed = u.Hearts }), 0);
		return 0;
	}

	/// <summary>
	/// Items for the next game, paid at the prices sent. Hammers (10000, 10001 = three) are kept;
	/// 20000 raises the bonus seconds; double exp / gold count for the next game.
	/// </summary>
	ushort ItemBuy(Session s, User u, byte[] body)
	{
		SHOPItemBuyREQ r = Read<SHOPItemBuyREQ>(body);
		if (r == null)
			return ERR_PACKET;
		List<SHOPItemBuyREQ.Item> items = ReadList<SHOPItemBuyREQ, SHOPItemBuyREQ.Item>(body, r.uiItemCnt);
		// Summed in long, so many uint prices cannot wrap before the balance comparison.
		long cash = items.Sum(i => (long)i.uiSpentCash), gold = items.Sum(i => (long)i.uiSpentGold);
		// Both totals are checked before either is taken, so a refusal changes nothing.
		if (u.Cash < cash)
			return ERR_NO_CASH;
		if (u.Gold < gold)
			return ERR_NO_GOLD;
		u.Cash -= (uint)cash;
		u.Gold -= (uint)gold;
		foreach (SHOPItemBuyREQ.Item item in items)
		{
			if (item.uiItemID == 10000 || item.uiItemID == 10001)
				World.AddItem(u, 10000, item.uiItemValue * (item.uiItemID == 10001 ? 3u : 1u));
			else if (item.uiItemID == 20000)
				u.AddSec = (byte)Math.Min(20, u.AddSec + 1);
			else if (item.uiItemID == 10006 || item.uiItemID == 10007)
				u.Boosts.Add(item.uiItemID);
		}
		s.Send(SID.SHOP, MID.SHOP_ITEM_BUY_RES, Body(new SHOPItemBuyRES { uiCash = u.Cash, uiGold = u.Gold }), 0);
		return 0;
	}

	/// <summary>
	/// 100 friend points draw one prize of the seed's draw list.
	/// </summary>
	ushort GiftDraw(Session s, User u)
	{
		// An empty draw list also answers ERR_NO_FRIEND_POINT; points are taken only after both
		// checks pass.
		if (u.FriendPoint < 100 || world_.Draws.Count == 0)
			return ERR_NO_FRIEND_POINT;
		u.FriendPoint -= 100;
		Reward prize = world_.Draw();
		world_.Give(u, prize);
		SHOPGiftDrawRES res = new SHOPGiftDrawRES { uiGold = u.Gold, uiFriendPnt = u.FriendPoint };
		// Only item and gold prizes fill the reply fields; other types are still given but show as
		// zeros.
		if (prize.Type == Reward.ITEM) { res.uiItemID = prize.Value; res.uiItemCnt = prize.Count; }
		else if (prize.Type == Reward.GOLD) res.uiAddGold = prize.Value;
		s.Send(SID.SHOP, MID.SHOP_GIFT_DRAW_RES, Body(res), 0);
		return 0;
	}

	/// <summary>
	/// A coupon of the seed file puts its seed or gift in the inbox, from the coupon sender (2), once.
	/// </summary>
	ushort Coupon(Session s, User u, SHOPCouponInputREQ r)
	{
		string[] c;
		// Add runs last, so an unknown code is not recorded, and a second use of a known one
		// answers ERR_NO_ITEM.
		if (r == null || r.szCouponID == null || !world_.Coupons.TryGetValue(r.szCouponID, out c) || !u.CouponsUsed.Add(r.szCouponID))
			return ERR_NO_ITEM;
		// A gift row holds the item id at [1] and the count at [2]. Any other row becomes a seed
		// message of value 1.
		bool gift = c[0] == "gift";
		u.Inbox.Add(world_.NewMessage(World.COUPON_SENDER, "Coupon", gift ? (byte)2 : (byte)1, gift ? uint.Parse(c[1]) : 0, gift ? uint.Parse(c[2]) : 1));
		s.Send(SID.SHOP, MID.SHOP_COUPON_INPUT_RES, Empty, 0);
		return 0;
	}

	/// <summary>
	/// Today's MIS_TBL mission and the progress counted from today's games; none once paid.
	/// </summary>
	ushort DailyMission(Session s, User u)
	{
		uint[] m = world_.TodayMission();
		SHOPDailyMissionRES res = new SHOPDailyMissionRES();
		// Zeros in the reply mean no mission, which is also sent once today's reward is paid.
		if (m != null && !u.MissionPaid)
		{
			res.uiDQNum = m[0];
			res.uiDQCnt = World.MissionProgress(u, m[0]);
		}
		s.Send(SID.SHOP, MID.SHOP_DAILY_MISSION_RES, Body(res), 0);
		return 0;
	}

	ushort DailyMissionPay(Session s, User u)
	{
		uint[] m = world_.TodayMission();
		// The paid check comes first, so a paid user gets ERR_DONE_TODAY even without a mission.
		if (u.MissionPaid)
			return ERR_DONE_TODAY;
		// m[1] is the target count: with target 3, two counted games answer ERR_MISSION.
		if (m == null || World.MissionProgress(u, m[0]) < m[1])
			return ERR_MISSION;
		u.MissionPaid = true;
		u.Cash += world_.MissionCash;
		u.Gold += world_.MissionGold;
		SHOPDailyMissionPayRES res = new SHOPDailyMissionPayRES { uiEarnCash = world_.MissionCash, uiEarnGold = world_.MissionGold, uiOwnCash = u.Cash, uiOwnGold = u.Gold };
		s.Send(SID.SHOP, MID.SHOP_DAILY_MISSION_PAY_RES, Body(res), 0);
		return 0;
	}

	/// <summary>
	/// Once a day: the next day of the seven-day board and its reward.
	/// </summary>
	ushort WeeklyAttend(Session s, User u)
	{
		if (u.AttendDay == World.Today())
			return ERR_DONE_TODAY;
		u.AttendDay = World.Today();
		// Cycles 1 to 7: 0 gives 1 and 7 gives 1 again. Attend entries 1 to 7 are read, and all
		// entries are sent.
		u.AttendCnt = u.AttendCnt % 7 + 1;
		Reward today = world_.Attend[u.AttendCnt];
		world_.Give(u, today);
		SHOPWeeklyAttendRES res = new SHOPWeeklyAttendRES
		{
			uiAttendCnt = u.AttendCnt, uiGold = u.Gold, uiCash = u.Cash,
			uiRewardType = world_.Attend.Select(a => a.Type).ToArray(),
			uiRewardValue = world_.Attend.Select(a => a.Value).ToArray(),
			uiRewardCount = world_.Attend.Select(a => a.Count).ToArray(),
		};
		if (today.Type == Reward.ITEM) { res.uiItemID = today.Value; res.uiItemCnt = today.Count; }
		else if (today.Type == Reward.GOLD) res.uiAddGold = today.Value;
		else if (today.Type == Reward.CASH) res.uiAddCash = today.Value;
		s.Send(SID.SHOP, MID.SHOP_WEEKLY_ATTEND_RES, Body(res), 0);
		return 0;
	}

	// ---- MSNG ---------------------------------------------------------------------------

	ushort Announce(Session s)
	{
		List<MSNGAnnounceRES.Message> list = world_.Announces.Select(url => new MSNGAnnounceRES.Message { szURL = url }).ToList();
		s.Send(SID.MSNG, MID.MSNG_ANNOUNCE_RES, ListBody(new MSNGAnnounceRES { uiCount = (uint)list.Count }, list), 0);
		return 0;
	}

	ushort MessageList(Session s, User u)
	{
		List<MSNGMessageListRES.Message> all = u.Inbox.Select(m => new MSNGMessageListRES.Message
		{
			ullMsgIdx = m.Idx, ullReqFriendGID = m.FromGID, szReqNickName = m.FromNick, ucMsgType = m.Type,
			uiItemID = m.ItemID, uiValue = m.Value, tSendTime = m.SentAt,
		}).ToList();
		SendPages(s, SID.MSNG, MID.MSNG_MESSAGE_LIST_RES, all,
			(page, pages) => ListBody(new MSNGMessageListRES { uiCount = (uint)page.Count, usTotPage = pages }, page));
		return 0;
	}

	/// <summary>
	/// The player and the buddies, best weekly score first; tLastHeartTime is the wait before
	/// the next seed may go to that buddy.
	/// </summary>
	ushort BuddyList(Session s, User u)
	{
		long now = World.Now();
		List<MSNGBuddyListRES.Buddy> all = world_.Circle(u).Select(b =>
		{
			long sent;
			// Sent at 1000 with a 3600 s wait, at 2000 the wait is 2600. It never goes below 0,
			// and is 0 for a buddy never sent a seed.
			long wait = u.SeedSentAt.TryGetValue(b.GameID, out sent) ? Math.Max(0, sent + world_.SeedWaitSeconds - now) : 0;
			ulong lid;
			// A login id that is not a number, such as null, sends 0.
			ulong.TryParse(b.LoginID, out lid);
			return new MSNGBuddyListRES.Buddy
			{
				ullFriendGID = b.GameID, ullLoginID = lid, szFriendNick = b.Nick, ucLevel = (byte)b.Level, uiCurScore = b.WeeklyScore,
				uiLastGameScore = b.LastGameScore, uiTrophy = b.Trophy, ucHeartFlag = b.HeartFlag, ucKakaoFlag = b.KakaoFlag,
				ucChallengeFlag = b.ChallengeFlag, tLastHeartTime = wait,
			};
		}).ToList();
		SendPages(s, SID.MSNG, MID.MSNG_BUDDY_LIST_RES, all,
			(page, pages) => ListBody(new MSNGBuddyListRES { uiCount = (uint)page.Count, usTotPage = pages }, page));
		return 0;
	}

	/// <summary>
	/// Challenges sent and waiting (1), received and open (2), answered with the result ready (3).
	/// </summary>
	ushort ChallengeList(Session s, User u)
	{
		List<MSNGChallengeListRES.Challenge> all = new List<MSNGChallengeListRES.Challenge>();
		foreach (Challenge c in world_.Challenges)
		{
			bool mine = c.FromGID == u.GameID;
			// Received challenges show only while unanswered; sent ones show before and after the
			// answer.
			if (!mine && (c.ToGID != u.GameID || c.Answered))
				continue;
			User other = world_.Find(mine ? c.ToGID : c.FromGID);
			// Challenges whose other player is gone are skipped but kept.
			if (other == null)
				continue;
			all.Add(new MSNGChallengeListRES.Challenge
			{
				ullMsgIdx = c.Idx, ullReqGameID = other.GameID, szReqNickName = other.Nick, uiReqLevel = other.Level,
				uiMsgType = !mine ? 2u : c.Answered ? 3u : 1u,
			});
		}
		SendPages(s, SID.MSNG, MID.MSNG_CHALLENGE_LIST_RES, all,
			(page, pages) => ListBody(new MSNGChallengeListRES { uiCount = (uint)page.Count, usTotPage = pages }, page));
		return 0;
	}

	/// <summary>
	/// Up to ten players by best score from uiStartPos (0-based).
	/// </summary>
	ushort RankList(Session s, MSNGRankListREQ r)
	{
		if (r == null)
			return ERR_PACKET;
		// Nation 0 is the world list, as Rank uses it.
		List<User> ranked = world_.Ranked(r.uiNationCode);
		List<MSNGRankListRES.User> page = ranked.Skip((int)r.uiStartPos).Take(10).Select((x, i) => new MSNGRankListRES.User
		{
			usRank = (ushort)(r.uiStartPos + i + 1), ullGameID = x.GameID, szNickName = x.Nick, uiLevel = x.Level,
			uiCurScore = (uint)x.MaxScore, uiTrophy = x.Trophy, ucChallengeFlag = x.ChallengeFlag, uiImgFlag = x.ImgFlag, szImgUrl = x.ImgUrl,
		}).ToList();
		MSNGRankListRES hdr = new MSNGRankListRES { uiCount = (uint)page.Count, usNationCode = (ushort)r.uiNationCode };
		s.Send(SID.MSNG, MID.MSNG_RANK_LIST_RES, ListBody(hdr, page), 0);
		return 0;
	}

	ushort Rank(Session s, MSNGRankREQ r)
	{
		User x = r == null ? null : world_.Find(r.ullGameID);
		// A player with no score has no rank.
		if (x == null || x.MaxScore == 0)
			return ERR_NO_RANK;
		MSNGRankRES res = new MSNGRankRES
		{
			uiWorldScoreRank = (uint)world_.Ranked(0).IndexOf(x) + 1,
			uiNationalScoreRank = (uint)world_.Ranked(x.Nation).IndexOf(x) + 1, ullRankingScore = x.MaxScore,
		};
		s.Send(SID.MSNG, MID.MSNG_RANK_RES, Body(res), 0);
		return 0;
	}

	/// <summary>
	/// A seed (1) to a buddy earns friend points, once per wait; a gift (2) costs its SHO_CAS_TBL
	/// star price (one paid in money is refused, as no receipt is verified); both land in the receiver's inbox. An
	/// invite (6) is always followed by the invite reward notify.
	/// </summary>
	ushort MessageSend(Session s, User u, MSNGMessageSendREQ r)
	{
		if (r == null)
			return ERR_PACKET;
		// An invite needs no target and rewards the sender every time. The send reply goes before
		// the reward notify.
		if (r.ucMsgType == 6)
		{
			s.Send(SID.MSNG, MID.MSNG_MESSAGE_SEND_RES, Body(new MSNGMessageSendRES()), 0);
			u.Gold += world_.InviteGold;
			u.Hearts += world_.InviteHearts;
			SHOPCashInfoUpdateRES reward = new SHOPCashInfoUpdateRES { uiEarnGold = world_.InviteGold, uiEarnHeart = world_.InviteHearts, uiGold = u.Gold, uiHeart = u.Hearts };
			s.Send(SID.SHOP, MID.SHOP_CASH_INFO_UPDATE_RES, Body(reward), 0);
			return 0;
		}
		User to = world_.Find(r.ullTargetGID);
		// Unknown targets and the sender alone are refused.
		if (to == null || to == u)
			return ERR_NO_FRIEND;
		MSNGMessageSendRES res = new MSNGMessageSendRES();
		if (r.ucMsgType == 1)
		{
			long sent;
			if (!u.Buddies.Contains(to.GameID))
				return ERR_NO_FRIEND;
			// && binds tighter than ||: a receiver with HeartFlag 0 always refuses, otherwise only
			// an earlier send still inside the wait refuses.
			if (to.HeartFlag == 0 || u.SeedSentAt.TryGetValue(to.GameID, out sent) && World.Now() < sent + world_.SeedWaitSeconds)
				return ERR_SEED_WAIT;
			u.SeedSentAt[to.GameID] = World.Now();
			to.Inbox.Add(world_.NewMessage(u.GameID, u.Nick, 1, 0, 1));
			u.FriendPoint += world_.SeedFriendPoint;
			res.usRemainTime = world_.SeedWaitSeconds;
			s.Send(SID.MSNG, MID.MSNG_MESSAGE_SEND_RES, Body(res), 0);
			s.Send(SID.SHOP, MID.SHOP_FRIEND_POINT_NOTIFY, Body(new SHOPFriendPointNOTIFY { uiFriendPnt = u.FriendPoint }), 0);
			return 0;
		}
		if (r.ucMsgType != 2)
			return ERR_PACKET;
		// A count of 0 counts as one.
		uint count = Math.Max(1, r.uiValue);
		if (r.uiCharge > 0)
			return ERR_NOT_VERIFIED;
		uint[] shop;
		// Column 6 is the star price: price 30 times 3 is 90. An item not in the table costs 0.
		uint price = world_.Shop.TryGetValue(r.uiItemID, out shop) ? shop[6] * count : 0;
		if (u.Cash < price)
			return ERR_NO_CASH;
		u.Cash -= price;
		to.Inbox.Add(world_.NewMessage(u.GameID, u.Nick, 2, r.uiItemID, count));
		s.Send(SID.MSNG, MID.MSNG_MESSAGE_SEND_RES, Body(res), 0);
		return 0;
	}

	/// <summary>
	/// Takes a message out of the inbox: a seed gives a seed, a gift what its SHO_CAS_TBL row sells.
	/// </summary>
	ushort MessageConfirm(Session s, User u, MSNGMessageConfirmREQ r)
	{
		Message m = r == null ? null : u.Inbox.FirstOrDefault(x => x.Idx == r.ullMsgIdx);
		if (m == null)
			return ERR_NO_MESSAGE;
		u.Inbox.Remove(m);
		uint value = 0;
		// A decline (flag 0) still removes the message, gives nothing and reports value 0.
		if (r.ucYorNFlag != 0)
		{
			// A seed message, or a gift whose item the table lacks, gives seeds.
			Reward got = new Reward { Type = Reward.SEED, Value = m.Value };
			uint[] shop;
			// Column 1 picks the kind: 4 cash from column 2, 3 gold from column 3, otherwise seeds
			// from column 4, each times the message count. Two gifts of a gold row worth 500 give
			// 1000 gold.
			if (m.Type == 2 && world_.Shop.TryGetValue(m.ItemID, out shop))
				got = shop[1] == 4 ? new Reward { Type = Reward.CASH, Value = shop[2] * m.Value }
					: shop[1] == 3 ? new Reward { Type = Reward.GOLD, Value = shop[3] * m.Value }
					: new Reward { Type = Reward.SEED, Value = shop[4] * m.Value };
			world_.Give(u, got);
			value = got.Value;
		}
		s.Send(SID.MSNG, MID.MSNG_MESSAGE_CONFIRM_RES, Body(new MSNGMessageConfirmRES { szReqNickName = m.FromNick, uiValue = value }), 0);
		return 0;
	}

	ushort ChallengeCancel(Session s, User u, MSNGChallengeCancelREQ r)
	{
		// Either side may cancel, answered or not, and nothing is paid.
		Challenge c = r == null ? null : world_.Challenges.FirstOrDefault(x => x.Idx == r.ullMsgIdx && (x.FromGID == u.GameID || x.ToGID == u.GameID));
		if (c == null)
			return ERR_NO_CHALLENGE;
		world_.Challenges.Remove(c);
		s.Send(SID.MSNG, MID.MSNG_CHALLENGE_CANCEL_RES, Body(new MSNGChallengeCancelRES { ullMsgIdx = c.Idx }), 0);
		return 0;
	}

	/// <summary>
	/// The challenger reads an answered challenge: won when the answer scored lower.
	/// </summary>
	ushort ChallengeResult(Session s, User u, MSNGChallengeResultREQ r)
	{
		Challenge c = r == null ? null : world_.Challenges.FirstOrDefault(x => x.Idx == r.ullMsgIdx && x.FromGID == u.GameID && x.Answered);
		if (c == null)
			return ERR_NO_CHALLENGE;
		// Removed before paying, so each result is paid once.
		world_.Challenges.Remove(c);
		User to = world_.Find(c.ToGID);
		// The challenger wins only with a strictly higher score.
		bool win = c.FromScore > c.ToScore;
		MSNGChallengeResultRES res = new MSNGChallengeResultRES
		{
			ullReqGameID = c.ToGID, szReqNickName = to == null ? string.Empty : to.Nick, uiReqLevel = to == null ? 0 : to.Level,
			uiReqScore = c.ToScore, uiMyScore = c.FromScore, uiResult = win ? 1u : 0u,
			uiGetGold = win ? world_.WinGold : world_.LoseGold, uiGetTrophy = win ? world_.WinTrophy : 0u,
		};
		u.Gold += res.uiGetGold;
		u.Trophy += res.uiGetTrophy;
		if (win) u.ChallengeWins++;
		s.Send(SID.MSNG, MID.MSNG_CHALLENGE_RESULT_RES, Body(res), 0);
		return 0;
	}

	ushort ChallengeCountCheck(Session s, MSNGChallengeCountCheckREQ r)
	{
		User to = r == null ? null : world_.Find(r.ullReqGameID);
		if (to == null)
			return ERR_NO_FRIEND;
		// Only the opponent's challenge flag is checked.
		if (to.ChallengeFlag == 0)
			return ERR_CHALLENGE_OFF;
		s.Send(SID.MSNG, MID.MSNG_CHALLENGE_COUNT_CHECK_RES, Body(new MSNGChallengeCountCheckRES()), 0);
		return 0;
	}

	/// <summary>
	/// Makes the players with these (Kakao) login ids buddies, both ways.
	/// </summary>
	ushort BuddyAdd(Session s, User u, byte[] body)
	{
		MSNGBuddyAddREQ r = Read<MSNGBuddyAddREQ>(body);
		if (r == null)
			return ERR_PACKET;
		foreach (MSNGBuddyAddREQ.User x in ReadList<MSNGBuddyAddREQ, MSNGBuddyAddREQ.User>(body, r.uiCount))
		{
			// Login ids arrive as numbers and are matched by their decimal text; unknown ones are
			// skipped.
			User b = world_.FindLogin(x.ullLoginID.ToString());
			if (b != null)
				World.Link(u, b);
		}
		s.Send(SID.MSNG, MID.MSNG_BUDDY_ADD_RES, Empty, 0);
		return 0;
	}

	ushort BuddyDelete(Session s, User u, byte[] body)
	{
		MSNGBuddyDeleteREQ r = Read<MSNGBuddyDeleteREQ>(body);
		if (r == null)
			return ERR_PACKET;
		foreach (MSNGBuddyDeleteREQ.User x in ReadList<MSNGBuddyDeleteREQ, MSNGBuddyDeleteREQ.User>(body, r.uiCount))
		{
			// Both sides are unlinked. Ids that are not buddies are ignored, and a missing user is
			// removed only from this list.
			u.Buddies.Remove(x.ullGameID);
			User b = world_.Find(x.ullGameID);
			if (b != null)
				b.Buddies.Remove(u.GameID);
		}
		s.Send(SID.MSNG, MID.MSNG_BUDDY_DELETE_RES, Empty, 0);
		return 0;
	}
}
