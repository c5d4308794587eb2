using System;
using System.IO;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using Xunit;

public class ServerTests
{
	// Starts with the server giving its config; restores the built-in tables after.
	static void WithConfig(Action body)
	{
		object[] tables = { Const.SKUS, Const.SKU_COINS, Const.SKU_CASH, Const.SKU_PRICES, Const.CHARGE_SCENE_COIN_DRAG_AMOUNT };
		Host.Server.ConfigFails = false;
		try {
			Play.Start();
			body();
		} finally {
			Host.Server.ConfigFails = true;
			Const.SKUS = (string[])tables[0];
			Const.SKU_COINS = (int[])tables[1];
			Const.SKU_CASH = (int[])tables[2];
			Const.SKU_PRICES = (string[])tables[3];
			Const.CHARGE_SCENE_COIN_DRAG_AMOUNT = (float)tables[4];
		}
	}

	// Real HTTP: frames run until it is done (the first request of a process takes longest).
	static void Wait(Func<bool> done)
	{
		Assert.True(Engine.RunUntil(done, 100f));
	}

	// This player's logs of that key, once the server has them.
	static JSONNode[] Logs(string key, int count = 1)
	{
		string uid = Core.Instance.Profile.UserId;
		Func<JSONNode[]> mine = () => Host.Server.Logs.Where(l => l["key"].Value == key && l["params"]["uid"].Value == uid).ToArray();
		Wait(() => mine().Length >= count);
		return mine();
	}

	static bool Ready(string id)
	{
		Core.SpecialOffer o = Core.Instance.activeOffer;
		return o != null && o.id == id && o.icon_tex != null && o.msg_tex != null && o.btn_tex != null;
	}

	static Transform OfferButton()
	{
		return Play.Find("special_offer")?.transform;
	}

	static void Offer(string button)
	{
		Play.Click("special_offer");
		Play.Click(button);
		Assert.Null(Play.Find("SpecialOfferDialog(Clone)"));
		Assert.False(Core.Instance.mainGame.Paused);
	}

	[Fact]
	public void J23_ServerConfigAndSpecialOffers()
	{
		WithConfig(() => {
			Core core = Core.Instance;
			Wait(() => Ready("starter"));
			Assert.Contains("serverConfig state,ok", Android.Events);
			Assert.Equal("12,8", Android.UpdateChecks.Single());
			Assert.Equal(7, Const.SKUS.Length);
			Assert.Equal(new[] { "com.bratator.coinrush.cash25", "$0.99" }, new[] { Const.SKUS[0], Const.SKU_PRICES[0] });
			Assert.Equal(new[] { 25, 330 }, new[] { Const.SKU_CASH[0], Const.SKU_COINS[4] });
			Assert.Equal(0.5f, Const.CHARGE_SCENE_COIN_DRAG_AMOUNT);
			Assert.Equal(500, core.getSkuDetail("com.bratator.coinrush.starter").Coins);
			// The spring offer ranks first but its dates are past: the starter offer is picked, its images fetched.
			Assert.Equal(new[] { "spring2011", "starter", "visit" }, core.specialOffers.Select(o => o.id));
			Core.SpecialOffer offer = core.activeOffer;

			// In the game: its button with the timer, and its dialog popped up.
			MainGame game = Play.Enter();
			Assert.Same(offer.icon_tex, OfferButton().GetComponent<UITexture>().mainTexture);
			Assert.Matches("^4[78]:[0-5][0-9]:[0-5][0-9]$", OfferButton().Find("timer_label").GetComponent<UILabel>().text);
			GameObject dialog = Play.Find("SpecialOfferDialog(Clone)");
			Assert.Same(offer.msg_tex, dialog.transform.Find("bg").GetComponent<UITexture>().mainTexture);
			Assert.Same(offer.btn_tex, dialog.transform.Find("btn_buy").GetComponent<UITexture>().mainTexture);
			// Its timer's end closes it as its close button does: a tap drops a coin again.
			dialog.transform.Find("timer_label").GetComponent<CountTimer>().setTimeSeconds(1);
			Wait(() => Play.Find("SpecialOfferDialog(Clone)") == null);
			int coins = core.Profile.Coins;
			Program.Command("tap 320 668");
			Assert.Equal(coins - 1, core.Profile.Coins);
			// Buy goes to billing, which answers canceled: nothing bought, the offer stays.
			Offer("btn_buy");
			Assert.Contains(Logs("purchase", 2), l => l["params"]["state"].Value == "canceled");
			Assert.Equal(0, core.Profile.getItemCount("sku-com.bratator.coinrush.starter"));
			Assert.Same(offer, core.activeOffer);

			// A new session: no popup past its count; two seconds left, its timer's end picks the URL offer.
			Play.Restart();
			Wait(() => Ready("starter"));
			Core.Instance.Profile.offerTimes["starter"] = Core.getTimeSeconds() - 2 * 24 * 3600 + 2;
			game = Play.Enter();
			Assert.Null(Play.Find("SpecialOfferDialog(Clone)"));
			Assert.Matches("^00:00:0[0-2]$", OfferButton().Find("timer_label").GetComponent<UILabel>().text);
			Wait(() => Ready("visit") && Play.Find("SpecialOfferDialog(Clone)") != null);
			Assert.Same(Core.Instance.activeOffer.icon_tex, OfferButton().GetComponent<UITexture>().mainTexture);
			Assert.False(OfferButton().Find("timer_label").GetComponent<UILabel>().enabled);
			Play.Click("btn_close");
			// Its URL opens and is counted; at its limit of two the offer is gone.
			Offer("btn_buy");
			Assert.Equal(new[] { "https://www.example.com/news" }, Android.Urls);
			Assert.Equal(1, Core.Instance.Profile.getItemCount("click-visit"));
			Assert.NotNull(OfferButton());
			Offer("btn_buy");
			Assert.Equal(2, Android.Urls.Count);
			Assert.Null(Core.Instance.activeOffer);
			Assert.Null(OfferButton());
		});
	}

