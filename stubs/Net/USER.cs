// Stands in for the missing packet library: the USER service packet records, laid out for
// RawSerializer (Marshal) with fixed-size strings and arrays.
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class USERInfoREQ
{
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string szLoginID;
	public uint uiNationCode;
}

/// <summary>
/// uiNextHeartSec is the seconds left until the next seed (0 when full).
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class USERInfoRES
{
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szNickName;
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szInGameNick;
	public uint uiGold;
	public uint uiCash;
	public uint uiHeart;
	public uint uiNextHeartSec;
	public ushort usHeartDuration;
	public uint uiFriendPnt;
	public uint uiLevel;
	public ulong ullExp;
	public ulong ullWeeklyScore;
	public uint uiWeeklyRank;
	public uint uiTrophy;
	public byte ucTutorial;
	public byte ucAddSec;
	public byte ucAddSecFlag;
	public byte ucGameStatus;
	public ushort usNationCode;
	public long tCashBuy;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class USERAdditionalInfoRES
{
	public ulong ullMaxScore;
	public ulong ullEarnedGold;
	public ulong tTotalPlay;
	public uint uiPlayCnt;
	public uint uiCombo;
	public uint uiWeekly1st;
	public uint uiWeekly2nd;
	public uint uiWeekly3rd;
	public uint uiWeekly4th;
	public uint uiWeekly5th;
	public ushort usWinRewardGold;
	public ushort usWinRewardTrophy;
	public ushort usLoseRewardGold;
	public byte ucImgFlag;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class USERNicknameChangeREQ
{
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szNickName;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class USERNicknameChangeRES
{
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szNickName;
}

/// <summary>
/// ucGameType: 0 a normal game, 1 a game that challenges ullReqGameID, 2 answering challenge ullMsgIdx.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class USERGameStartREQ
{
	public byte ucGameType;
	public ulong ullMsgIdx;
	public ulong ullReqGameID;
	public uint uiReqLevel;
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szReqNickName;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class USERGameStartRES
{
	public uint uiGoldValue;
	public uint uiSilverValue;
}

/// <summary>
/// szWeightUse counts the weights dropped, indexed by weight id (8 entries).
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class USERGameStopREQ
{
	public uint uiGetScore;
	public uint uiExp;
	public uint uiLapTime;
	public uint uiCombo;
	public uint uiFrog;
	public uint uiChick;
	public uint uiRandBox;
	public ushort usGetGold;
	public ushort usGetSilver;
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public byte[] szWeightUse;
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string szImgUrl;
}

/// <summary>
/// uiUpLevel is the new level after a level-up, else 0. For a challenge answer uiResult 1 is a win.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class USERGameStopRES
{
	public byte ucGameType;
	public uint uiGetScore;
	public uint uiFinalScore;
	public uint uiLevelScore;
	public uint uiFinalGold;
	public uint uiExp;
	public uint uiCombo;
	public uint uiUpLevel;
	public uint uiUpBonusCash;
	public uint uiResult;
	public uint uiReqScore;
	public uint uiReqLevel;
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szReqNick;
	public uint uiChallengeGold;
	public uint uiGetTrophy;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class USERItemListREQ
{
	public uint uiType;
}

/// <summary>
/// Followed in the body by uiItemCnt Item records.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class USERItemListRES
{
	public uint uiItemCnt;

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct Item
	{
		public uint uiItemID;
		public uint uiRemainCnt;
		public long tCreated;
	}
}

/// <summary>
/// Followed in the body by uiItemCnt Item records.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class USERItemUseREQ
{
	public uint uiItemCnt;

	[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
	public class Item
	{
		public uint uiItemID;
		public uint uiItemValue;
	}
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class USERItemUseRES
{
}

/// <summary>
/// ucFlagType: 1 accepts seeds, 2 Kakao messages, 3 accepts challenges, 4 profile image shown.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class USERFlagChangeREQ
{
	public byte ucFlagType;
	public byte ucFlagValue;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class USERFlagChangeRES
{
	public byte ucFlagType;
	public byte ucFlagValue;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class USERBuddyInfoREQ
{
	public ulong ullGameID;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class USERBuddyInfoRES
{
	public ulong ullGameID;
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szNickName;
	public uint uiLevel;
	public ulong ullMaxScore;
	public uint uiLastGameScore;
	public uint uiCombo;
	public uint uiFrog;
	public uint uiChick;
	public uint uiRandBox;
	public uint uiWeekly1st;
	public uint uiWeekly2nd;
	public uint uiWeekly3rd;
	public uint uiWeekly4th;
	public uint uiWeekly5th;
}
