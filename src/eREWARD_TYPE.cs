/// <summary>
/// Reward kinds in SHOPWeeklyAttendRES.uiRewardType. Item and gold have the codes the gift draw
/// uses (1 and 4, UIMenuMgr.SetGiftInfo and RND_TBL); cash, the stars, is 2.
/// </summary>
public enum eREWARD_TYPE : uint
{
	ITEM = 1,
	CASH = 2,
	GOLD = 4,
}