	[Fact]
	public void ConfigTheServerCannotGiveLeavesBuiltInTables()
	{
		string[] skus = Const.SKUS;
		Play.Start();
		Wait(() => Android.Events.Contains("serverConfig state,ioerror"));
		Assert.Same(skus, Const.SKUS);
		Assert.Equal(9, Const.SKUS.Length);
		Assert.Null(Core.Instance.serverConfig);
		Assert.Null(Core.Instance.specialOffers);
		Assert.Null(Core.Instance.activeOffer);
	}

	[Fact]
	public void J24_ServerLogs()
	{
		Play.Start();
		Core core = Core.Instance;
		JSONNode login = Logs("login").Single();
		Assert.Equal("log", login["action"].Value);
		Assert.Equal("100", login["params"]["coin"].Value);

		// Without the cash, the unlock's confirm opens the store: a purchase there is logged, canceled.
		Program.Command("drag list -630");
		Play.Click("unlock_button");
		Play.Click("BTN_YES");
		Play.Click("charge_item(Clone)");
		Assert.Equal(new[] { "canceled", "start" }, Logs("purchase", 2).Select(l => l["params"]["state"].Value).Order());
		Play.Click("close_button");

		// A stage unlocked for cash logs the cash used; a folder in the way of the save's temp file fails its save.
		string tmp = Path.Combine(Play.DataPath, Const.TEMP_SAVE_FILENAME);
		Directory.CreateDirectory(tmp);
		core.Profile.Cash = 500;
		Play.Click("unlock_button");
		Play.Click("BTN_YES");
		JSONNode cash = Logs("use_cash").Single();
		Assert.Equal(new[] { "unlock-1", "100", "400" }, new[] { cash["params"]["what"].Value, cash["params"]["price"].Value, cash["params"]["cash"].Value });
		Assert.Equal("unlockScene", Logs("saveFailed").Single()["params"]["from"].Value);
		Directory.Delete(tmp);

		// In the game: a box opened with its key, then a level up.
		Play.Enter("china");
		Play.Bingo("golden_tb");
		Play.Click("tbox_btn_open");
		JSONNode box = Logs("tbox").Single();
		Assert.Equal(new[] { "True", "0" }, new[] { box["params"]["open"].Value, box["params"]["use_cash"].Value });
		Engine.Run(2.5f);
		Play.Click("tbox_btn_okay");
		core.Profile.Exp = 99;
		Play.Bingo("coin1");
		Assert.Equal("2", Logs("levelup").Single()["params"]["level"].Value);

		// A save that fails to load is logged and uploaded.
		Application.Quit();
		byte[] bad = { 1, 2, 3, 4, 5, 6, 7, 8 };
		File.WriteAllBytes(Play.SavePath, bad);
		int seen = Host.Server.Logs.Length;
		Play.Start(true);
		Wait(() => Host.Server.BadSaves.Any(b => b.SequenceEqual(bad)));
		Wait(() => Host.Server.Logs.Skip(seen).Any(l => l["key"].Value == "loadFailed" && l["params"]["dataSize"].Value == "8"));
		Assert.Equal("Failed to load game.", Play.Label("MSBLabel"));
	}
}
