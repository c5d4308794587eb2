using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ScreensTests
{
	static void Click(Transform t)
	{
		t.gameObject.SendMessage("OnClick");
		Engine.Run(0.1f);
	}

	static string Labels(Transform t, string name)
	{
		return string.Join(",", Enumerable.Range(1, 5).Select(i => t.Find(name + i).GetComponent<UILabel>().text));
	}

	static string Keys()
	{
		return string.Join(",", new[] { "bronze", "silver", "golden" }.Select(k => Play.Label(k + "_label")));
	}

	static int[] Gains(System.Action act)
	{
		Profile p = Core.Instance.Profile;
		int[] before = { Core.Instance.getPrizeCount(), p.Coins, p.Exp };
		act();
		return new[] { Core.Instance.getPrizeCount() - before[0], p.Coins - before[1], p.Exp - before[2] };
	}

	// The box's open, rewards, then OK.
	static int[] Open()
	{
		return Gains(() => {
			Play.Click("tbox_btn_open");
			Engine.Run(2.5f);
			Play.Click("tbox_btn_okay");
		});
	}

	[Fact]
	public void J15_TreasureBox()
	{
		Play.Start();
		Profile p = Core.Instance.Profile;
		MainGame game = Play.Enter();
		Play.Bingo("bronze_key");
		Play.Bingo("silver_tb");
		Assert.Equal("icon_silver_key", Play.Sprite("key_icon"));
		Assert.Equal("X 2,X 1,X 1", Keys());
		Assert.True(game.Paused);
		Play.Bingo("golden_tb");
		Assert.Single(Engine.SceneObjects, g => g.name == "OpenTBox");

		// With its key (one used) the box opens, its rewards fly out; OK gives the exp.
		int[] gains = Gains(() => {
			Play.Click("tbox_btn_open");
			Assert.Equal(0, p.getItemCount("silver_key"));
			Assert.Null(Play.Find("tbox_btn_sell"));
			Assert.Equal("closed", Play.Find("tbox_panel").transform.GetChild(0).GetComponent<Animator>().state);
			Assert.NotNull(Play.Find("tbox_particle"));
			int exp = p.Exp;
			Engine.Run(2.5f);
			Assert.Equal(4, Play.Find("tbox_panel").transform.childCount);
			Assert.Equal(exp, p.Exp);
			Play.Click("tbox_btn_okay");
		});
		Assert.Equal(1, gains[0]);
		Assert.InRange(gains[1], 15, 25);
		Assert.InRange(gains[2], 30, 50);
		Assert.Null(Play.Find("tbox_particle"));
		Assert.Equal("+" + gains[2], Play.Label("exp_label_new"));

		// The golden box collected meanwhile follows; without its key, no to the cash offer spends nothing.
		Engine.Run(0.2f);
		Assert.Equal("icon_golden_key", Play.Sprite("key_icon"));
		p.removeItem("golden_key");
		Play.Click("tbox_btn_open");
		Assert.Equal("You don't have a key, use 6 Cash to buy one and open the Treasure Box now?", Play.Label("MSBLabel"));
		GameObject box = Play.Find("tbox_panel").transform.GetChild(0).gameObject;
		Assert.False(box.activeSelf);
		Play.Click("BTN_NO");
		Assert.True(box.activeSelf);
		Assert.Equal(10, p.Cash);
		Play.Click("tbox_btn_sell");
		Assert.Null(Play.Find("OpenTBox"));
		Assert.Equal(0, Play.Find("tbox_panel").transform.childCount);
		Assert.False(game.Paused);
		Assert.Equal(2, p.getItemCount("bronze_key"));
	}

	[Fact]
	public void TreasureBoxRewardsAndKeyPrices()
	{
		Play.Start();
		Profile p = Core.Instance.Profile;
		Play.Enter();
		// By kind: golden two prizes, silver one, bronze at most one; coins and exp in the kind's range.
		Play.Bingo("golden_tb");
		int[] g = Open();
		Engine.Run(0.2f);
		Play.Bingo("bronze_tb");
		int[] b = Open();
		Assert.Equal(2, g[0]);
		Assert.InRange(g[1], 30, 50);
		Assert.InRange(g[2], 60, 100);
		Assert.InRange(b[0], 0, 1);
		Assert.InRange(b[1], 8, 12);
		Assert.InRange(b[2], 15, 25);

		// Without keys: a key's price in cash (golden 6, silver 2, bronze 1) after a yes.
		string[] kinds = { "golden", "silver", "bronze" };
		int[] prices = { 6, 2, 1 };
		foreach (string k in kinds)
			p.removeItem(k + "_key");
		for (int i = 0; i < 3; i++) {
			Engine.Run(0.2f);
			int cash = p.Cash;
			Play.Bingo(kinds[i] + "_tb");
			Play.Click("tbox_btn_open");
			Assert.Contains("use " + prices[i] + " Cash", Play.Label("MSBLabel"));
			Play.Click("BTN_YES");
			Assert.Equal(cash - prices[i], p.Cash);
			Assert.Null(Play.Find("tbox_btn_open"));
			Engine.Run(2.5f);
			Play.Click("tbox_btn_okay");
		}
		Assert.Equal(1, p.Cash);

		// Too little cash: the store; back without cash the box waits, with cash it opens.
		Engine.Run(0.2f);
		Play.Bingo("silver_tb");
		for (int i = 0; i < 2; i++) {
			Play.Click("tbox_btn_open");
			Assert.StartsWith("You don't have a key and have not enough Cash", Play.Label("MSBLabel"));
			Play.Click("BTN_YES");
			Assert.Equal("openBox", Core.Instance.chargeEntery);
			Assert.Null(Play.Find("OpenTBox"));
			if (i == 1) {
				Android.PayNext();
				Click(Play.Find("charge_scrollview").transform.GetChild(0));
			}
			Play.Click("close_button");
			Assert.Equal(i == 0, Play.Find("tbox_btn_open") != null);
		}
		Assert.Equal(19, p.Cash);
	}

	[Fact]
	public void J18_MainMenu()
	{
		Play.Start();
		Profile p = Core.Instance.Profile;
		MainGame game = Play.Enter();
		Play.Click("menu_button");
		Assert.True(game.Paused);
		Assert.Equal("X 1,X 1,X 1", Keys());
		// A tap on the table while the menu is up drops nothing.
		Program.Command("tap 320 668");
		Assert.Equal(100, p.Coins);
		Play.Click("resume");
		Assert.Null(Play.Find("resume"));
		Assert.False(game.Paused);

		// Currency, prize screen and settings open over the hidden game; closing each resumes it.
		string[] buttons = { "currency", "prize", "setting" }, shown = { "charge_scrollview", "prize_scrollview", "sound_checkbox" };
		for (int i = 0; i < 3; i++) {
			Play.Click("menu_button");
			Play.Click(buttons[i]);
			Assert.NotNull(Play.Find(shown[i]));
			Assert.Null(Play.Find("menu_button"));
			Assert.True(game.Paused);
			Play.Click("close_button");
			Assert.Null(Play.Find(shown[i]));
			Assert.NotNull(Play.Find("menu_button"));
			Assert.False(game.Paused);
		}
		Assert.Equal("currency", Core.Instance.chargeEntery);

		// The collection screen replaces the stage; its way back returns.
		Play.Click("menu_button");
		Play.Click("collection");
		Assert.Equal("collection", Engine.LoadedLevel);
		Play.Click("back");
		Assert.Equal("las_vegas", Engine.LoadedLevel);
		Assert.False(Core.Instance.mainGame.Paused);
		// Select map saves and returns to stage select.
		File.Delete(Play.SavePath);
		Play.Click("menu_button");
		Play.Click("selectmap");
		Assert.Equal("scenelist", Engine.LoadedLevel);
		Assert.True(File.Exists(Play.SavePath));
	}

	static void Buy(string item, string part = "pricebg")
	{
		Click(Play.Find("shop_grid").transform.Find(item + "/" + part));
	}

	static int Dropped(Config.SpriteType type)
	{
		return Engine.SceneObjects.Select(g => g.GetComponent<MySprite>()).Count(m => m != null && m.isOnTable() && m.transform.position.y > 1 && m.SpriteData.isType(type));
	}

	[Fact]
	public void J19_Shop()
	{
		Play.Start();
		Profile p = Core.Instance.Profile;
		MainGame game = Play.Enter();
		Play.Click("shop_button");
		Assert.Null(Play.Find("menu_button"));
		Assert.Equal(new[] { "keybox 1 icon_cash 10", "prizebox 2 icon_cash 12", "coinbox 3 icon_cash 4", "golden_key 4 icon_cash 6", "silver_key 5 icon_cash 2", "bronze_key 6 icon_cash 1" },
			Play.Find("shop_grid").transform.Cast<Transform>().Select(t => t.name + " " + t.Find("item_image").GetComponent<UISprite>().spriteName.Substring(10) + " "
				+ t.Find("pricebg/currency_icon").GetComponent<UISprite>().spriteName + " " + t.Find("pricebg/price_num").GetComponent<UILabel>().text));
		Buy("prizebox", "information");
		Assert.Equal("3 random Prizes", Play.Label("MSBLabel"));
		Play.Click("BTN_OK");

		File.Delete(Play.SavePath);
		Buy("keybox");
		Assert.Equal("You got 1 Golden Key, 2 Silver Keys, and 3 Bronze Keys.", Play.Label("MSBLabel"));
		Play.Click("BTN_OK");
		Assert.Equal(new[] { 0, 2, 3, 4 }, new[] { p.Cash, p.getItemCount("golden_key"), p.getItemCount("silver_key"), p.getItemCount("bronze_key") });
		Assert.True(File.Exists(Play.SavePath));
		Assert.Contains(Android.Events, e => e.StartsWith("shop ") && e.Contains("keybox") && e.Contains("success"));

		// Too little cash: no keeps the shop; yes opens the store with the shop hidden, back after.
		Buy("golden_key");
		Assert.Equal("You need 6 more Cash, would you like to purchase some?", Play.Label("MSBLabel"));
		Play.Click("BTN_NO");
		Buy("golden_key");
		Play.Click("BTN_YES");
		Assert.Equal("shop", Core.Instance.chargeEntery);
		Assert.Null(Play.Find("shop_grid"));
		Play.Click("close_button");
		Assert.NotNull(Play.Find("shop_grid"));
		Assert.Equal(2, p.getItemCount("golden_key"));

		// The prize box and the coin box close the shop and drop their pieces.
		p.Cash = 20;
		Buy("prizebox");
		Assert.Null(Play.Find("shop_grid"));
		Assert.False(game.Paused);
		Assert.Equal(3, Dropped(Config.SpriteType.PRIZE));
		Play.Click("shop_button");
		Buy("coinbox");
		Assert.Equal(4, Dropped(Config.SpriteType.SPECIAL_COIN));
		Assert.Equal("4", Play.Label("cash_label"));
		Play.Click("shop_button");
		Play.Click("back_button");
		Assert.Null(Play.Find("shop_grid"));
		Assert.False(game.Paused);
	}

	[Fact]
	public void J21_PrizeScreen()
	{
		Play.Start();
		Core core = Core.Instance;
		Profile p = core.Profile;
		MainGame game = Play.Enter();
		Config.SpriteData mirror = core.Config.getSprite("p_mirror");
		for (int c = 0; c < 4; c++)
			core.addItem(mirror, c);
		core.addItem(mirror, 0);
		// A new bonus level opens the screen at its prize, the star effect on its new star.
		Play.Bingo("p_mirror", 4);
		Transform view = Play.Find("prize_scrollview").transform, row = Play.Find("p_mirror").transform;
		Assert.Null(Play.Find("menu_button"));
		Assert.Equal(13, view.childCount);
		Assert.All(view.Cast<Transform>(), r => Assert.All(Enumerable.Range(1, 5), i => Assert.Equal(1, r.Find("prize" + i).childCount)));
		Assert.Equal("2,1,1,1,1", Labels(row, "number"));
		Assert.Equal("Double Coin time lasts longer.", row.Find("intro_label").GetComponent<UILabel>().text);
		Assert.Equal(960f, view.localPosition.y);
		Assert.Equal(new[] { true, false }, new[] { 1, 2 }.Select(i => row.Find("star" + i).GetComponent<UISprite>().enabled));
		Assert.Equal(1, row.Find("star1").childCount);

		// A colour not owned is selected without the sell button; an owned one spins with the others darkened.
		Transform coffee = Play.Find("p_coffee").transform;
		Click(coffee.Find("prize2"));
		Assert.False(coffee.Find("sell_button").gameObject.activeSelf);
		Click(row.Find("prize5"));
		Transform model = row.Find("prize5").GetChild(0);
		Quaternion r0 = model.localRotation;
		Engine.Step();
		Assert.NotEqual(r0, model.localRotation);
		PrizeItem first = row.Find("prize1").GetComponent<PrizeItem>();
		Assert.Equal(first.getDarkenColor(), first.transform.GetChild(0).GetComponent<MeshRenderer>().material.color);
		Assert.True(row.Find("sell_button").gameObject.activeSelf);
		Assert.False(row.Find("intro_label").gameObject.activeSelf);

		// Selling gives 8 coins, redraws the count and the stars, and hides the sell button at zero.
		Click(row.Find("sell_button"));
		Assert.Equal(108, p.Coins);
		Assert.Equal("2,1,1,1,0", Labels(row, "number"));
		Assert.False(row.Find("star1").GetComponent<UISprite>().enabled);
		Assert.Equal("+8", Play.Label("sell_price(Clone)"));
		Assert.False(row.Find("sell_button").gameObject.activeSelf);
		Engine.Run(4f);
		Assert.Null(Play.Find("sell_price(Clone)"));
		Assert.Equal(0, row.Find("star1").childCount);

		File.Delete(Play.SavePath);
		Play.Click("close_button");
		Assert.Null(Play.Find("prize_scrollview"));
		Assert.False(game.Paused);
		Assert.True(File.Exists(Play.SavePath));
	}

	[Fact]
	public void PrizeScreenFirstPrizeAndSellGuard()
	{
		Play.Start();
		Profile p = Core.Instance.Profile;
		Play.Enter();
		// The first prize ever opens the screen after its fall animation, with the guide on its row.
		Play.Bingo("p_helmet", 1);
		Assert.Null(Play.Find("prize_scrollview"));
		Engine.Run(1f);
		Transform row = Play.Find("p_helmet").transform;
		Assert.True(row.Find("guide").gameObject.activeSelf);
		Assert.Equal(720f, Play.Find("prize_scrollview").transform.localPosition.y);
		// Selling a colour with none does nothing.
		Click(row.Find("prize1"));
		Play.Get<PrizeList>("Prize UI Root (2D)").OnSell();
		Assert.Equal(0, p.getItemCount("p_helmet", 0));
		Assert.Equal(100, p.Coins);
		// Nothing sold: closing does not save.
		File.Delete(Play.SavePath);
		Play.Click("close_button");
		Assert.False(File.Exists(Play.SavePath));
	}

	[Fact]
	public void J22_Settings()
	{
		Play.Start();
		Profile p = Core.Instance.Profile;
		MainGame game = Play.Enter();
		Play.Click("menu_button");
		Play.Click("setting");
		string[] boxes = { "notification_checkbox", "sound_checkbox", "vibrate_checkbox" };
		Assert.All(boxes, b => Assert.Equal("setting_on", Play.Sprite(b)));
		foreach (string b in boxes.Append("notification_checkbox"))
			Play.Click(b);
		Assert.Equal(new[] { "setting_on", "setting_off", "setting_off" }, boxes.Select(Play.Sprite));
		Assert.True(AudioListener.pause);
		Assert.Equal(0f, AudioListener.volume);

		Play.Click("feedback_button");
		Assert.StartsWith("support@game.example | ", Android.Mails.Single());
		Assert.Contains(" | \n\n\n\nUser ID: " + p.UserId + "\nModel: ", Android.Mails[0]);
		File.Delete(Play.SavePath);
		Play.Click("close_button");
		Assert.True(File.Exists(Play.SavePath));
		Assert.False(game.Paused);

		// Help closes settings and shows the help over the game.
		Play.Click("menu_button");
		Play.Click("setting");
		Play.Click("help_button");
		Assert.Null(Play.Find("sound_checkbox"));
		Assert.True(game.Paused);
		Play.Click("HelpInfo(Clone)");
		Assert.False(game.Paused);
		Play.Restart();
		p = Core.Instance.Profile;
		Assert.Equal(new[] { true, false, false }, new[] { p.enableNotification, p.enableSound, p.enableVibration });
	}
}
