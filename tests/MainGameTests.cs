using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class MainGameTests
{
	/// <summary>
	/// Lets F and Call reach private and static members as well as public instance ones.
	/// </summary>
	const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

	/// <summary>
	/// Only MySprite objects still on the table count; a null name keeps every kind, otherwise the
	/// sprite data's name must match exactly.
	/// </summary>
	static List<MySprite> Pieces(string name = null)
	{
		return Engine.SceneObjects.Select(g => g.GetComponent<MySprite>()).Where(m => m != null && m.isOnTable() && (name == null || m.SpriteData.name == name)).ToList();
	}

	// A touch on the table at x, z (the camera shows 100 px a unit).
	static void Tap(float x, float z)
	{
		// Table point (0, 0) maps to screen (320, 768), so Tap(0.5, -1.5) touches (370, 618); the
		// single step lets the game handle the touch before the test checks.
		Engine.Tap(320 + 100 * x, 768 + 100 * z);
		Engine.Step();
	}

	// What the engine does when a collider enters the table's BingoTrigger, without running a frame.
	static void Enters(Collider c)
	{
		Play.Find("bingo_trigger").SendMessage("OnTriggerEnter", c);
	}

	static object F(object o, string name)
	{
		return o.GetType().GetField(name, Any).GetValue(o);
	}

	static object Call(object o, string name, params object[] args)
	{
		return o.GetType().GetMethod(name, Any).Invoke(o, args);
	}

	static string Stars()
	{
		// One character per star 1 to 6: - when the object is gone, o when it shows game_star1, x
		// for any other sprite; J06 shows "o,o,x,x,-,-" after two drops from four stars.
		return string.Join(",", Enumerable.Range(1, 6).Select(i => Play.Find("star" + i) == null ? "-" : Play.Sprite("star" + i) == "game_star1" ? "o" : "x"));
	}

	static void Fall(MySprite m)
	{
		// Only y changes, to -1 below the table, so the piece leaves at its own x and z; the step
		// lets the game notice the fall.
		m.transform.position = new Vector3(m.transform.position.x, -1f, m.transform.position.z);
		Engine.Step();
	}

	// Owning a prize n times in all five colours gives its buff level n.
	static void Buff(string prize, int level = 1)
	{
		for (int c = 0; c < 5; c++)
			Core.Instance.addItem(Core.Instance.Config.getSprite(prize), c, level);
	}

	static string Clip()
	{
		// Only the most recent one-shot on the main camera's AudioSource, so each check sees just
		// the latest sound.
		return Camera.main.GetComponent<AudioSource>().lastOneShot.name;
	}

	[Fact]
	public void J05_MainGameStart()
	{
		Play.Start();
		Core core = Core.Instance;
		core.Profile.Coins = 20;
		core.remainDoubleEffect = 3f;
		MainGame game = Play.Enter(keepHelp: true);
		Assert.Equal(0, game.SceneId);
		Assert.Equal(44, Pieces("coin1").Count);
		Assert.Equal(2, Pieces().Count(p => p.SpriteData.isType(Config.SpriteType.SPECIAL_COIN)));
		Assert.Equal(2, Pieces().Count(p => p.SpriteData.isType(Config.SpriteType.PRIZE)));
		Assert.Equal(new[] { "20", "10", "1" }, new[] { Play.Label("coin_label"), Play.Label("cash_label"), Play.Label("level_label") });
		// A second may pass by the time of the check, so either 29 or 30 is accepted.
		Assert.InRange(int.Parse(Play.Label("coin_timer_label")), 29, 30);
		// Shake and combo panels are compared by clip height (w), the exp panel by clip width (z),
		// each rounded to two places since they are floats.
		Assert.Equal(new[] { 60f, 100f, 0.1f }, new[] { "shake_panel", "combo_panel" }.Select(p => Play.Get<UIPanel>(p).clipRange.w).Append(Play.Get<UIPanel>("exp_panel").clipRange.z).Select(w => (float)System.Math.Round(w, 2)));
		Assert.Equal("o,o,o,o,-,-", Stars());

		// The help pauses the game: a tap drops nothing and the carried double effect waits.
		Assert.True(game.Paused);
		Tap(0, -1);
		Engine.Run(4f);
		Assert.Equal("20", Play.Label("coin_label"));
		Assert.NotNull(Play.Find("RedLight"));
		Play.Click("HelpInfo(Clone)");
		Assert.Null(Play.Find("HelpInfo(Clone)"));
		Assert.False(game.Paused);
		Engine.Run(3f);
		Assert.Null(Play.Find("RedLight"));

		// Quitting saves the table; the next start restores it, without the help.
		string[] layout = Pieces().Select(p => p.SpriteData.name + p.transform.position + p.ColorIndex).OrderBy(s => s).ToArray();
		Play.Restart();
		game = Play.Enter(keepHelp: true);
		Assert.False(game.Paused);
		Assert.Equal(layout, Pieces().Select(p => p.SpriteData.name + p.transform.position + p.ColorIndex).OrderBy(s => s).ToArray());
	}

	[Fact]
	public void J06_DropCoin()
	{
		Play.Start();
		MainGame game = Play.Enter();
		Assert.NotNull(Play.Find("TapHere"));
		Tap(0.5f, -1.5f);
		Tap(-1f, 0.3f);
		Tap(0, -3f);
		Tap(2f, -1f);
		// Of the four taps only (0.5, -1.5) and (-1, 0.3) drop coins, at height 1.2 with z moved
		// to -1.0 and -0.2; the taps at z -3 and x 2 drop nothing, so 100 coins less two gives 98.
		Assert.Equal(new[] { "(-1.0, 1.2, -0.2)", "(0.5, 1.2, -1.0)" }, Pieces("coin1").Where(p => p.transform.position.y > 1).Select(p => p.transform.position.ToString()).OrderBy(s => s));
		Assert.Equal("98", Play.Label("coin_label"));
		Assert.Equal("o,o,x,x,-,-", Stars());
		Assert.Null(Play.Find("TapHere"));
		// Three more taps spend only two coins, 98 to 96, because only two stars were left; the
		// spent stars show again after four seconds.
		for (int i = 0; i < 3; i++)
			Tap(0, -1f);
		Assert.Equal("96", Play.Label("coin_label"));
		Engine.Run(4f);
		Assert.Equal("o,o,o,o,-,-", Stars());

		// With no coins a tap opens the purchase prompt; yes leaves the coin-rush table for the
		// charge screen, pauses the game and leaves the four dropped coins where they were.
		Core.Instance.Profile.Coins = 0;
		Tap(0, -1f);
		Assert.Equal("Out of Coins, would you like to purchase some?", Play.Label("MSBLabel"));
		Play.Click("BTN_YES");
		Assert.Equal("outOfCoin", Core.Instance.chargeEntery);
		Assert.Null(GameObject.FindWithTag("COIN_RUSH_TABLE"));
		Assert.True(game.Paused);
		Assert.NotNull(Play.Find("charge_scrollview"));
		Assert.Equal(4, Pieces("coin1").Count(p => p.transform.position.y > 1));
	}

	[Fact]
	public void J07_PusherAndRounds()
	{
		Play.Start();
		Profile p = Core.Instance.Profile;
		MainGame game = Play.Enter(keepHelp: true);
		Transform plate = GameObject.Find("pushplate").transform;
		float z = plate.position.z;
		// While the help is up the pusher plate does not move.
		Engine.Run(1f);
		Assert.Equal(z, plate.position.z);
		Play.Click("HelpInfo(Clone)");
		// roundId is read before the frames; 400 steps cover the plate's full travel, -0.5 to 0.74
		// in z, and exactly two new rounds.
		int round = (int)F(game, "roundId");
		List<float> zs = new List<float>();
		for (int i = 0; i < 400; i++) {
			Engine.Step();
			zs.Add(plate.position.z);
		}
		Assert.Equal(new[] { -0.5f, 0.74f }, new[] { zs.Min(), zs.Max() }.Select(v => (float)System.Math.Round(v, 2)));
		Assert.Equal(round + 2, (int)F(game, "roundId"));

		// The meter grows 5, then 6 in a combo; a round without a scoring fall starts again at 5.
		Program.Command("bingo");
		Program.Command("bingo");
		Assert.Equal(511f, p.comboPoint);
		Engine.Run(8f);
		Program.Command("bingo");
		Assert.Equal(516f, p.comboPoint);

		// Falls within one second (two of these three) draw different chances.
		HashSet<float> draws = new HashSet<float>();
		// The loop's increment reads Random.value after each bingo, so three distinct values in
		// the set show that each fall drew afresh.
		for (int i = 0; i < 3; i++, draws.Add(Random.value))
			Program.Command("bingo");
		Assert.Equal(3, draws.Count);
	}

	[Fact]
	public void J08_CollectPiece()
	{
		Play.Start();
		Core core = Core.Instance;
		Profile p = core.Profile;
		MainGame game = Play.Enter();
		// The piece with the lowest z is nearest the front edge, so the first bingo collects it.
		MySprite first = Pieces().OrderBy(m => m.transform.position.z).First();
		Program.Command("bingo");
		Assert.False(first.isOnTable());
		// From 100 coins, one plain coin brings 101 coins and 1 exp, and moves the combo meter
		// from 500 to 505.
		Assert.Equal(new[] { 101, 1 }, new[] { p.Coins, p.Exp });
		Assert.Equal(505f, p.comboPoint);
		Assert.Equal("+1", Play.Label("coin_label_new"));
		Assert.Equal("coin_collect_audio", Clip());
		Play.Bingo("coin3");
		Assert.Equal("sc_collect_audio", Clip());
		Play.Bingo("coin1");
		// coin3 and coin1 together add 7 coins and 6 exp; the label keeps the wave's running
		// total, 1 + 7 = 8, and switches to the x2 font.
		Assert.Equal(new[] { 108, 7 }, new[] { p.Coins, p.Exp });
		Assert.Equal("+8", Play.Label("coin_label_new"));
		Assert.Equal("new_coin_x2", Play.Get<UILabel>("coin_label_new").bitmapFont.name);
		// Only pieces react to the trigger; the wave ends, the collected pieces go.
		Enters(Play.Get<Collider>("leftwall"));
		Engine.Run(1.5f);
		Assert.Equal(108, p.Coins);
		Assert.Equal(0, (int)F(game, "wave_coins"));
		Assert.True(first == null);

		// The first prize (its fall animation then opens the prize guide) and a key.
		Play.Bingo("p_pearl", 2);
		Play.Bingo("bronze_key");
		// Pearl and key together add 13 exp and no coins, and two bronze keys are owned
		// afterwards.
		Assert.Equal(new[] { 108, 20, 1, 2 }, new[] { p.Coins, p.Exp, p.getItemCount("p_pearl", 2), p.getItemCount("bronze_key") });
		Assert.Equal(535f, p.comboPoint);
		Assert.Equal("prize_collect_audio", Clip());
		Assert.Equal(new[] { "effect_prize", "effect_bronze_key" }, Engine.SceneObjects.Where(g => g.name == "FallAni").Select(g => g.GetComponent<UISprite>().spriteName));
		Assert.Equal("p_pearl", core.firstPrize);
		Engine.Run(1f);
		Assert.Null(Play.Find("FallAni"));
	}

	[Fact]
	public void J09_SpecialCoinSkills()
	{
		Play.Start();
		MainGame game = Play.Enter();
		Play.Bingo("coin3");
		Assert.NotNull(Play.Find("RedLight"));
		Play.Bingo("coin4");
		// Coins above y 1 are those still falling from the drop height, so the count shows what
		// one collection brought in.
		Assert.Equal(8, Pieces("coin1").Count(m => m.transform.position.y > 1));
		Play.Bingo("coin7");
		List<MySprite> gifts = Pieces().Where(m => m.transform.position.y > 1 && m.SpriteData.isType(Config.SpriteType.SPECIAL_COIN)).ToList();
		Assert.Equal(4, gifts.Count);
		Assert.DoesNotContain(gifts, m => m.SpriteData.name == "coin7");

		Transform wall = Play.Find("leftwall").transform, plate = Play.Find("pushplate").transform;
		Play.Bingo("coin5");
		Play.Bingo("coin6");
		Assert.Equal("o,o,o,o,o,o", Stars());
		// With all six stars up, the plate reaches -0.68 in z, farther than the -0.5 of J07; the
		// wall stays at y 0 until 22 s have passed, then sits at -2.4 with the stars back to four.
		float min = 0;
		for (int i = 0; i < 250; i++, Engine.Step())
			min = System.Math.Min(min, plate.position.z);
		Assert.Equal(-0.68f, min, 2);
		Assert.Equal(0f, wall.position.y);
		Engine.Run(22f);
		Assert.Equal(-2.4f, wall.position.y);
		Assert.Equal("o,o,o,o,-,-", Stars());

		// With buff 12 a combo piece may bring a prize; without it never.
		int prizes = Pieces().Count(m => m.SpriteData.isType(Config.SpriteType.PRIZE));
		Play.Bingo("combo1");
		Assert.Equal("combo_collect_audio", Clip());
		Buff("p_clover", 5);
		// Up to eight tries, one second apart, stop as soon as a prize appears; the assertion
		// after needs one to have come.
		for (int i = 0; i < 8 && Pieces().Count(m => m.SpriteData.isType(Config.SpriteType.PRIZE)) == prizes; i++, Engine.Run(1f))
			Play.Bingo("combo1");
		Assert.Equal(prizes + 1, Pieces().Count(m => m.SpriteData.isType(Config.SpriteType.PRIZE)));
	}

	[Fact]
	public void J10_SideFall()
	{
		Play.Start();
		Core core = Core.Instance;
		Profile p = core.Profile;
		Play.Enter();
		MySprite coin = Pieces("coin1")[0];
		// A copy, since p.counters keeps changing as pieces fall.
		int[] counters = (int[])p.counters.Clone();
		Fall(coin);
		Assert.False(coin.isOnTable());
		// One coin's fall brings the shake meter to 31, and the two prizes below add 10 more, to
		// 41.
		Assert.Equal(31f, p.shakePoint);
		Assert.Equal("coin_out_audio", Clip());
		// The prize counter waits while two prizes are on the table; the others advance.
		Assert.Equal(counters.Select((n, i) => i == 0 ? n : n + 1), p.counters);
		foreach (MySprite prize in Pieces().Where(m => m.SpriteData.isType(Config.SpriteType.PRIZE)))
			Fall(prize);
		Assert.Equal(41f, p.shakePoint);
		Assert.Equal("prize_out_audio", Clip());
		Assert.Equal(counters[0] + 2, p.counters[0]);
		Engine.Run(1f);
		Assert.True(coin == null);

		// Every counter at its last fall: a prize, a collection piece, three boxes and three keys appear.
		for (int i = 0; i < 8; i++)
			p.counters[i] = core.getCounterMax(i) - 1;
		Fall(Pieces("coin1")[0]);
		Assert.Equal(new int[8], p.counters);
		Assert.Equal(new[] { "bronze_key", "bronze_tb", "golden_key", "golden_tb", "silver_key", "silver_tb" }, Pieces().Where(m => m.SpriteData.isType(Config.SpriteType.BOX)).Select(m => m.SpriteData.name).OrderBy(n => n));
		Assert.Single(Pieces(), m => m.SpriteData.isType(Config.SpriteType.PRIZE));
		Assert.Single(Pieces(), m => m.SpriteData.name.StartsWith("lv_col"));
		// After the reset a golden box fall advances counters 0 and 2 but leaves 1 and 3 at 0.
		Fall(Pieces("golden_tb")[0]);
		Assert.Equal(1, p.counters[0]);
		Assert.Equal(new[] { 0, 1, 0 }, p.counters.Skip(1).Take(3));
	}

	[Fact]
	public void J11_PrizesAndCollectionPieces()
	{
		Play.Start();
		Core core = Core.Instance;
		Profile p = core.Profile;
		MainGame game = Play.Enter();
		// Colours 0 to 3 are owned already, so coffee in colour 0 raises its count to 2 with no
		// new prize, and colour 4 completes the set for buff level 1.
		for (int c = 0; c < 4; c++)
			core.addItem(core.Config.getSprite("p_coffee"), c);
		Play.Bingo("p_coffee", 0);
		Assert.Equal(2, p.getItemCount("p_coffee", 0));
		Assert.Equal("", core.newPrize);
		// A new buff level opens the prize screen, a collection piece the collection screen (as frames run).
		Play.Bingo("coin3");
		// Enters calls the trigger directly, so item counts, newPrize, the scene values and the
		// save are all checked before any frame runs; only the short run at the end shows the
		// collection animation.
		Enters(Play.Front("p_coffee", 4).GetComponent<Collider>());
		Assert.Equal(1, p.getItemCount("p_coffee", 4));
		Assert.Equal(1, core.getBuffLevel(0));
		Assert.Equal("p_coffee", core.newPrize);
		Enters(Play.Front("lv_col3").GetComponent<Collider>());
		Assert.Equal(1, p.getItemCount("lv_col3"));
		Assert.Equal("lv_col3", core.newCollection);
		Assert.Equal(new[] { "las_vegas", "0" }, new[] { core.PrevScene, core.sceneMessage });
		Assert.InRange(core.remainDoubleEffect, 15f, 16f);
		Assert.True(System.IO.File.Exists(Play.SavePath));
		Engine.Run(0.1f);
		Assert.True(Play.Get<Animation>("lv_col3").isPlaying);
	}

	[Fact]
	public void J12_LevelUp()
	{
		Play.Start();
		Profile p = Core.Instance.Profile;
		MainGame game = Play.Enter();
		// 99 exp plus the coin's 1 reaches level 2; the dialog pauses the game, and the second
		// coin does not open another one.
		p.Exp = 99;
		Play.Bingo("coin1");
		Assert.Equal(2, p.Level);
		Assert.Equal(new[] { "2", "2" }, new[] { Play.Label("levelup_num"), Play.Label("level_label") });
		Assert.Equal("icon_coin3", Play.Sprite("lvlup_prize_icon"));
		Assert.True(game.Paused);
		Play.Bingo("coin1");
		Assert.Single(Engine.SceneObjects, g => g.name == "LevelUpUI");
		Play.Click("levelup_okay");
		Assert.Null(Play.Find("LevelUpUI"));
		Assert.False(game.Paused);
		Assert.NotNull(Play.Find("RedLight"));
		Assert.True(System.IO.File.Exists(Play.SavePath));

		// Past two thresholds: OK gives level 3's shower, then level 4's dialog raises the coin limit.
		p.Exp = 460;
		Play.Bingo("coin1");
		Assert.Equal("icon_coin4", Play.Sprite("lvlup_prize_icon"));
		Play.Click("levelup_okay");
		Assert.Equal(8, Pieces("coin1").Count(m => m.transform.position.y > 1));
		Assert.Equal("icon_coin_limit", Play.Sprite("lvlup_prize_icon"));
		Assert.Equal(4, p.Level);
		Play.Click("levelup_okay");
		Assert.Equal(55, p.coinLimit);
		Assert.Null(Play.Find("LevelUpUI"));
	}

	[Fact]
	public void J13_Shake()
	{
		Play.Start();
		Profile p = Core.Instance.Profile;
		MainGame game = Play.Enter();
		Quaternion view = Camera.main.transform.rotation;
		// Before any shake the effect plays its first animation.
		Assert.Equal("shake1_anniu_texiao", Play.Get<Animation>("shake_effect").lastPlayed);
		Play.Click("shake_button");
		Assert.Equal(0f, p.shakePoint);
		Assert.Equal("shake_audio", Clip());
		// Every piece gets a negative z velocity, and the camera's tilt is back to where it was
		// after 0.3 s.
		Assert.All(Pieces(), m => Assert.True(m.rigidbody.velocity.z < 0));
		Assert.NotEqual(view.x, Camera.main.transform.rotation.x);
		Assert.Null(Play.Find("shake_effect"));
		Engine.Run(0.3f);
		Assert.Equal(view.x, Camera.main.transform.rotation.x);
		// This shake does not vibrate; the one at 100 points below adds one.
		Assert.Equal(0, Engine.Vibrations);

		// Without a level the button does nothing.
		MySprite coin = Pieces("coin1")[0];
		Vector3 v = coin.rigidbody.velocity;
		Play.Click("shake_button");
		Assert.Equal(v.z, coin.rigidbody.velocity.z);
		p.shakePoint = 100f;
		Play.Click("shake_button");
		Assert.Equal(1, Engine.Vibrations);
	}

	[Fact]
	public void J14_Combo()
	{
		Play.Start();
		Profile p = Core.Instance.Profile;
		Play.Enter();
		// At 500 points the button does nothing; a coin from 996 stops at 1000, which plays
		// combo_effect and lets the button empty the meter.
		Play.Click("combo_button");
		Assert.Equal(500f, p.comboPoint);
		p.comboPoint = 996f;
		Play.Bingo("coin1");
		Assert.Equal(1000f, p.comboPoint);
		Assert.True(Play.Get<Animation>("combo_effect").isPlaying);
		Play.Click("combo_button");
		Assert.Equal(0f, p.comboPoint);
		Assert.Null(Play.Find("combo_effect"));
		Assert.Equal("combo_in_audio", Clip());
		Assert.Empty(Pieces("combo1"));
		Engine.Run(1f);
		Assert.Equal("(0.0, 2.4, -0.6)", Pieces("combo1").Single().transform.position.ToString());
	}

	[Fact]
	public void J16_CoinRegeneration()
	{
		Play.Start();
		Core core = Core.Instance;
		Profile p = core.Profile;
		p.Coins = 48;
		Play.Enter();
		// Online a coin comes every 30 s up to 50: 48 reaches 49 at 30 s and 50 within 60 s more,
		// and at the limit the timer label is empty.
		Assert.InRange(int.Parse(Play.Label("coin_timer_label")), 29, 30);
		Engine.Run(15f);
		Assert.InRange(int.Parse(Play.Label("coin_timer_label")), 14, 15);
		Engine.Run(15f);
		Assert.Equal("49", Play.Label("coin_label"));
		Engine.Run(60f);
		Assert.Equal("50", Play.Label("coin_label"));
		Assert.Equal("", Play.Label("coin_timer_label"));

		// Offline: one coin a 600 s interval, shown with the welcome and the regeneration rates.
		p.Coins = 40;
		// 1250 s ago holds two whole 600 s intervals, so 40 becomes 42.
		Call(core, "calcOfflineCoins", Core.getTimeSeconds() - 1250);
		Assert.Equal("42", Play.Label("coin_label"));
		// Clearing the private showedWelcome lets the welcome message show again.
		core.GetType().GetField("showedWelcome", Any).SetValue(core, false);
		core.showWelcome();
		Assert.StartsWith("You gained 2 Coins while offline!", Play.Label("MSBLabel"));
		Assert.EndsWith("Offline: 10 Min 0 Sec\nPlaying: 30 Sec\nCoin Regen Limit: 50 Coins", Play.Label("MSBLabel"));
		// A start time ahead of the clock counts none.
		Call(core, "calcOfflineCoins", Core.getTimeSeconds() + 5000);
		Assert.Equal(0, core.OfflineCoins);
	}

	[Fact]
	public void Rules_TapsAndWaves()
	{
		Play.Start();
		MainGame game = Play.Enter();
		// Only (1.35, 0.35) and (-1.35, -1.55) drop coins, at z -0.2 and -1.0; x 1.45, z 0.45 and
		// z -1.65 are outside the drop area.
		foreach (float[] xz in new[] { new[] { 1.35f, 0.35f }, new[] { -1.35f, -1.55f }, new[] { 1.45f, -1f }, new[] { 0, 0.45f }, new[] { 0, -1.65f } })
			Tap(xz[0], xz[1]);
		Assert.Equal(new[] { "(-1.4, 1.2, -1.0)", "(1.4, 1.2, -0.2)" }, Pieces("coin1").Where(p => p.transform.position.y > 1).Select(p => p.transform.position.ToString()).OrderBy(s => s));
		// The spent stars come back between 3.9 and 4.02 s after the drops.
		Engine.Run(3.9f);
		Assert.Equal("o,o,x,x,-,-", Stars());
		Engine.Run(0.12f);
		Assert.Equal("o,o,o,o,-,-", Stars());
		// coin6 shows all six stars, and seven taps leave every one of them spent.
		Play.Bingo("coin6");
		for (int i = 0; i < 7; i++)
			Tap(0, -1f);
		Assert.Equal("x,x,x,x,x,x", Stars());
		Assert.Equal(8, Pieces("coin1").Count(p => p.transform.position.y > 1));

		// A wave of 3 coins may turn a table coin into a special coin; one of 2 never does.
		int lucky = Enumerable.Range(0, 1000).First(n => new System.Random(n).NextDouble() <= 0.02);
		Engine.Run(1.6f);
		int coins = Pieces("coin1").Count, specials = Pieces().Count(m => m.SpriteData.isType(Config.SpriteType.SPECIAL_COIN));
		for (int wave = 2; wave <= 3; wave++) {
			for (int i = 0; i < wave; i++)
				Play.Bingo("coin1");
			Random.seed = lucky;
			Engine.Run(1.6f);
		}
		Assert.Equal(coins - 1, Pieces("coin1").Count);
		Assert.Equal(specials + 1, Pieces().Count(m => m.SpriteData.isType(Config.SpriteType.SPECIAL_COIN)));
		Assert.Equal("sc_in_audio", Clip());
	}

	[Fact]
	public void Rules_CollectArithmetic()
	{
		Play.Start();
		Profile p = Core.Instance.Profile;
		MainGame game = Play.Enter();
		foreach (string prize in new[] { "p_piggy", "p_book", "p_phone", "p_guitar" })
			Buff(prize);
		List<int> got = new List<int>();
		foreach (string piece in new[] { "coin1", "coin2", "p_pearl", "coin3", "coin1", "coin2" }) {
			int c = p.Coins, e = p.Exp;
			Play.Bingo(piece);
			got.Add(p.Coins - c);
			got.Add(p.Exp - e);
		}
		Assert.Equal(new[] { 2, 1, 3, 2, 0, 11, 6, 6, 4, 1, 6, 2 }, got);
		// The meter holds a fraction here, so it is compared to three decimal places.
		Assert.Equal(545.9f, p.comboPoint, 3);
		Fall(Pieces("coin1")[0]);
		Assert.Equal(31.05f, p.shakePoint, 3);
		// At 999.5, short of 1000, the combo button leaves the meter unchanged.
		p.comboPoint = 999.5f;
		Play.Click("combo_button");
		Assert.Equal(999.5f, p.comboPoint);
	}

	[Fact]
	public void Rules_LevelAndShake()
	{
		Play.Start();
		Profile p = Core.Instance.Profile;
		MainGame game = Play.Enter();
		p.Exp = 98;
		Play.Bingo("coin1");
		// At level 40 no amount of exp raises the level or opens the dialog.
		p.Level = 40;
		p.Exp = 50000;
		Play.Bingo("coin1");
		Assert.Null(Play.Find("LevelUpUI"));
		Assert.Equal(40, p.Level);

		p.shakePoint = 59;
		Fall(Pieces("coin1")[0]);
		Assert.Equal("shake2_anniu_texiao", Play.Get<Animation>("shake_effect").lastPlayed);
		// From 75 a shake leaves 15, so it costs 60 points; with vibration off a full meter
		// empties and counts no vibration.
		p.shakePoint = 75;
		Play.Click("shake_button");
		Assert.Equal(15f, p.shakePoint);
		p.enableVibration = false;
		p.shakePoint = 100;
		Play.Click("shake_button");
		Assert.Equal(new[] { 0f, 0 }, new[] { p.shakePoint, Engine.Vibrations });
	}

	[Fact]
	public void Rules_Regeneration()
	{
		Play.Start();
		Core core = Core.Instance;
		Profile p = core.Profile;
		Buff("p_coffee");
		Buff("p_pearl");
		p.Coins = 49;
		Play.Enter();
		// With coffee and pearl at buff level 1 online coins pass 50: 49 reaches 50 within 29 s
		// and 51 after 60 s more.
		Engine.Run(29f);
		Assert.Equal(50, p.Coins);
		Engine.Run(60f);
		Assert.Equal("51", Play.Label("coin_label"));
		p.Coins = 40;
		// Offline, 1150 s already gives two coins; 100000 s stops at the limit of 51, 9 coins from
		// 42, and a second call at the limit gives 0.
		Call(core, "calcOfflineCoins", Core.getTimeSeconds() - 1150);
		Assert.Equal(42, p.Coins);
		Call(core, "calcOfflineCoins", Core.getTimeSeconds() - 100000);
		Assert.Equal(new[] { 51, 9 }, new[] { p.Coins, core.OfflineCoins });
		Call(core, "calcOfflineCoins", Core.getTimeSeconds() - 100000);
		Assert.Equal(new[] { 51, 0 }, new[] { p.Coins, core.OfflineCoins });
	}
}
