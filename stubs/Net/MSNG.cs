// Stands in for the missing packet library: the messenger (MSNG) packet records, laid out for
// RawSerializer (Marshal). List replies are a header record followed by uiCount nested records.
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class MSNGAnnounceRES
{
	public uint uiCount;

	[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
	public class Message
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string szURL;
	}
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class MSNGBuddyAddREQ
{
	public uint uiCount;
	public uint uiReserved;

	[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
	public class User
	{
		public ulong ullLoginID;
	}
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class MSNGBuddyDeleteREQ
{
	public uint uiCount;
	public uint uiReserved;

	[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
	public class User
	{
		public ulong ullGameID;
	}
}

/// <summary>
/// One page of usTotPage; the list holds the player too. tLast*Time are seconds left before the
/// next seed or boast may go to that buddy (0 = now).
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class MSNGBuddyListRES
{
	public uint uiCount;
	public ushort usTotPage;

	[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
	public class Buddy
	{
		public ulong ullFriendGID;
		public ulong ullLoginID;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szFriendNick;
		public byte ucLevel;
		public uint uiCurScore;
		public uint uiLastGameScore;
		public uint uiTrophy;
		public uint uiInviteCnt;
		public byte ucHeartFlag;
		public byte ucKakaoFlag;
		public byte ucChallengeFlag;
		public long tLastHeartTime;
		public long tLastBoastTime;
	}
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class MSNGChallengeCancelREQ
{
	public ulong ullMsgIdx;
	public ulong ullReqGameID;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class MSNGChallengeCancelRES
{
	public ulong ullMsgIdx;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class MSNGChallengeCountCheckREQ
{
	public ulong ullReqGameID;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class MSNGChallengeCountCheckRES
{
}

/// <summary>
/// uiMsgType: 1 sent and waiting for the opponent, 2 received and open to answer, 3 answered, result ready.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class MSNGChallengeListRES
{
	public uint uiCount;
	public ushort usTotPage;

	[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
	public class Challenge
	{
		public ulong ullMsgIdx;
		public ulong ullReqGameID;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szReqNickName;
		public uint uiReqLevel;
		public uint uiMsgType;
	}
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class MSNGChallengeResultREQ
{
	public ulong ullMsgIdx;
	public ulong ullReqGameID;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class MSNGChallengeResultRES
{
	public ulong ullReqGameID;
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szReqNickName;
	public uint uiReqLevel;
	public uint uiReqScore;
	public uint uiMyScore;
	public uint uiResult;
	public uint uiGetGold;
	public uint uiGetTrophy;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class MSNGMessageConfirmREQ
{
	public ulong ullMsgIdx;
	public byte ucYorNFlag;
	public byte ucMsgType;
	public byte ucChallengeRst;
	public byte ucTrophyCnt;
	public uint uiItemID;
	public uint uiValue;
	public ulong ullExp;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class MSNGMessageConfirmRES
{
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szReqNickName;
	public uint uiValue;
}

/// <summary>
/// ucMsgType: 1 a seed, 2 a gift (uiItemID a SHO_CAS_TBL id, uiValue how many). A sender id of 2 is a coupon.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class MSNGMessageListRES
{
	public uint uiCount;
	public ushort usTotPage;

	[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
	public class Message
	{
		public ulong ullMsgIdx;
		public ulong ullReqFriendGID;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szReqNickName;
		public byte ucMsgType;
		public uint uiItemID;
		public uint uiValue;
		public long tSendTime;
	}
}

/// <summary>
/// ucMsgType: 1 a seed, 2 a gift, 6 an invite (no target). A gift paid in money carries the
/// verified order id in szChargeID and its price in uiCharge; uiCharge 0 pays in stars.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class MSNGMessageSendREQ
{
	public ulong ullTargetGID;
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szNickName;
	public byte ucMsgType;
	public uint uiItemID;
	public uint uiValue;
	public ulong ullExp;
	public byte ucChallengeRst;
	public byte ucChargedCurrency;
	public byte ucChargeMarket;
	public uint uiCharge;
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string szChargeID;
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string szSubTitle;
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string szDesc;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class MSNGMessageSendRES
{
	public ushort usRemainTime;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class MSNGRankListREQ
{
	public uint uiNationCode;
	public uint uiStartPos;
}

/// <summary>
/// usNationCode 0 is the world list.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class MSNGRankListRES
{
	public uint uiCount;
	public ushort usNationCode;

	[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
	public class User
	{
		public ushort usRank;
		public ulong ullGameID;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szNickName;
		public uint uiLevel;
		public uint uiCurScore;
		public uint uiTrophy;
		public byte ucChallengeFlag;
		public uint uiImgFlag;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string szImgUrl;
	}
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class MSNGRankREQ
{
	public ulong ullGameID;
	public uint uiNationCode;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class MSNGRankRES
{
	public uint uiWorldScoreRank;
	public uint uiNationalScoreRank;
	public ulong ullRankingScore;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class MSNGRemainTimeRES
{
}

/// <summary>
/// Last week's standing among buddies, sent at the first login of a week.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class MSNGWeeklyRankNotify
{
	public ushort usMyRank;
	public ushort usDefeatCount;
	public uint uiMyScore;
	public uint uiChallengeWin;
	public uint uiCount;

	[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
	public class Buddy
	{
		public ulong ullGameID;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szNickName;
		public byte ucLevel;
		public uint uiLastScore;
	}
}
