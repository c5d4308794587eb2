/*
 * Drives the in-game store through simulated clicks and billing callbacks. OpenStore reaches the
 * store from stage select by asking to unlock a stage without the cash, and Rows with Shown
 * flatten each product row into a string of its active labels and sprites so the whole list
 * compares at once. Android.PayNext makes the next purchase succeed, otherwise it is canceled.
 * Purchases resolve through OnIabPurchased messages to core-singleton, and results are checked in
 * Android.Events, profile fields and the message box label.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class StoreTests
{
	const string Row = "charge_item(Clone)";

	// From stage select, the next (locked) stage's unlock without the cash, then yes: the store.
	static void OpenStore()
	{
		Play.Click("unlock_button");
		Play.Click("BTN_YES");
	}

	static List<Transform> Rows()
	{
		Transform t = Play.Find("charge_scrollview").transform;
		return Enumerable.Range(0, t.childCount).Select(t.GetChild).ToList();
	}

	// A row's active parts in order: label texts, sprite names, else the part's name.
	static string Shown(Transform t)
	{
		string s = "";
		foreach (Transform c in t)
			if (c.gameObject.activeSelf)
				s += " " + (c.GetComponent<UILabel>() != null ? c.GetComponent<UILabel>().text : c.GetComponent<UISprite>().spriteName ?? c.name) + Shown(c);
		return s;
	}

	static bool Logged(string start)
	{
		// Matched by prefix because logged events carry trailing fields such as uid.
		return Android.Events.Any(e => e.StartsWith(start));
	}

	[Fact]
	public void J20_Store()
	{
		Play.Start();
		Profile p = Core.Instance.Profile;
		Program.Command("drag list -630");
		OpenStore();
		// The store replaces the stage-select UI root, which comes back when the store closes.
		Assert.Null(Play.Find("ScenList UI Root (2D)"));
		Assert.Equal(new[] {
			" $0.99 icon_cash 20", " $4.99 icon_cash 110 hot", " $9.99 icon_cash 240 deal extra 20", " $24.99 icon_cash 650 hot deal extra 30",
			" $0.99 icon_coin 50", " $4.99 icon_coin 300 hot", " $9.99 icon_coin 650 deal extra 10", " $19.99 icon_coin 1400 hot deal extra 20",
			" $1.99 image" }, Rows().Select(Shown));

		// The last row removes ads: unpaid, the purchase is logged as canceled and gives nothing.
		Play.Click(Row);
		Assert.True(Logged("purchaseCanceled2 sku,com.bratator.coinrush.removead,"));
		Assert.Equal(0, p.RemoveAdd);
		Android.PayNext();
		Play.Click(Row);
		Assert.True(Logged("purchaseSuccess2 sku,com.bratator.coinrush.removead,"));
		Assert.Equal(new[] { 1, 1 }, new[] { p.RemoveAdd, p.buys });
		Assert.Equal("You have removed Ads successfully!", Play.Label("MSBLabel"));
		Play.Click("BTN_OK");

		// The same order answered again is refused.
		Engine.UnitySendMessage("core-singleton", "OnIabPurchased", Android.Paid[0]);
		Engine.Run(0.1f);
		Assert.True(Logged("purchaseFailed2 sku,com.bratator.coinrush.removead,buys,1,level,1,uid,"));
		Assert.Contains(Android.Events, e => e.Contains("usedOrderId"));
		Assert.Equal(1, p.buys);
		Assert.Null(Play.Find("MSBLabel"));

		Play.Click("close_button");
		Assert.Null(Play.Find("charge_scrollview"));
		Assert.NotNull(Play.Find("ScenList UI Root (2D)"));

		// Again: the remove-ad row is gone; 20 cash bought once.
		OpenStore();
		List<Transform> rows = Rows();
		Assert.Equal(8, rows.Count);
		Android.PayNext();
		rows[0].SendMessage("OnClick");
		Engine.Run(0.1f);
		// The 20-cash pack takes cash from the starting 10 to 30, and buys counts both purchases.
		Assert.Equal(new[] { 30, 2 }, new[] { p.Cash, p.buys });
		Assert.StartsWith("You have bought", Play.Label("MSBLabel"));
		Play.Click("BTN_OK");
		Program.Command("key Escape");
		Assert.Null(Play.Find("charge_scrollview"));
		Assert.NotNull(Play.Find("ScenList UI Root (2D)"));
		Play.Restart();
		// Cash, purchase count and the remove-ad flag all come back from the save after restart.
		Assert.Equal(new[] { 30, 2, 1 }, new[] { Core.Instance.Profile.Cash, Core.Instance.Profile.buys, Core.Instance.Profile.RemoveAdd });
	}

	[Fact]
	public void Store_BillingSetupNotReadyOrFailed()
	{
		// Each setup state shows its own message, and no purchaseStart2 event is logged for
		// either.
		foreach ((int? setup, string msg) in new (int?, string)[] {
			(null, "Purchasing not ready, please try again later."),
			(3, "Google wallet is not available now. Please check your google wallet account.") }) {
			Android.Setup = setup;
			Play.Start();
			Program.Command("drag list -630");
			OpenStore();
			Play.Click(Row);
			Assert.Equal(msg, Play.Label("MSBLabel"));
			Assert.False(Logged("purchaseStart2"));
		}
	}

	[Fact]
	public void Store_WrongPayloadAndCoinEntry()
	{
		Play.Start();
		Core core = Core.Instance;
		// A purchase whose payload is "forged" is rejected, so cash stays at its starting 10.
		Engine.UnitySendMessage("core-singleton", "OnIabPurchased", Android.PurchaseJson("com.bratator.coinrush.cash20", "forged"));
		Engine.Run(0.1f);
		Assert.True(Logged("purchaseFailed2 sku,com.bratator.coinrush.cash20,"));
		Assert.False(Logged("purchaseSuccess2"));
		Assert.Equal(10, core.Profile.Cash);

		// Opened for coins, the list jumps to the coin packs (then back, by its own test2).
		foreach (string entry in new[] { "unlockScene", "outOfCoin", "addCoin" }) {
			core.chargeEntery = entry;
			core.pushScene("charge", () => { });
			// Two steps let the pushed charge scene build before its position is read.
			Engine.Step();
			Engine.Step();
			// Coin entries start the list at -0.6 * 8 * 240 = -1152, unlockScene at 0; the last
			// argument is the decimal precision.
			Assert.Equal(entry == "unlockScene" ? 0 : -0.6f * 8 * 240, Play.Find("charge_scrollview").transform.localPosition.x, 2);
			Engine.Step();
			Assert.Equal(0, Play.Find("charge_scrollview").transform.localPosition.x);
			Play.Click("close_button");
		}
	}
}
