using UnityEngine;
using Xunit;

/// <summary>The program starts from its first scene, as the README's start command runs it.</summary>
public class StartTests
{
	[Fact]
	public void Start_ShowsTheTermsScreenWithItsButton()
	{
		using (var game = new TestGame())
		{
			game.Run(10);
			string screen = game.Show();
			Assert.Contains("[button] UILoadMgr/UI Root (2D)/ui_load/center/load/TnC/pos/background/btnTnC (onTnCOk)", screen);
			Assert.Empty(Host.Errors);
		}
	}
}
