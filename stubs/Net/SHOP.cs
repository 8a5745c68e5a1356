// Stands in for the missing packet library: the shop (SHOP) packet records, laid out for
// RawSerializer (Marshal) with fixed-size strings and arrays.
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class SHOPCashBuyREQ
{
	public uint uiBuyCash;
	public uint uiCharge;
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string szChargeID;
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string szMarket;
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string szOS;
	public byte ucChargedCurrency;
	public byte ucChargeMarket;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class SHOPCashBuyRES
{
	public uint uiOwnCash;
}

/// <summary>
/// The invite reward notify: what was earned and the new totals.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class SHOPCashInfoUpdateRES
{
	public uint uiEarnGold;
	public uint uiEarnHeart;
	public uint uiGold;
	public uint uiHeart;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class SHOPCouponInputREQ
{
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szCouponID;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class SHOPCurrencyExchangeREQ
{
	public uint uiSpentCash;
	public uint uiBuyGold;
	public uint uiBuySeed;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class SHOPCurrencyExchangeRES
{
	public uint uiCash;
	public uint uiGold;
	public uint uiSeed;
}

/// <summary>
/// uiDQNum is today's MIS_TBL mission (0 = none) and uiDQCnt the progress on it.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class SHOPDailyMissionRES
{
	public uint uiDQNum;
	public uint uiDQCnt;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class SHOPDailyMissionPayRES
{
	public uint uiEarnCash;
	public uint uiEarnGold;
	public uint uiOwnCash;
	public uint uiOwnGold;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class SHOPFriendPointNOTIFY
{
	public uint uiFriendPnt;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class SHOPGiftDrawREQ
{
	public uint uiSelected;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class SHOPGiftDrawRES
{
	public uint uiItemID;
	public uint uiItemCnt;
	public uint uiAddGold;
	public uint uiGold;
	public uint uiFriendPnt;
}

/// <summary>
/// Followed in the body by uiItemCnt Item records.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class SHOPItemBuyREQ
{
	public uint uiItemCnt;

	[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
	public class Item
	{
		public uint uiItemID;
		public uint uiItemValue;
		public uint uiSpentCash;
		public uint uiSpentGold;
	}
}

/// <summary>
/// The balances after the purchase.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class SHOPItemBuyRES
{
	public uint uiCash;
	public uint uiGold;
}

[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class SHOPLevelUpBonusNOTI
{
}

/// <summary>
/// uiAttendCnt is today's day (1..7); the reward arrays hold the week's rewards at indices 1..7.
/// Reward types are eREWARD_TYPE: 1 item (value = item id), 2 stars, 4 gold.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
public class SHOPWeeklyAttendRES
{
	public uint uiAttendCnt;
	public uint uiItemID;
	public uint uiItemCnt;
	public uint uiAddGold;
	public uint uiGold;
	public uint uiAddCash;
	public uint uiCash;
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public uint[] uiRewardType;
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public uint[] uiRewardValue;
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public uint[] uiRewardCount;
}
