// The billing JSON the game builds (SimpleJSON replacement) and a touch on a row button made by InGrid (NGUI replacement).
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class NguiTests
{
	[Fact]
	public void GoogleBillingParamsLeaveOutEmptyValues()
	{
		TestEnv.Init();
		var ids = new List<string> { "star_10", "star_30" };
		Assert.Equal("{\"action\":\"Init\",\"publicKey\":\"KEY\",\"skuIds\":[\"star_10\",\"star_30\"]}",
			new BillingParamGoogleInit("KEY", ids).getParamString());
		// An empty or null key and an empty or null sku list are each left out, leaving only the
		// action.
		Assert.Equal("{\"action\":\"Init\"}", new BillingParamGoogleInit("", new List<string>()).getParamString());
		Assert.Equal("{\"action\":\"Init\"}", new BillingParamGoogleInit(null, null).getParamString());

		Assert.Equal("{\"action\":\"Purchase\",\"productId\":\"star_10\",\"extraData\":\"77\"}",
			new BillingParamGooglePurchase("star_10", "77").getParamString());
		// A null extraData is kept and written as JSON null, while an empty productId below drops
		// everything but the action.
		Assert.Equal("{\"action\":\"Purchase\",\"productId\":\"star_10\",\"extraData\":null}",
			new BillingParamGooglePurchase("star_10", null).getParamString());
		Assert.Equal("{\"action\":\"Purchase\"}", new BillingParamGooglePurchase("", "77").getParamString());
	}

	/// <summary>
	/// Exposes InGrid's protected Create_button to the test; onPick and onPickLater are private, so
	/// the buttons reach them only by the handler name passed in.
	/// </summary>
	class PickRow : InGrid
	{
		public int picks;
		public bool pickedLater;

		public void Make(GameObject button, string handler) { Create_button(button, handler); }

		void onPick() { picks++; }

		IEnumerator onPickLater()
		{
			// pickedLater becomes true only after at least 0.1 s of game time has passed.
			yield return new WaitForSeconds(0.1f);
			pickedLater = true;
		}
	}

	[Fact]
	public void ClickOnRowButtonReachesRowHandler()
	{
		TestEnv.Init();
		PickRow row = new GameObject("row").AddComponent<PickRow>();
		UISprite pick = NGUITools.AddWidget<UISprite>(row.gameObject);
		UISprite later = NGUITools.AddWidget<UISprite>(row.gameObject);
		row.Make(pick.gameObject, "onPick");
		row.Make(later.gameObject, "onPickLater");
		// One frame runs before any simulated touch.
		Host.Frame(0.02f);

		UICamera.SimulateClick(pick.gameObject);
		Assert.Equal(1, row.picks);
		UICamera.SimulateDrag(pick.gameObject, new Vector2(0f, 40f));
		// A 40-unit drag counts as a drag, not a click, so the handler is not called again.
		Assert.Equal(1, row.picks);

		// A handler that is a coroutine runs on over the next frames.
		UICamera.SimulateClick(later.gameObject);
		Assert.False(row.pickedLater);
		// Ten frames of 0.02 s give 0.2 s of game time, past the coroutine's 0.1 s wait.
		for (int i = 0; i < 10; i++) Host.Frame(0.02f);
		Assert.True(row.pickedLater);

		// A button whose collider is off (UIButton.isEnabled = false) takes no touch.
		pick.gameObject.AddComponent<UIButton>().isEnabled = false;
		UICamera.SimulateClick(pick.gameObject);
		// The disabled button takes no click, so the count stays at 1.
		Assert.Equal(1, row.picks);
	}
}
