using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Google billing through the Android bridge's stand-in, which answers every purchase unpaid.
/// (MobileManager's country answer reaching UILoadMgr.RecvCountryIso is LoadTests' country test.)
/// </summary>
public class BillingTests
{
	[Fact]
	public void StarPurchase_EndsInThePurchaseFailedMessage_WhenBillingAnswersUnpaid()
	{
		// A seeded player, so the menu tutorial of a new one stays out of the way.
		TestEnv.Init();	// the data folder and Settings before the first TestGame
		Settings.SetBool("doNotShowToday", false);
		string profile = Path.Combine(TestEnv.DataPath, "KakaoProfile.txt");
		File.WriteAllText(profile, "me|10002|Mina||talk-10002|false\nfriend|10001|Me|app||false|true\n"
			+ "friend|10003|Joon|app||false|true\nfriend|10004|Sora|app||false|true\n");
		try
		{
			using (var game = new TestGame())
			{
				game.Click("btnTnC");
				game.Click("btnKakao");
				game.Click("popupAnnounce/frame/btnBack");
				Assert.True(game.RunUntil(() => { Program.Command("click load/Title"); return game.Has("lobbyGroup/lobby/btnStart"); }));
				game.Click("popupWeeklyRank/btnBack");
				game.Click("popupAttendCheck/btnOk");
				uint stars = Database.userInfo.Cash;

				game.Click("btnStarShop");
				game.Click("GridStar/0001/btnBuy");
				game.Click("popupImageYesNo/btnYes");
				Assert.True(game.RunUntil(() => game.Has("popupYes/text")));
				string screen = game.Show();
				Assert.Contains("popupYes/text: Purchase Error - ", screen);
				Assert.Contains("btnStarShop/StarGem: 12\n", screen);
				Assert.Equal(stars, Database.userInfo.Cash);
				Assert.Empty(Host.Errors);
			}
		}
		finally { File.Delete(profile); }
	}
}
