/*
 * Keeps the client's game state in one Database component that is created on first use, survives
 * scene loads, and is reached through the static Inst property and the static accessors that wrap
 * its fields. Server replies arrive as raw byte buffers. The nested list classes read a header
 * struct, check that the remaining length equals the element size times the header's count, and
 * then read each element at its offset. The paged lists gather pages until the received count
 * matches the total before they raise isSet. Several setters push new values straight into lobby
 * and menu widgets while the menu scene is live, and coroutines chain network requests, popups and
 * image downloads, with profile photos cached by URL for the photo frames.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Security.Cryptography;

public partial class Database : MonoBehaviour
{
	/// <summary>
	/// Upper bound on rank positions that CanRequest allows; start positions at or above 500 are
	/// refused.
	/// </summary>
	public const uint RANK_MAX = 500;
	/// <summary>
	/// Page size for rank list requests: start positions must be multiples of 10, and a reply with
	/// exactly 10 rows makes MSNGRankList.Set return true.
	/// </summary>
	public const uint RANK_UNIT = 10;

	public bool retryGame = false;
	public bool retryChallenge = false;
	public SHOPDailyMissionPayRES missionPay_ = null;

	/// <summary>
	/// Bit flags kept in GDMSInitFlag_; values combine with bitwise OR, and All sets every bit.
	/// </summary>
	[Flags]
	public enum InitFlag : uint
	{
		None		= 0,
		KakaoCheck	= 0x00000001,
		UpdatePW	= 0x00000002,
		iOSCheck	= 0x00000004,
		All			= 0xffffffff,
	}
	private uint		GDMSInitFlag_				= 0;
	/// <summary>
	/// Static pass-through to the instance field, so reading or writing it runs Inst and can create
	/// the Database object.
	/// </summary>
	public static uint GDMSInitFlag { get { return Inst.GDMSInitFlag_; } set { Inst.GDMSInitFlag_ = value; } }

	/// <summary>
	/// Backing fields for the badge count properties below; their setters clamp them to zero or
	/// more.
	/// </summary>
	private int			challengeCount_				= 0;
	private int			messageCount_				= 0;
	private int			messageSeedCount_			= 0;
	private int			messageGiftCount_			= 0;
	private int			messageChallengeCount_		= 0;

	/// <summary>
	/// Bundles the request sent when a game stops, the server replies tied to it, the local best
	/// values and the local score history kept in Settings.
	/// </summary>
	public class Result
	{
		public USERGameStopREQ							req;				// 게임 결과 기록
		public USERGameStopRES							res;				// 게임 결과의 기록에 대한 응답자료
		public SHOPLevelUpBonusNOTI 					noti;				// 레벨업 보상 기록
		public MSNGChallengeResultRES					vsres;				// 결과 기록에 의해 승패가 갈린 응답 자료(VS 게임시)

		public uint										uiClear;			// 최고 클리어

		public List<Data>								data_;				// 결과 리스트
		
		public uint										uiBestScore			= 0;
		public uint										uiBestClear			= 0;
		public uint										uiBestCombo			= 0;
		public bool										isSet				= false;

		public Result()
		{
			req = new USERGameStopREQ();
			// AddWeightUsage indexes this 8-byte array by table item ID, so every ID in the weight
			// table must be below 8.
			req.szWeightUse = new byte[8];
			res = new USERGameStopRES();
			noti = new SHOPLevelUpBonusNOTI();
			vsres = new MSNGChallengeResultRES();
			data_ = new List<Data>();
		}

		/// <summary>
		/// Comparison for List.Sort that negates CompareTo, so the highest Score sorts first.
		/// </summary>
		public int compare(Data x, Data y)
		{
			return -x.Score.CompareTo(y.Score);
		}

		/// <summary>
		/// Stamps the new entry, makes it the only Last entry, sorts all entries by score and saves
		/// the top ten as comma-separated strings under ScoreData_0 to ScoreData_9. If the new
		/// entry falls outside the top ten, it is also written to slot 10 and the count becomes 11.
		/// For example, a score that ranks twelfth writes ten rows plus itself in slot 10.
		/// </summary>
		public void AddDataList(Data last)
		{
			// The date and time are joined with a newline rather than a comma, so the saved row
			// still splits into exactly five fields.
			last.date = DateTime.Now.ToShortDateString() + "\n" + DateTime.Now.ToShortTimeString();
			last.type = Data.Type.Last;
			// Earlier entries lose the Last mark, so at most one entry is saved as Last.
			foreach (Data data in data_)
				data.type = Data.Type.Normal;
			data_.Add(last);
			
			data_.Sort(compare);

			bool insertLast = false;
			int i = 0;
			for (; i < data_.Count; i++)
			{
				if (i >= 10)
					break;
				if (data_[i].type == Data.Type.Last)
					insertLast = true;
				Settings.SetString("ScoreData_" + i, ((byte)data_[i].type).ToString() + "," + 
					data_[i].date + "," + data_[i].Score + "," + data_[i].Clear + "," + data_[i].Combo);
			}
			// insertLast tells whether the new entry landed within the first ten saved rows; the
			// count then holds the number of rows written, which is ten or fewer.
			if (insertLast)
				Settings.SetInt("ScoreData_Count", i);
			else
			{
				Settings.SetInt("ScoreData_Count", 11);
				Settings.SetString("ScoreData_" + 10, ((byte)last.type).ToString() + "," + 
				last.date + "," + last.Score + "," + last.Clear + "," + last.Combo);
			}
			// Flush writes the rows and the count to storage together.
			Settings.Flush();
		}

		/// <summary>
		/// Replaces data_ with the rows saved by AddDataList, in saved order, reading
		/// ScoreData_Count rows. Each row must split into five fields (type, date, score, clear,
		/// combo); a missing or malformed row makes the index or the Parse calls throw.
		/// </summary>
		public List<Data> GetDataList()
		{
			data_.Clear();

			int count = Settings.GetInt("ScoreData_Count", 0);
			for (int i = 0; i < count; i++)
			{
				string data = Settings.GetString("ScoreData_" + i, string.Empty);
				string[] arrayData = Util.Split(data, ",");
				Data d = new Data();
				// The type was saved as its byte value in decimal, so it is parsed as an int and
				// narrowed back to the enum.
				d.type = (Data.Type)(byte)int.Parse(arrayData[0]);
				d.date = arrayData[1];
				d.Score = uint.Parse(arrayData[2]);
				d.Clear = uint.Parse(arrayData[3]);
				d.Combo = uint.Parse(arrayData[4]);
				data_.Add(d);
			}

			return data_;
		}

		public class Data
		{
			public enum Type : byte
			{
			    Normal           = 0, // [0] 일반
				Last             = 1, // [1] 마지막
			    
			}

			public Type 	type;
			public string 	date;
			public uint 	Score;
			public uint 	Clear;
			public uint 	Combo;	
		}

	}
	private Result		result_ = new Result();
	public static Result result { get { return Inst.result_;} }

	/// <summary>
	/// Player profile filled from the login reply and the additional info reply. Setting Gold,
	/// Cash, Seed, FriendPoint, Level or Exp also refreshes the matching menu or lobby widget, but
	/// only while the menu scene is live and its object is present; otherwise only the field
	/// changes.
	/// </summary>
	public class USERInfo	// login시 받는 자료 저장용
	{
		public string									szNickName;				// '닉네임'. 게임에 있는 유저의 이름.
		private uint									uiGold;					// 금화
		private uint									uiCash;					// 캐쉬
		private uint									uiSeed;					// 씨앗
		public uint										uiNextHeartSec;			// 다음에 받을 하트 하트 받는 시간
		private uint									uiFriendPnt;			// 선물하기
		private uint									uiLevel;				// 레벨
		private ulong									ullExp;					// 진행해야할 경험치 량.
		public ulong									ullWeeklyScore;			// 주간 점수
		public uint										uiTrophy;				// 트로피
		public byte										ucTutorial;				// 튜토리얼 진행 여부
		public byte										ucAddSec;				// 하트별 메시지를 받았는지 아닌지
		public ushort									usNationCode;			// 국가 코드
		public long										tCashBuy;				// 캐쉬로 구매한 시간
		public byte										ucAddSecFlag;			// 하트 발송 플래그(주간 하트 상자를 받을수 있는지 있는지를 확인)	
		public byte 									ucGameStatus;			// 유저가 계속하기를 했는지 새로 시작했는지 판단
		public ushort 									usHeartDuration;        // 하트 수급 시간
		public uint										uiWeeklyRank;			// 주간 랭크 추가
		public string									szInGameNick;			// 서버로 넘어가서 부터 인정을 하는 유저의 닉네임

		public ulong									ullMaxScore = 0;		// 최고 자기 점수(light)
		public ulong									ullEarnedGold = 0;		// 획득 Gold(light)
		public ulong 									tTotalPlay = 0;			// 누적 시간(light)
		public uint										uiPlayCnt = 0;			// 게임 플레이 횟수(light)
		public uint										uiWeekly1st = 0;		// 주간 1위
		public uint										uiWeekly2nd = 0;		// 주간 2위
		public uint										uiWeekly3rd = 0;		// 주간 3위
		public uint										uiWeekly4th = 0;		// 주간 4위
		public uint										uiWeekly5th = 0;		// 주간 5위
		public ushort 									usWinRewardGold = 0;	// VS모드 승리시 기본 지급되는 골드(light)
		public ushort 									usWinRewardTrophy = 0;	// VS모드 승리시 기본 지급되는 트로피(light)
		public ushort 									usLoseRewardGold = 0;	// VS모드 패배시 기본 지급되는 골드(ligh)
		public uint										uiCombo = 0;			// 최고콤보(light)
		public byte 									ucImgFlag = 0;			// 지정한 프로필 이미지 없이 카카오에서 제공한 사진을 쓰는지 여부(light)

		public bool isSet = false;

		public ulong									ullGameID;				// 겜 ID
		public uint										uiWorldScoreRank;		// 월드 랭킹
		public uint										uiNationalScoreRank;	// 로컬 랭킹
		public ulong									ullRankingScore;		// 랭킹 점수
		public ulong									nextRankGID;			// 명예의 전당에서 후보 보여줄때 사용하는 게이머 아이디
		
		public string 									LoginID = string.Empty;	// 로그인 아이디
		public string 									LoginPW = string.Empty;	// 로그인 비번

		public int										rankCurrent = 1;		// 명예의전당 1차 순위 보기 옵션
		public int										rankNew = 1;			// 명예의전당 2차 순위 보기 옵션

		public uint Gold
		{
			set
			{
				uiGold = value;
				if (!SceneMgr.menu.isLive())
					return;
				if (SceneMgr.menu.Mgr.goMenu == null)
					return;
				// The amount is shown with thousands separators, e.g. 12345 becomes "12,345" under
				// a culture that uses commas.
				EvteRix.Get<UILabel>(SceneMgr.menu.Mgr.goMenu.topPos, "btnGoldShop/Gold").text = String.Format("{0:N0}", value);
			}
			get { return uiGold; }
		}

		public uint Cash
		{
			set
			{
				uiCash = value;
				if (!SceneMgr.menu.isLive())
					return;
				if (SceneMgr.menu.Mgr.goMenu == null)
					return;
				EvteRix.Get<UILabel>(SceneMgr.menu.Mgr.goMenu.topPos, "btnStarShop/StarGem").text = String.Format("{0:N0}", value);
			}
			get { return uiCash; }
		}

		public uint Seed
		{
			set
			{
				// The previous value is handed to SetSeedCount together with the new one, so the
				// lobby gets both counts.
				uint old = uiSeed;
				uiSeed = value;
				if (!SceneMgr.menu.isLive())
					return;
				if (SceneMgr.menu.Mgr.goLobby == null)
					return;
				SceneMgr.menu.Mgr.SetSeedCount(old, uiSeed);
			}
			get { return uiSeed; }
		}

		public uint FriendPoint
		{
			set
			{
				uiFriendPnt = value;
				if (!SceneMgr.menu.isLive())
					return;
				if (SceneMgr.menu.Mgr.goLobby == null)
					return;

				// Every 100 points make one claimable gift, and the remainder fills the progress
				// bar. For example, 250 points give giftCount 2, a bar at 0.5 and the text
				// "50/100".
				uint giftCount = uiFriendPnt / 100;
				uint pointText = uiFriendPnt % 100;

				GameObject goPointObject = SceneMgr.menu.Mgr.goLobby.lobbyGiftPoint;
				EvteRix.Get<UISlider>(goPointObject).value = pointText / 100f;				
				EvteRix.Get<UILabel>(goPointObject, "text").text = string.Format("{0}/100", pointText);

				GameObject goButton = SceneMgr.menu.Mgr.goLobby.lobbyGiftPointButton;
				// With at least one gift the button is enabled and shows the count; otherwise it
				// is disabled, greyed and the count badge is hidden.
				if (giftCount > 0)
				{
					EvteRix.Get<BoxCollider>(goButton).enabled = true;
					EvteRix.Get<UISprite>(goButton).spriteName = "Menu_B_Getgift_Normal";
					EvteRix.Get(goButton, "giftCount").SetActive(true);
					EvteRix.Get<UILabel>(goButton, "giftCount/count").text = string.Format("{0}", giftCount);
				}
				else
				{
					EvteRix.Get<BoxCollider>(goButton).enabled = false;
					EvteRix.Get<UISprite>(goButton).spriteName = "Menu_B_Getgift_BW";					
					EvteRix.Get(goButton, "giftCount").SetActive(false);
				}
			}
			get { return uiFriendPnt; }
		}

		public uint Level
		{
			set
			{
				uiLevel = value;
				if (!SceneMgr.menu.isLive())
					return;
				if (SceneMgr.menu.Mgr.goMenu == null)
					return;
				EvteRix.Get<UILabel>(SceneMgr.menu.Mgr.goMenu.topPos, "Lv").text = string.Format("{0}", value);
			}
			get { return uiLevel; }
		}

		public ulong Exp
		{
			set
			{
				ullExp = value;
				if (!SceneMgr.menu.isLive())
					return;
				if (SceneMgr.menu.Mgr.goMenu == null)
					return;
				// The bar shows progress between the current level's threshold and the next one,
				// taken from the level table. For example, thresholds of 100 and 250 with 175 exp
				// give 75 / 150 = 0.5.
				Dictionary<ushort, ExpInfo> expDic = Table.GetExpInfoByLevel();
				// If either level is missing from the table the bar is empty; if the next
				// threshold is not above the current one the bar is full, which also avoids
				// dividing by zero.
				if (expDic.ContainsKey((ushort)(uiLevel + 1)) && expDic.ContainsKey((ushort)(uiLevel)))
				{
					ulong currentLevelExp = expDic[(ushort)(uiLevel + 1)].Exp;
					ulong beforeLevelExp = expDic[(ushort)uiLevel].Exp;
					if (currentLevelExp > beforeLevelExp)
					{
						ulong maxExp = currentLevelExp - beforeLevelExp;
						ulong nowExp;
						// Exp below the current threshold counts as zero progress, which keeps the
						// unsigned subtraction from wrapping.
						if (ullExp >= beforeLevelExp)
							nowExp = ullExp - beforeLevelExp;
						else
							nowExp = 0;
						EvteRix.Get<UISlider>(SceneMgr.menu.Mgr.goMenu.topPos, "ExpBar").value = (float)nowExp / (float)maxExp;
					}
					else
						EvteRix.Get<UISlider>(SceneMgr.menu.Mgr.goMenu.topPos, "ExpBar").value = 1f;
				}
				else
					EvteRix.Get<UISlider>(SceneMgr.menu.Mgr.goMenu.topPos, "ExpBar").value = 0f;
			}
			get { return ullExp; }
		}

		// 리소스 요청
		public void Set(USERInfoRES res)
		{
			szNickName				= res.szNickName;
			// Gold, Cash, Seed, FriendPoint, Level and Exp are assigned through their properties
			// so the visible widgets update. Level is set before Exp because the Exp setter reads
			// uiLevel to pick the thresholds.
			Gold					= res.uiGold;
			Cash					= res.uiCash;

			Seed					= res.uiHeart;
			// Adds the current value of Util.GetTimeT() to the server's value, so the stored field
			// is an offset from the moment the reply was handled.
			uiNextHeartSec			= res.uiNextHeartSec + (uint)Util.GetTimeT();

			FriendPoint				= res.uiFriendPnt;
			Level					= res.uiLevel;
			Exp						= res.ullExp;
			ullWeeklyScore			= res.ullWeeklyScore;
			uiTrophy				= res.uiTrophy;
			ucTutorial				= res.ucTutorial;
			ucAddSec				= res.ucAddSec;
			usNationCode			= res.usNationCode;
			tCashBuy				= res.tCashBuy;
			ucAddSecFlag			= res.ucAddSecFlag;
			ucGameStatus			= res.ucGameStatus;
			usHeartDuration			= res.usHeartDuration;
			uiWeeklyRank			= res.uiWeeklyRank;
			szInGameNick			= res.szInGameNick;

			// Only this overload marks the profile as set; the additional info overload leaves
			// isSet as it is.
			isSet							= true;
		}


		/// <summary>
		/// Copies the statistics and VS reward values from the additional info reply; no widget is
		/// refreshed here.
		/// </summary>
		public void Set(USERAdditionalInfoRES res)
		{
			ullMaxScore			= res.ullMaxScore;
			ullEarnedGold		= res.ullEarnedGold;
			tTotalPlay			= res.tTotalPlay;
			uiPlayCnt			= res.uiPlayCnt;
			uiWeekly1st			= res.uiWeekly1st;
			uiWeekly2nd			= res.uiWeekly2nd;
			uiWeekly3rd			= res.uiWeekly3rd;
			uiWeekly4th			= res.uiWeekly4th;
			uiWeekly5th			= res.uiWeekly5th;
			usWinRewardGold		= res.usWinRewardGold;
			usWinRewardTrophy	= res.usWinRewardTrophy;
			usLoseRewardGold	= res.usLoseRewardGold;
			uiCombo				= res.uiCombo;
			ucImgFlag			= res.ucImgFlag;
		}
	}
	private USERInfo userInfo_ = new USERInfo();
	public static USERInfo userInfo { get { return Inst.userInfo_; } }

	// Announce List (Guide List)
	public class AnnounceList
	{
		public int		count;
		public List<MSNGAnnounceRES.Message>			list;
		public Dictionary<string, Texture2D>			dicTex;
		public bool isSet = false;

		int hdrSize;
		int msgSize;
		public AnnounceList()
		{
			list = new List<MSNGAnnounceRES.Message>();
			dicTex = new Dictionary<string, Texture2D>();
			hdrSize = RawSerializer.SizeOf<MSNGAnnounceRES>();
			msgSize = RawSerializer.SizeOf<MSNGAnnounceRES.Message>();
		}

		/// <summary>
		/// A reply whose length does not equal the header plus uiCount messages is ignored and
		/// leaves the old list in place. Otherwise the messages replace the list, and isSet becomes
		/// true at once when there are none, or after DownloadAnnounce has tried every image.
		/// </summary>
		public void Set(byte[] buf)
		{
			MSNGAnnounceRES res = RawSerializer.ToStruct<MSNGAnnounceRES>(buf);
			// The count is a uint, so the product is computed in unsigned arithmetic before being
			// compared with the remaining length.
			if(msgSize * res.uiCount != buf.Length - hdrSize)
				return;
			count = (int)res.uiCount;
			// A later reply replaces the messages of the one before.
			list.Clear();
			for (int i = 0; i < count; i++)
			{
				MSNGAnnounceRES.Message msg = RawSerializer.ToStruct<MSNGAnnounceRES.Message>(buf, hdrSize + i * msgSize);
				list.Add(msg);
			}
			if (count == 0)
			{
				isSet = true;
			}
			else
			{
				// The downloads run on the Database component because this class is not a
				// MonoBehaviour and cannot start coroutines.
				Database.Inst.StartCoroutine(Database.Inst.DownloadAnnounce());
			}
		}
	}
	private AnnounceList announceList_ = new AnnounceList();
	public static AnnounceList announceList { get { return Inst.announceList_; } }

	/// <summary>
	/// Downloads the images one at a time. A failed download, or one that is not an image, leaves no
	/// texture but still counts as done.
	/// </summary>
	IEnumerator DownloadAnnounce()
	{
		// Waits one frame first, so the download loop starts on the next frame rather than inside
		// the StartCoroutine call made by Set.
		yield return null;

		foreach (MSNGAnnounceRES.Message msg in announceList.list)
		{
			WWW www = new WWW(msg.szURL);
			yield return www;
			Texture2D tex = ImageLoader.Downloaded(www);
			if (tex != null)
			{
				// A URL stored before, or shared by two messages, keeps the latest image.
				announceList.dicTex[msg.szURL] = tex;
			}
		}
		
		// isSet is raised only after the loop has gone through every message, so readers that
		// check it see the complete texture dictionary.
		announceList.isSet = true;
	}

	/// <summary>
	/// Negative values are stored as 0. The same count is shown on two badges: the challenge button
	/// in the lobby menu and the challenge list tab.
	/// </summary>
	public int ChallengeCount
	{
		set
		{
			challengeCount_ = value < 0 ? 0 : value;
			if (!SceneMgr.menu.isLive())
				return;
			if (SceneMgr.menu.Mgr.goLobby == null)
				return;
			UIMenuMgr.GameObjectLobby lobby = SceneMgr.menu.Mgr.goLobby;
			SetCount(EvteRix.Get(lobby.lobbyMenu, "btnChallenge/challengeCount"), challengeCount_);
			SetCount(EvteRix.Get(lobby.challenge, "tabChallengeList/messageCount"), challengeCount_);
		}
		get { return challengeCount_; }
	}

	/// <summary>
	/// Badge count for the message button; negatives become 0 and the badge is refreshed only while
	/// the lobby exists.
	/// </summary>
	public int MessageCount
	{
		set
		{
			messageCount_ = value < 0 ? 0 : value;
			if (!SceneMgr.menu.isLive())
				return;
			if (SceneMgr.menu.Mgr.goLobby == null)
				return;
			GameObject goCount = EvteRix.Get(SceneMgr.menu.Mgr.goLobby.lobbyMenu, "btnMessage/messageCount");
			SetCount(goCount, messageCount_);
		}
		get { return messageCount_; }
	}

	/// <summary>
	/// Badge count on the seed tab of the message window, clamped at 0 like the other counts.
	/// </summary>
	public int MessageSeedCount
	{
		set
		{
			messageSeedCount_ = value < 0 ? 0 : value;
			if (!SceneMgr.menu.isLive())
				return;
			if (SceneMgr.menu.Mgr.goLobby == null)
				return;
			GameObject goCount = EvteRix.Get(SceneMgr.menu.Mgr.goLobby.messagePos, "tabSeed/messageCount");
			SetCount(goCount, messageSeedCount_);
		}
		get { return messageSeedCount_; }
	}

	/// <summary>
	/// Badge count on the gift tab of the message window, clamped at 0.
	/// </summary>
	public int MessageGiftCount
	{
		set
		{
			messageGiftCount_ = value < 0 ? 0 : value;
			if (!SceneMgr.menu.isLive())
				return;
			if (SceneMgr.menu.Mgr.goLobby == null)
				return;
			GameObject goCount = EvteRix.Get(SceneMgr.menu.Mgr.goLobby.messagePos, "tabGift/messageCount");
			SetCount(goCount, messageGiftCount_);
		}
		get { return messageGiftCount_; }
	}

	/// <summary>
	/// Badge count on the challenge tab of the message window, clamped at 0.
	/// </summary>
	public int MessageChallengeCount
	{
		set
		{
			messageChallengeCount_ = value < 0 ? 0 : value;
			if (!SceneMgr.menu.isLive())
				return;
			if (SceneMgr.menu.Mgr.goLobby == null)
				return;
			GameObject goCount = EvteRix.Get(SceneMgr.menu.Mgr.goLobby.messagePos, "tabChallenge/messageCount");
			SetCount(goCount, messageChallengeCount_);
		}
		get { return messageChallengeCount_; }
	}

	/// <summary>
	/// Hides the badge object at zero; otherwise shows it and writes the number into its child
	/// "count" label.
	/// </summary>
	private void SetCount(GameObject goCount, int count)
	{
		if (count == 0)
			goCount.SetActive(false);
		else
		{
			goCount.SetActive(true);
			EvteRix.Get<UILabel>(EvteRix.Get(goCount, "count")).text = count.ToString();
		}
	}

	// Message List (Notice List)
	public class MessageList
	{
		public ushort 										usTotPage;
		public ushort 										usCurPage;
		public uint 										uiCount;
		public Dictionary<ulong, MSNGMessageListRES.Message>			list;
		public ushort 										usRecvPage;
		public bool 										isSet = false;
		int 												hdrSize;
		int 												BuddySize;
		public bool 										isFirstSet = true;

		public MessageList()
		{
			list = new Dictionary<ulong, MSNGMessageListRES.Message>();
			hdrSize = RawSerializer.SizeOf<MSNGMessageListRES>();
			BuddySize = RawSerializer.SizeOf<MSNGMessageListRES.Message>();
		}

		/// <summary>
		/// Collects a multi-page message list. The first page after a completed set clears the
		/// dictionary and takes the total page count from that page; each page adds its messages
		/// keyed by message index, and when the received pages reach the total, isSet is raised and
		/// the next call starts a fresh set.
		/// </summary>
		public void Set(byte[] buf)
		{
			MSNGMessageListRES res = RawSerializer.ToStruct<MSNGMessageListRES>(buf);
			if (isFirstSet)
			{
				isFirstSet = false;
				list.Clear();
				list = new Dictionary<ulong, MSNGMessageListRES.Message>();
				usRecvPage = 0;
				usTotPage = res.usTotPage;
			}
			// The page is counted before the size check, so a page that fails the check adds no
			// messages but still counts toward the total.
			usRecvPage++;

			if (BuddySize * res.uiCount != buf.Length - hdrSize)
				return;

			for (int i = 0; i < res.uiCount; i++)
			{
				MSNGMessageListRES.Message msg = RawSerializer.ToStruct<MSNGMessageListRES.Message>(buf, hdrSize + i * BuddySize);
				// Dictionary.Add throws if a message index appears twice within one set of pages.
				list.Add(msg.ullMsgIdx, msg);
			}

			if (usTotPage == usRecvPage)
			{
				isFirstSet = true;
				isSet = true;
			}
		}
	}
	private MessageList messageList_ = new MessageList();
	public static MessageList messageList { get { return Inst.messageList_; } }

	public USERGameStartREQ gameStartREQ = new USERGameStartREQ();

	public class ChallengeList
	{
		public List<MSNGChallengeListRES.Challenge>				list = new List<MSNGChallengeListRES.Challenge>();

		Dictionary<ulong, int>									dicMsgIdx = new Dictionary<ulong, int>();

		private ushort 											usTotPage = 0;
		private ushort 											usCurPage = 0;
		private uint 											uiCount = 0;
		private ushort 											usRecvPage = 0;
		private bool 											isSet = false;
		int 													hdrSize;
		int 													BuddySize;
		bool 													isFirstSet = true;

		public ChallengeList()
		{
			hdrSize = RawSerializer.SizeOf<MSNGChallengeListRES>();
			BuddySize = RawSerializer.SizeOf<MSNGChallengeListRES.Challenge>();
		}

		/// <summary>
		/// Gathers challenge pages in the same way as MessageList.Set, keeping the list in arrival
		/// order and dicMsgIdx as a map from message index to list position.
		/// </summary>
		public void Set(byte[] buf)
		{
			MSNGChallengeListRES res = RawSerializer.ToStruct<MSNGChallengeListRES>(buf);
			if (isFirstSet)
			{
				isFirstSet = false;
				list.Clear();
				dicMsgIdx.Clear();
				usRecvPage = 0;
				usTotPage = res.usTotPage;
			}
			usRecvPage++;

			if (BuddySize * res.uiCount != buf.Length - hdrSize)
				return;

			for (int i = 0; i < res.uiCount; i++)
			{
				MSNGChallengeListRES.Challenge c = RawSerializer.ToStruct<MSNGChallengeListRES.Challenge>(buf, hdrSize + i * BuddySize);
				// The position is taken before the Add, so it equals the index that the new
				// challenge will have in list.
				int index = list.Count;
				dicMsgIdx.Add(c.ullMsgIdx, index);
				list.Add(c);
			}

			if (usTotPage == usRecvPage)
			{
				isFirstSet = true;
				isSet = true;
			}
		}

		/// <summary>
		/// Returns null for an unknown message index instead of throwing.
		/// </summary>
		public MSNGChallengeListRES.Challenge GetChallenge(ulong ullMsgIdx)
		{
			if (!dicMsgIdx.ContainsKey(ullMsgIdx))
				return null;
			return list[dicMsgIdx[ullMsgIdx]];
		}

		public int GetIndex(ulong ullMsgIdx)
		{
			if (!dicMsgIdx.ContainsKey(ullMsgIdx))
				return -1;
			return dicMsgIdx[ullMsgIdx];
		}

		/// <summary>
		/// RemoveAt shifts every later entry down by one, so the whole index map is rebuilt from
		/// the list to keep each stored position correct.
		/// </summary>
		public void Remove(ulong ullMsgIdx)
		{
			if (!dicMsgIdx.ContainsKey(ullMsgIdx))
				return;
			list.RemoveAt(dicMsgIdx[ullMsgIdx]);
			int count = 0;
			dicMsgIdx.Clear();
			foreach (var item in list)
				dicMsgIdx.Add(item.ullMsgIdx, count++);
		}
	}
	private ChallengeList challengeList_ = new ChallengeList();
	public static ChallengeList challengeList { get { return Inst.challengeList_; } }

	// WeeklyRank List
	public class WeeklyRank
	{
		public bool								received = false;
		public ushort							usMyRank;
		public ushort							usDefeatCount;
		public uint								uiMyScore;
		public uint								uiCount;
		public uint								uiChallengeWin;
		public List<MSNGWeeklyRankNotify.Buddy>	list;

		int hdrSize;
		int BuddySize;

		public WeeklyRank()
		{
			list = new List<MSNGWeeklyRankNotify.Buddy>();
			hdrSize = RawSerializer.SizeOf<MSNGWeeklyRankNotify>();
			BuddySize = RawSerializer.SizeOf<MSNGWeeklyRankNotify.Buddy>();
		}

		/// <summary>
		/// The header fields are copied before the size check, so a reply with a bad length still
		/// updates the rank, score and counts while keeping the old rows and the old received flag.
		/// </summary>
		public void Set(byte[] buf)
		{
			MSNGWeeklyRankNotify res = RawSerializer.ToStruct<MSNGWeeklyRankNotify>(buf);
			usMyRank				= res.usMyRank;
			usDefeatCount			= res.usDefeatCount;
			uiMyScore				= res.uiMyScore;
			uiCount					= res.uiCount;
			uiChallengeWin			= res.uiChallengeWin;
			if (BuddySize * uiCount != buf.Length - hdrSize)
				return;

			// A second notify replaces the rows of the one before.
			list.Clear();
			for (int i = 0; i < uiCount; i++)
			{
				MSNGWeeklyRankNotify.Buddy buddy = RawSerializer.ToStruct<MSNGWeeklyRankNotify.Buddy>(buf, hdrSize + i * BuddySize);
				list.Add(buddy);
			}
			received = true;
		}
	}
	private WeeklyRank weeklyRank_ = new WeeklyRank();
	public static WeeklyRank weeklyRank { get { return Inst.weeklyRank_; } }

	// AttendCheck
	public class AttendCheck
	{
		public bool									received = false;
		public uint									uiAttendCnt;
		public uint									uiItemID;
		public uint									uiItemCnt;
		public uint									uiAddGold;
		public uint									uiGold;
		public uint									uiAddCash;
		public uint									uiCash;
		public uint									[] uiRewardType = null;
		public uint									[] uiRewardValue = null;
		public uint									[] uiRewardCount = null;

		public AttendCheck()
		{
		}

		/// <summary>
		/// Copies every field of the weekly attendance reply; the three reward arrays are assigned,
		/// not copied element by element.
		/// </summary>
		public void Set(byte[] buf)
		{
			SHOPWeeklyAttendRES res = RawSerializer.ToStruct<SHOPWeeklyAttendRES>(buf);
			uiAttendCnt = res.uiAttendCnt;
			uiItemID = res.uiItemID;
			uiItemCnt = res.uiItemCnt;
			uiAddGold = res.uiAddGold;
			uiGold = res.uiGold;
			uiAddCash = res.uiAddCash;
			uiCash = res.uiCash;
			uiRewardType = res.uiRewardType;
			uiRewardValue = res.uiRewardValue;
			uiRewardCount = res.uiRewardCount;
			received = true;
		}
	}
	private AttendCheck attendCheck_ = new AttendCheck();
	public static AttendCheck attendCheck { get { return Inst.attendCheck_; } }

	// BuddyList
	public class Buddy
	{
		public ulong			ullFriendGID;       // 게이머 ID
		public ulong			ullLoginID;			// login ID
		public float			tLastHeartTime;     // 마지막으로 하트를 보낸 시간
		public float			tLastBoastTime;     // 마지막으로 보스트를 보낸 시간
		public uint				uiCurScore;         // 현재 친구의 점수
		public uint				uiInviteCnt;        // 초대한 횟수
		public byte				ucLevel;			// 유저 레벨
		public byte           	ucHeartFlag;        // Heart를 보낸 시간이 지났는지 아닌지 확인
		public byte				ucKakaoFlag;        // 서로 카카오 친구인지 아닌지 확인
		public byte				ucChallengeFlag;	// 도전장이 들어 왔는지 아닌지 확인
		public uint				uiTrophy;			// 트로피
		public uint				uiLastGameScore;	// 클리어 결과 계산을 위한 게임 점수 공개
		public string      		szFriendNick;       // 친구 닉네임
		public float			tLastInviteTime;

		public Buddy() { }
		/// <summary>
		/// Converts a server buddy record, turning non-zero heart and boast times into values on
		/// the Time.realtimeSinceStartup clock by adding the current value; a zero time stays zero.
		/// </summary>
		public Buddy(MSNGBuddyListRES.Buddy buddy)
		{
			ullFriendGID		= buddy.ullFriendGID;
			ullLoginID			= buddy.ullLoginID;
			tLastHeartTime		= (float)buddy.tLastHeartTime;
			if (tLastHeartTime > 0f)
				tLastHeartTime += Time.realtimeSinceStartup;
			tLastBoastTime		= (float)buddy.tLastBoastTime;
			if (tLastBoastTime > 0f)
				tLastBoastTime += Time.realtimeSinceStartup;
			uiCurScore			= buddy.uiCurScore;
			uiInviteCnt			= buddy.uiInviteCnt;
			ucLevel				= buddy.ucLevel;
			ucHeartFlag			= buddy.ucHeartFlag;
			ucKakaoFlag			= buddy.ucKakaoFlag;
			ucChallengeFlag		= buddy.ucChallengeFlag;
			uiTrophy			= buddy.uiTrophy;
			uiLastGameScore		= buddy.uiLastGameScore;
			szFriendNick		= buddy.szFriendNick;
			tLastInviteTime		= 0f;
		}
	}

	public class BuddyList
	{
		public List<Buddy> 							list = new List<Buddy>();	// Buddy list

		public bool									isSet = false;

		ushort usTotPage;
		ushort usRecvPage;

		int hdrSize;
		int BuddySize;

		/// <summary>
		/// Two maps from game ID and from login ID to the buddy's position in list; Set fills both
		/// from the same index.
		/// </summary>
		Dictionary<ulong, int>						dicGID = new Dictionary<ulong, int>();
		Dictionary<ulong, int>						dicLID = new Dictionary<ulong, int>();

		bool 			isFirstSet = true;

		public BuddyList()
		{
			hdrSize = RawSerializer.SizeOf<MSNGBuddyListRES>();
			BuddySize = RawSerializer.SizeOf<MSNGBuddyListRES.Buddy>();
		}

		/// <summary>
		/// Collects buddy pages like MessageList.Set: the first page of a set clears the list and
		/// both maps, and isSet is raised once the received page count reaches the total.
		/// </summary>
		public void Set(byte[] buf)
		{
			MSNGBuddyListRES res = RawSerializer.ToStruct<MSNGBuddyListRES>(buf);
			if (isFirstSet)
			{
				isFirstSet = false;
				list.Clear();
				dicGID.Clear();
				dicLID.Clear();
				usTotPage = res.usTotPage;
				usRecvPage = 0;
			}
			usRecvPage++;

			if (BuddySize * res.uiCount != buf.Length - hdrSize)
				return;

			int count = (int)res.uiCount;
			for (int i = 0; i < count; i++)
			{
				MSNGBuddyListRES.Buddy buddy = RawSerializer.ToStruct<MSNGBuddyListRES.Buddy>(buf, hdrSize + i * BuddySize);
				int index = list.Count;
				// Dictionary.Add throws if a game ID or login ID repeats within one set of pages.
				dicGID.Add(buddy.ullFriendGID, index);
				dicLID.Add(buddy.ullLoginID, index);
				list.Add(new Buddy(buddy));
			}

			if (usTotPage == usRecvPage)
			{
				isFirstSet = true;
				isSet = true;
			}
		}

		/// <summary>
		/// An unknown game ID yields a new empty Buddy rather than null, so callers can read its
		/// fields; GetByLID returns null instead.
		/// </summary>
		public Buddy GetByGID(ulong ullGameID)
		{
			if (!dicGID.ContainsKey(ullGameID))
				return new Buddy();
			return list[dicGID[ullGameID]];
		}

		public Buddy GetByLID(ulong ullLoginID)
		{
			if (!dicLID.ContainsKey(ullLoginID))
				return null;
			return list[dicLID[ullLoginID]];
		}

		public bool IsExistByGID(ulong ullGameID)
		{
			return dicGID.ContainsKey(ullGameID);
		}

		public bool IsExistByLID(ulong ullLoginID)
		{
			return dicLID.ContainsKey(ullLoginID);
		}

		/// <summary>
		/// Returns 0 for an unknown game ID.
		/// </summary>
		public int GetKakaoFlag(ulong ullGameID)
		{
			if (!dicGID.ContainsKey(ullGameID))
				return 0;
			return list[dicGID[ullGameID]].ucKakaoFlag;
		}

		public void SetKakaoFlag(ulong ullGameID, byte ucKakaoFlag)
		{
			if (!dicGID.ContainsKey(ullGameID))
				return;
			list[dicGID[ullGameID]].ucKakaoFlag = ucKakaoFlag;
		}

		public string GetLoginID(ulong ullGameID)
		{
			if (!dicGID.ContainsKey(ullGameID))
				return string.Empty;
			return list[dicGID[ullGameID]].ullLoginID.ToString();
		}

		public ulong GetGameID(ulong ullLoginID)
		{
			if (!dicLID.ContainsKey(ullLoginID))
				return 0;
			return list[dicLID[ullLoginID]].ullFriendGID;
		}

		/// <summary>
		/// Prefixes the buddy's nickname with the name that the table gives for the buddy's last
		/// game score; an unknown game ID gives an empty string.
		/// </summary>
		public string GetClassName(ulong ullGameID)
		{
			if (!dicGID.ContainsKey(ullGameID))
				return string.Empty;
			int index = dicGID[ullGameID];
			return Database.Inst.GetClassName(list[index].uiLastGameScore, list[index].szFriendNick);
		}

		public int GetIndex(ulong ullGameID)
		{
			if (!dicGID.ContainsKey(ullGameID))
				return -1;
			return dicGID[ullGameID];
		}
	}

	/// <summary>
	/// For example, if the table gives "Master" for the score, the result is "[Master] nick"; with
	/// no matching table entry, the nickname alone is returned.
	/// </summary>
	public string GetClassName(uint score, string nickName)
	{
		NameInfo ni = Table.GetNameInfo(score);
		if (ni == null)
			return nickName;
		return string.Format("[{0}] {1}", ni.Name, nickName);
	}

	private BuddyList buddyList_ = new BuddyList();
	public static BuddyList buddyList { get { return Inst.buddyList_; } }

	// RankList
	public class MSNGRankList
	{
		public List<MSNGRankListRES.User>	listWorld;
		public List<MSNGRankListRES.User>	listLocal;

		public bool							isSetWorld = false;
		public bool							isSetLocal = false;

		public uint							uiRequestedPos = 0;
		int									hdrSize;
		int									UserSize;

		public MSNGRankList()
		{
			listWorld = new List<MSNGRankListRES.User>();
			listLocal = new List<MSNGRankListRES.User>();
			hdrSize = RawSerializer.SizeOf<MSNGRankListRES>();
			UserSize = RawSerializer.SizeOf<MSNGRankListRES.User>();
		}

		public void Clear()
		{
			isSetWorld = false;
			isSetLocal = false;
			listWorld.Clear();
			listLocal.Clear();
			uiRequestedPos = 0;
		}

		/// <summary>
		/// Routes the reply by nation code: 0 goes to the world list and any other code to the
		/// local list. An empty reply returns false and marks neither list as set.
		/// </summary>
		public bool Set(byte[] buf)
		{
			MSNGRankListRES res = RawSerializer.ToStruct<MSNGRankListRES>(buf);
			if (res.uiCount == 0)
				return false;
			return Set(buf, res.usNationCode == 0 ? listWorld : listLocal);
		}

		/// <summary>
		/// Appends the rows, so the pages fetched by ProcessNextRankList accumulate after the
		/// first. Returns true only for a full page of RANK_UNIT rows, and false for a short page
		/// or a bad length.
		/// </summary>
		bool Set(byte[] buf, List<MSNGRankListRES.User> list)
		{
			MSNGRankListRES res = RawSerializer.ToStruct<MSNGRankListRES>(buf);
			if (UserSize * res.uiCount != buf.Length - hdrSize)
				return false;

			for (int i = 0; i < res.uiCount; i++)
			{
				MSNGRankListRES.User user = RawSerializer.ToStruct<MSNGRankListRES.User>(buf, hdrSize + i * UserSize);
				// The player's own row has its nickname and image cleared when the local user has
				// no hashed talk user ID.
				if (user.ullGameID == Network.Inst.GameID && KakaoLocalUser.Instance.hashedTalkUserId.Length == 0)
				{
					user.szNickName = string.Empty;
					user.uiImgFlag = 0;
					user.szImgUrl = string.Empty;
				}
				list.Add(user);
			}

			if (res.usNationCode == 0)
				isSetWorld = true;
			else
				isSetLocal = true;
			return res.uiCount == RANK_UNIT;
		}

		/// <summary>
		/// Searches only the world list and returns the URL only if that user's image flag equals
		/// Accept; otherwise, or if the user is absent, it returns an empty string.
		/// </summary>
		public string GetProfileImageUrl(ulong ullGameID)
		{
			foreach (var item in listWorld)
				if (item.ullGameID == ullGameID)
				{
					if (item.uiImgFlag == (uint)GameMgr.UpdateImageAccept.Accept)
						return item.szImgUrl;
					break;
				}
			return string.Empty;
		}

		/// <summary>
		/// Allows a request only below RANK_MAX, on a RANK_UNIT boundary and beyond the last
		/// requested position. For example, after the first page uiRequestedPos is 0, so start 10
		/// passes, 13 fails the boundary test, and a second request for 10 fails once 10 has been
		/// recorded.
		/// </summary>
		public bool CanRequest(uint uiStartPos)
		{
			if (uiStartPos >= RANK_MAX)
				return false;
			if (uiStartPos % RANK_UNIT != 0)
				return false;
			if (uiStartPos <= uiRequestedPos)
				return false;
			return true;
		}
	}

	private MSNGRankList rankList_ = new MSNGRankList();
	public static MSNGRankList rankList { get { return Inst.rankList_; } }

	// SHOPItemBuy
	public class SHOPItemBuy
	{
		public uint	beforeStar;
		public uint	beforeGold;
		uint		afterStar;
		uint		afterGold;

		// flags
		public int			cntBombHammer_;
		public bool			hasViewBox_;
		public bool			hasTimePlusBeforStart_;
		public bool			hasItemReduce_;
		public bool			hasViewFrog_;
		public bool			hasExpDouble_;
		public bool			hasGoldDouble_;
		public bool			hasTimePlusFinaly_;
		public bool			hasHardMode_;
		public bool 		hasTimeLevelUp_;

		public SHOPItemBuy()
		{
			ClearAll();
		}

		/// <summary>
		/// Totals the star and gold spent by the items being bought; Validation returns early when
		/// both totals are zero.
		/// </summary>
		public void CalcCost(List<SHOPItemBuyREQ.Item> items)
		{
			beforeStar = 0;
			beforeGold = 0;

			foreach (var item in items)
			{
				beforeStar += item.uiSpentCash;
				beforeGold += item.uiSpentGold;
			}
		}

		/// <summary>
		/// Rebuilds the item flags for the coming game. The hammer count starts from the stock of
		/// item 10000, item 10000 in the purchase adds one and item 10001 adds three, and the total
		/// is capped at 3. For example, a stock of 2 plus a purchase of item 10001 gives 5, which
		/// becomes 3.
		/// </summary>
		public void SetFlags(List<SHOPItemBuyREQ.Item> items)
		{
			ClearAll();

			if (Database.itemList.list.ContainsKey(10000))
				cntBombHammer_= (int)(Database.itemList.list[10000].uiRemainCnt);

			foreach (var item in items)
			{
				switch (item.uiItemID)
				{
				case 10000:		cntBombHammer_++;				break;
				case 10001:		cntBombHammer_ +=3;				break;
				case 10002:		hasViewBox_ = true;				break;
				case 10003:		hasTimePlusBeforStart_ = true;	break;
				case 10004:		hasItemReduce_ = true;			break;
				case 10005:		hasViewFrog_ = true;			break;
				case 10006:		hasExpDouble_ = true;			break;
				case 10007:		hasGoldDouble_ = true;			break;
				case 10008:		hasTimePlusFinaly_ = true;		break;
				case 10009:		hasHardMode_ = true;			break;
				case 20000:		hasTimeLevelUp_ = true;			break;
				default:break;
				}
			}
			if (cntBombHammer_ > 3)
				cntBombHammer_ = 3;
		}

		/// <summary>
		/// star and gold are the totals reported after the purchase. Assigning them through the
		/// Cash and Gold setters also refreshes the top-bar labels.
		/// </summary>
		public void Validation(uint star, uint gold)
		{
			if (beforeStar == 0 && beforeGold == 0)
				return;

			afterStar = Database.userInfo.Cash - star;
			afterGold = Database.userInfo.Gold - gold;

			Database.userInfo.Cash = star;
			Database.userInfo.Gold = gold;
		}

		void ClearAll()
		{
			cntBombHammer_ = 0;
			hasViewBox_ = false;
			hasTimePlusBeforStart_ = false;
			hasItemReduce_ = false;
			hasViewFrog_ = false;
			hasExpDouble_ = false;
			hasGoldDouble_ = false;
			hasTimePlusFinaly_ = false;
			hasHardMode_ = false;
			hasTimeLevelUp_ = false;
		}
	}
	private SHOPItemBuy itemBuy_ = new SHOPItemBuy();
	public static SHOPItemBuy itemBuy { get { return Inst.itemBuy_; } }

	// ItemList
	public class SHOPItemList
	{
		public Dictionary<uint, USERItemListRES.Item> 		list;
		public bool isSet = false;
		int 												hdrSize;
		int 												ItemSize;

		public SHOPItemList()
		{
			list = new Dictionary<uint, USERItemListRES.Item>();
			hdrSize = RawSerializer.SizeOf<USERItemListRES>();
			ItemSize = RawSerializer.SizeOf<USERItemListRES.Item>();
		}

		/// <summary>
		/// Replaces the item dictionary with a new one before the size check, so a reply with a bad
		/// length leaves the list empty and isSet unchanged. When an item ID repeats, the first
		/// entry is kept.
		/// </summary>
		public void Set(byte[] buf)
		{
			USERItemListRES res = RawSerializer.ToStruct<USERItemListRES>(buf);
			list.Clear();
			list = new Dictionary<uint, USERItemListRES.Item>();

			if (ItemSize * res.uiItemCnt != buf.Length - hdrSize)
				return;

			for (int i = 0; i < res.uiItemCnt; i++)
			{
				USERItemListRES.Item item = RawSerializer.ToStruct<USERItemListRES.Item>(buf, hdrSize + i * ItemSize);
				if(!list.ContainsKey(item.uiItemID)) {
					list.Add(item.uiItemID, item);
				}
			}
			isSet = true;
		}

		/// <summary>
		/// Adds to the remaining count of an item that is already present, storing the updated item
		/// back under its ID. An unknown item is created with the given count and a creation time
		/// from Util.GetTimeT().
		/// </summary>
		public void AddItem(uint uiItemID, uint uiCnt)
		{
			if (list.ContainsKey(uiItemID))
			{
				USERItemListRES.Item item = list[uiItemID];
				item.uiRemainCnt += uiCnt;
				list[uiItemID] = item;
			}
			else
			{
				USERItemListRES.Item item = new USERItemListRES.Item();
				item.uiItemID = uiItemID;
				item.uiRemainCnt = uiCnt;
				item.tCreated = Util.GetTimeT();
				list.Add(uiItemID, item);
			}
		}
	}
	private SHOPItemList itemList_ = new SHOPItemList();
	public static SHOPItemList itemList { get { return Inst.itemList_; } }

	public class SHOPInviteReward
	{
		public SHOPCashInfoUpdateRES	reward;

		/// <summary>
		/// Waits in 0.1 second steps until a reward reply is stored, shows a popup only when
		/// something was earned and the server totals equal the current totals plus the earnings,
		/// and then applies the totals.
		/// </summary>
		public IEnumerator ProcessReward()
		{
			while (reward == null)
				yield return new WaitForSeconds(0.1f);

			// The finally block clears reward whichever path ends the coroutine, so the next call
			// waits for a new reply instead of handling this one again.
			try
			{
				if (reward.uiEarnGold == 0 && reward.uiEarnHeart == 0)
					yield break;
				if (Database.userInfo.Gold + reward.uiEarnGold != reward.uiGold ||
					Database.userInfo.Seed + reward.uiEarnHeart != reward.uiHeart)
					yield break;

				string msg = "초대하기 보상을 받았습니다.\n\n";
				// The popup text names gold, seeds or both, depending on which amounts are above
				// zero.
				if (reward.uiEarnGold > 0 && reward.uiEarnHeart > 0)
					msg += string.Format("({0} 골드, 씨앗 {1} 개)", reward.uiEarnGold, reward.uiEarnHeart);
				else if (reward.uiEarnGold > 0)
					msg += string.Format("({0} 골드)", reward.uiEarnGold);
				else if (reward.uiEarnHeart > 0)
					msg += string.Format("(씨앗 {0} 개)", reward.uiEarnHeart);

				yield return Database.Inst.StartCoroutine(UIPopupMgr.SetYes(msg));

				// The totals are applied only after the popup coroutine has finished.
				Database.userInfo.Gold = reward.uiGold;
				Database.userInfo.Seed = reward.uiHeart;
			}
			finally
			{
				reward = null;
			}
		}
	}

	private SHOPInviteReward			inviteReward_ = new SHOPInviteReward();
	public static SHOPInviteReward		inviteReward { get { return Inst.inviteReward_; } }

	public string						GoogleLicenseKey { get; set; }
	public List<string>					ProdIds { get; set; }

	public string						missionComplete_ = string.Empty;
	/// <summary>
	/// Profile photos keyed by image URL, filled by LoadImage and read by the CreatePhoto methods.
	/// </summary>
	Dictionary<string, Texture2D>		profileImage_ = new Dictionary<string, Texture2D>();

	public bool GuestLogin { get; set; }

	static Database		s_Inst = null;
	/// <summary>
	/// Lazy singleton: it uses an existing Database component if one is in the scene, otherwise
	/// creates a "Database" object with one, and runs Init once for whichever instance it finds or
	/// creates.
	/// </summary>
	public static Database Inst
	{
		get
		{
			if (s_Inst == null)
			{
				s_Inst = FindObjectOfType(typeof(Database)) as Database;
				if(s_Inst == null)
				{
					GameObject goDatabase = new GameObject("Database");
					s_Inst = goDatabase.AddComponent(typeof(Database)) as Database;
				}
				if (s_Inst)
					s_Inst.Init();
			}
			return s_Inst;
		}
	}
	
	/// <summary>
	/// Clearing the static reference on quit means a later call to Inst searches for, or creates,
	/// an instance again.
	/// </summary>
	void OnApplicationQuit()
	{
		s_Inst = null;
	}

	void Init()
	{
		DontDestroyOnLoad(gameObject);

		// When the stored Settings marker differs from the expected string, all settings are
		// erased except the Guid, which is kept or, if absent, generated as 32 hex digits without
		// dashes. The marker is then written, so the wipe does not repeat on the next start.
		if (Settings.GetString("Settings", "empty") != "GlobalPremium1408121840")
		{
			// 하위 버젼의 경우 지우기
			string guid;
			if (Settings.GetString("Guid", "empty") == "empty")
			{
				System.Guid g = System.Guid.NewGuid();
				string GuidString = g.ToString().Replace("-", string.Empty);
				guid = GuidString;
				Settings.SetString("Guid", guid);
			}
			else
			{
				guid = Settings.GetString("Guid", "empty");
			}
			Settings.DeleteAll();
			Settings.SetString("Settings", "GlobalPremium1408121840");
			Settings.SetString("Guid", guid);
			Settings.Flush();
		}

		// The weekly score and the best score both start from the same stored "bestScore" value.
		userInfo.ullWeeklyScore = (uint)Settings.GetInt("bestScore", 0);
		result_.uiBestScore = (uint)Settings.GetInt("bestScore", 0);
		result_.uiBestClear = (uint)Settings.GetInt("BestClear", 0);
		result_.uiBestCombo = (uint)Settings.GetInt("BestCombo", 0);
		
		GuestLogin = false;
	}

	// 아이템 사용시 마다 체크하는 부분.
	public void AddWeightUsage(int weight)
	{
		// Finds the first table entry whose weight matches and bumps its use counter in the stop
		// request; a weight with no entry changes nothing.
		WeightInfo[] items = Table.GetWeightInfo();

		for (int i = 0; i < items.Length; i++)
		{
			if (items[i].WEIGHT == weight)
			{
				// The counters are single bytes, so they stop at 255 instead of wrapping to 0.
				if (result.req.szWeightUse[items[i].ID] < 255)
				{	// table 상의 아이템 id에 강제로 맞춤. 기존 소스상에서 나는 아이디에 할당안함.
					result.req.szWeightUse[items[i].ID]++;
				}
				break;
			}
		}
	}

	public ShopInfo.eType GetShopItemType(uint uiItemID)
	{
		ShopInfo s = Table.GetShopInfoByID(uiItemID);
		if (s == null)
			return ShopInfo.eType.None;
		return s.Type;
	}

	/// <summary>
	/// Returns the first product ID that contains itemID as a substring, or an empty string if none
	/// does.
	/// </summary>
	public string GetProdID(string itemID)
	{
		foreach (string id in ProdIds)
			if (id.Contains(itemID))
				return id;
		return string.Empty;
	}

	/// <summary>
	/// These four helpers return fixed values whatever the state.
	/// </summary>
	public byte GetChargedCurrency()
	{
		return 0x01;
	}

	public byte GetChargeMarket()
	{
		return 0x01;
	}

	public string GetMarket()
	{
		return "google";
	}

	public string GetOS()
	{
		return "android";
	}

	/// <summary>
	/// Runs only when local messages are blocked and the player's own buddy entry has a non-zero
	/// message flag. It then asks the server to change the flag and waits for the reply.
	/// </summary>
	public IEnumerator ProcessKakaoFlag()
	{
		if (!KakaoLocalUser.Instance.messageBlocked)
			yield break;

		int kakaoFlag = buddyList.GetKakaoFlag(Network.Inst.GameID);
		if (kakaoFlag == 0)
			yield break;

		// -1 means no reply yet: the success callback sets 0 and the failure callback stores the
		// error code, which the loop below polls every 0.1 seconds.
		int result = -1;
		byte type = 0;
		byte value = 0;
		Network.Inst.SendUSERFlagChangeREQ((byte)UserFlag.KakaoMessage, 0, (t, v) =>
		{
			result = 0;
			type = t;
			value = v;
		}, e => result = (int)e);
		while (result == -1)
			yield return new WaitForSeconds(0.1f);
		if (result != 0)
		{
			yield return StartCoroutine(UIPopupMgr.ShowError((uint)result));
			yield break;
		}
		// The local flag is updated only when the reply's type is 2.
		if (type == 2)
			buddyList.SetKakaoFlag(Network.Inst.GameID, value);
	}

	/// <summary>
	/// Fetches the player's own world and national ranks first, then clears and reloads the first
	/// rank page. On error code 21006 the three rank fields are set to their maximum values and no
	/// popup is shown.
	/// </summary>
	public IEnumerator ProcessRankList()
	{
		int result = -1;
		byte[] buf = null;
		yield return StartCoroutine(Network.Inst.SendMSNGRankREQ(Network.Inst.GameID, 0, b => { result = 0; buf = b; }, r => result = r));
		if (result != 0)
		{
			if (result == 21006)
			{
				userInfo.uiWorldScoreRank = uint.MaxValue;
				userInfo.uiNationalScoreRank = uint.MaxValue;
				userInfo.ullRankingScore = ulong.MaxValue;
			}
			else
			{
				yield return StartCoroutine(UIPopupMgr.ShowError((uint)result));
			}
		}
		else
		{
			MSNGRankRES res = RawSerializer.ToStruct<MSNGRankRES>(buf);
			userInfo.uiWorldScoreRank = res.uiWorldScoreRank;
			userInfo.uiNationalScoreRank = res.uiNationalScoreRank;
			userInfo.ullRankingScore = res.ullRankingScore;
		}
		// The rank list is cleared even when the first request failed, so the first page is always
		// requested again.
		rankList.Clear();
		result = -1;
		yield return StartCoroutine(Network.Inst.SendMSNGRankListREQ(0, 0, b => { result = 0; buf = b; }, r => result = r));
		if (result != 0)
		{
			yield return StartCoroutine(UIPopupMgr.ShowError((uint)result));
		}
		else
		{
			rankList.Set(buf);
		}
	}

	/// <summary>
	/// lastIndex is the last row shown, so the next page starts one past it; for example, lastIndex
	/// 9 gives start position 10.
	/// </summary>
	public IEnumerator ProcessNextRankList(int lastIndex)
	{
		yield return new WaitForEndOfFrame();
		uint uiStartPos = (uint)(lastIndex + 1);
		if (!rankList.CanRequest(uiStartPos))
			yield break;
		// The position is recorded before the request is sent, so a second call for the same page
		// is refused by CanRequest while the first is still pending.
		rankList.uiRequestedPos = uiStartPos;
		int result = -1;
		byte[] buf = null;
		yield return StartCoroutine(Network.Inst.SendMSNGRankListREQ(0, uiStartPos, b => { result = 0; buf = b; }, r => result = r));
		if (result != 0)
		{
			yield return StartCoroutine(UIPopupMgr.ShowError((uint)result));
			yield break;
		}
		rankList.Set(buf);

		// 랭킹 창의 VirtualList 갱신
		if (SceneMgr.menu.isLive())
		{
			UIMenuMgr.GameObjectLobby um = SceneMgr.menu.Mgr.goLobby;
			if (um != null)
			{
				// The world list's count is pushed into the virtual list of the rank grid so the
				// new rows can be scrolled to.
				EvteRix.Get<UIVirtualList>(um.entireRankGridBuddy).itemCount = rankList.listWorld.Count;
			}
		}
	}

	public void PrepareProfileImage()
	{
		StartCoroutine(PrepareProfileImages());
	}

	/// <summary>
	/// Loads, one at a time, the local user's photo, the photos of both friend lists and the world
	/// rank photos, skipping empty URLs.
	/// </summary>
	IEnumerator PrepareProfileImages()
	{
		if (KakaoLocalUser.Instance.profileImageUrl != string.Empty)
			yield return StartCoroutine(LoadImage(KakaoLocalUser.Instance.profileImageUrl));

		foreach (var item in KakaoFriends.Instance.appFriends)
		{
			if (item.profileImageUrl == string.Empty)
				continue;
			yield return StartCoroutine(LoadImage(item.profileImageUrl));
		}
		foreach (var item in KakaoFriends.Instance.friends)
		{
			if (item.profileImageUrl == string.Empty)
				continue;
			yield return StartCoroutine(LoadImage(item.profileImageUrl));
		}
		foreach (var item in rankList.listWorld)
		{
			if (item.szImgUrl == string.Empty)
				continue;
			yield return StartCoroutine(LoadImage(item.szImgUrl));
		}
	}

	/// <summary>
	/// A cached image is stored under its URL at once. Otherwise the image is downloaded, added to
	/// the dictionary and saved to the cache, with 0.1 second pauses between steps.
	/// </summary>
	IEnumerator LoadImage(string profileImageUrl)
	{
		var wait = new WaitForSeconds(0.1f);
		Texture2D texture = null;
		if (ImageLoader.IsCached(profileImageUrl, out texture))
		{
			profileImage_[profileImageUrl] = texture;
			yield return wait;
			yield break;
		}

		WWW www = new WWW(profileImageUrl);
		yield return www;
		// A failed download, or data that is not an image, keeps no photo and caches nothing.
		texture = ImageLoader.Downloaded(www);
		if (texture == null)
			yield break;
		profileImage_.Add(profileImageUrl, texture);
		yield return wait;

		ImageLoader.Save(profileImageUrl, texture);
		yield return wait;
	}

	/// <summary>
	/// Shows the stored photo for the URL, or the empty frame sprite when no photo has been loaded
	/// for it.
	/// </summary>
	public void CreatePhotoForRank(UISprite frame, string profileImageUrl)
	{
		if (profileImage_.ContainsKey(profileImageUrl))
			SetPhoto(frame, profileImage_[profileImageUrl], profileImageUrl, false);
		else
			frame.spriteName = "Menu_Frame_Photo_empty";
	}
	/// <summary>
	/// Uses the photo assigned to the given level in the experience table, keyed by the level
	/// number.
	/// </summary>
	public void CreatePhotoForRank(UISprite frame, byte ucLevel)
	{
		SetPhoto(frame, Table.GetExpInfo(ucLevel).Photo, ucLevel.ToString(), false);
	}

	/// <summary>
	/// Buddies are looked up by their login ID; anyone else falls back to the world rank list's
	/// image URL.
	/// </summary>
	public void CreatePhoto(UISprite frame, ulong ullGameID, bool applySize = false)
	{
		if (buddyList.IsExistByGID(ullGameID))
			CreatePhoto(frame, buddyList.GetLoginID(ullGameID), applySize);
		else
			CreatePhotoForRank(frame, rankList.GetProfileImageUrl(ullGameID));
	}

	/// <summary>
	/// A user with no URL, or whose photo has not been loaded yet, gets the empty frame sprite.
	/// </summary>
	public void CreatePhoto(UISprite frame, string userId, bool applySize = false)
	{
		string profileImageUrl = KakaoFriends.Instance.GetProfileImageUrl(userId);
		if (profileImageUrl != string.Empty && profileImage_.ContainsKey(profileImageUrl))
			SetPhoto(frame, profileImage_[profileImageUrl], profileImageUrl, applySize);
		else
			frame.spriteName = "Menu_Frame_Photo_empty";
	}

	/// <summary>
	/// The key of the photo last applied is kept in a TextData on the frame's "photo" child, so a
	/// call with the same key returns early without rebuilding the texture or material.
	/// </summary>
	private void SetPhoto(UISprite frame, Texture2D photo, string key, bool applySize)
	{
		TextData prev = EvteRix.Get<TextData>(frame.gameObject, "photo");
		if (prev != null && prev.text == key)
			return;

		// The photo widget is created on first use, one depth below the frame.
		UITexture texture = EvteRix.Get<UITexture>(frame.gameObject, "photo");
		if (texture == null)
		{
			texture = NGUITools.AddWidget<UITexture>(frame.gameObject);
			texture.name = "photo";
			texture.depth = frame.depth - 1;
		}
		texture.mainTexture = photo;
		// With applySize the photo takes the frame's size; otherwise the frame gets the photo
		// sprite and the photo is fixed at 68 by 68.
		if (applySize)
		{
			texture.width = frame.width;
			texture.height = frame.height;
		}
		else
		{
			frame.spriteName = "Menu_Frame_Photo";
			texture.width = 68;
			texture.height = 68;
		}
		// The mask shader combines the photo with the frame's alpha texture. A new material is
		// made on every change, and the one it replaces is destroyed.
		Material mat = new Material(Shader.Find("Unlit/Transparent Colored with Mask"));
		if (mat == null)
			return;
		mat.SetTexture("_MainTex", texture.mainTexture);
		mat.SetTexture("_AlphaTex", Resources.Load("UI/Texture/Menu_Frame_Alpha_01") as Texture2D);
		if (texture.material != null)
			Destroy(texture.material);
		texture.material = mat;
		
		// The key is stored only after the material is set; if the material step returns early, no
		// key is stored.
		if (prev == null)
			prev = EvteRix.Add<TextData>(texture.gameObject);
		prev.text = key;
	}
}
