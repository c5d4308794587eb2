using System;
using System.IO;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using Xunit;

public class ServerTests
{
	// Starts with the server giving its config, waits for the offer's images; restores the built-in tables after.
	static void WithConfig(Action body)
	{
		object[] tables = { Const.SKUS, Const.SKU_COINS, Const.SKU_CASH, Const.SKU_PRICES, Const.CHARGE_SCENE_COIN_DRAG_AMOUNT };
		Host.Server.ConfigFails = false;
		try {
			Play.Start();
			Wait(() => Core.Instance.activeOffer?.btn_tex != null);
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

	[Fact]
	public void J23_ServerConfigAndSpecialOffers()
	{
		WithConfig(() => {
			Core core = Core.Instance;
			Assert.Equal(7, Const.SKUS.Length);
			Assert.Equal(new[] { "com.bratator.coinrush.cash25", "$0.99" }, new[] { Const.SKUS[0], Const.SKU_PRICES[0] });
			Assert.Equal(new[] { 25, 330 }, new[] { Const.SKU_CASH[0], Const.SKU_COINS[4] });
			Assert.Equal(0.5f, Const.CHARGE_SCENE_COIN_DRAG_AMOUNT);
			Assert.Equal(120, core.getSkuDetail("com.bratator.coinrush.cash120.h").Cash);
			Assert.Equal(500, core.getSkuDetail("com.bratator.coinrush.starter").Coins);
			Assert.Equal(200, core.serverConfig["rate_coins"].AsInt);
			// The spring offer ranks first but its dates are past: the starter offer is picked, its images fetched.
			Assert.Equal(new[] { "spring2011", "starter", "visit" }, core.specialOffers.Select(o => o.id));
			Core.SpecialOffer offer = core.activeOffer;
			Assert.Equal("starter", offer.id);
			Assert.True(offer.icon_tex != null && offer.msg_tex != null);
			Assert.Equal(2 * 24 * 3600, offer.getRemainSeconds());
		});
	}

	[Fact]
	public void ConfigTheServerCannotGiveLeavesBuiltInTables()
	{
		string[] skus = Const.SKUS;
		Play.Start();
		Wait(() => Engine.Logs.Any(l => l.Contains("load config failed: 503")));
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

		// A stage unlocked for cash logs the cash used; a folder in the way of the save's temp file fails its save.
		string tmp = Path.Combine(Play.DataPath, Const.TEMP_SAVE_FILENAME);
		Directory.CreateDirectory(tmp);
		core.Profile.Cash = 500;
		Program.Command("drag list -630");
		Play.Click("unlock_button");
		Play.Click("BTN_YES");
		JSONNode cash = Logs("use_cash").Single();
		Assert.Equal(new[] { "unlock-1", "100", "400" }, new[] { cash["params"]["what"].Value, cash["params"]["price"].Value, cash["params"]["cash"].Value });
		Assert.Equal("unlockScene", Logs("saveFailed").Single()["params"]["from"].Value);

		// A save that fails to load is logged and uploaded.
		Directory.Delete(tmp);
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
