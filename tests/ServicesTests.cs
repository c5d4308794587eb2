using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class ServicesTests
{
	const string Regen = "\n\nCoin regeneration rates:\nOffline: 10 Min 0 Sec\nPlaying: 30 Sec\nCoin Regen Limit: 50 Coins";

	static MainGame Enter(bool keepHelp = false)
	{
		Play.Click("las_vegas");
		Engine.Run(0.2f);
		if (!keepHelp)
			Play.Click("HelpInfo(Clone)");
		return Core.Instance.mainGame;
	}

	// The phone sends the game to the background or brings it back.
	static void Pause(bool paused)
	{
		foreach (GameObject go in Engine.SceneObjects)
			go.SendMessage("OnApplicationPause", paused);
		Engine.Step();
	}

	static string[] Pieces()
	{
		return Engine.SceneObjects.Select(g => g.GetComponent<MySprite>()).Where(m => m != null).Select(m => m.SpriteData.name).ToArray();
	}

	static void Gui(string label)
	{
		Program.Command("gui " + label);
	}

	[Fact]
	public void J26_QuitAndPause()
	{
		Play.Start();
		Core core = Core.Instance;
		Profile p = core.Profile;
		p.Coins = 40;
		Program.Command("key Escape");
		Assert.StartsWith("Did you want to exit?You will have 50 Coins at ", Play.Label("MSBLabel"));
		Assert.EndsWith(Regen, Play.Label("MSBLabel"));
		Program.Command("key Escape");
		Assert.Single(Engine.SceneObjects, g => g.name == "MSBLabel");
		Play.Click("BTN_NO");
		Assert.Null(Play.Find("MSBLabel"));
		Assert.False(Engine.QuitRequested);

		// Pause saves; back after twenty minutes away, two coins and the welcome.
		Pause(true);
		Assert.True(File.Exists(Play.SavePath));
		Assert.Equal("scheduled 6000000", Android.Notifications.Last());
		long away = Core.getTimeSeconds() - 1200;
		typeof(Core).GetField("pauseTime", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(core, away);
		p.saveTime = away;
		Pause(false);
		Assert.Equal(42, p.Coins);
		Assert.Equal("You gained 2 Coins while offline!" + Regen, Play.Label("MSBLabel"));
		Play.Click("BTN_OK");

		// Yes: the loaded interstitial first, then the quit.
		Program.Command("key Escape");
		Play.Click("BTN_YES");
		Assert.Equal(1, Android.Interstitials);
		Assert.True(Engine.QuitRequested);

		// Without ads, and with the coins at the limit: no time to wait, quits at once.
		p.RemoveAdd = 1;
		p.Coins = 50;
		Play.Restart();
		Program.Command("key Escape");
		Assert.Equal("Did you want to exit?" + Regen, Play.Label("MSBLabel"));
		Play.Click("BTN_YES");
		Assert.Equal(0, Android.Interstitials);
		Assert.True(Engine.QuitRequested);
	}

	[Fact]
	public void J27_DebugPanel()
	{
		Play.Start();
		Core core = Core.Instance;
		Profile p = core.Profile;
		MainGame game = Enter();
		int coins = p.Coins;
		Gui("+50");
		Assert.Equal(coins, p.Coins);
		Assert.Empty(Engine.GuiLabels);

		// The shake/combo sequence opens the panel on Android.
		const string seq = "csccssscccccsssssssscsscccssssscccccccsccccsssssssss";
		foreach (char c in seq)
			Play.Find(c == 'c' ? "combo_button" : "shake_button").SendMessage("OnClick");
		Engine.Step();
		Assert.Contains("MAX: 50", Engine.GuiLabels);

		Gui("COUNTER +100");
		Assert.Equal(100, p.counters[0]);
		Gui("+50");
		Assert.Equal(new[] { coins + 50, 60 }, new[] { p.Coins, p.Cash });
		Gui("-50");
		Assert.Equal(new[] { coins, 10 }, new[] { p.Coins, p.Cash });
		Gui("XP +50");
		Gui("XP +500");
		Assert.Equal(new[] { 550, 2 }, new[] { p.Exp, p.Level });
		Gui("XP -500");
		Gui("XP -50");
		Assert.Equal(new[] { 0, 1 }, new[] { p.Exp, p.Level });
		Play.Click("levelup_okay");

		foreach (string b in new[] { "BOX", "KEY", "Prize", "Collection", "Combo", "TEST" })
			Gui(b);
		Engine.Run(1f);
		string[] got = Pieces();
		Assert.Contains("golden_tb", got);
		Assert.Contains("golden_key", got);
		Assert.Contains("combo1", got);
		Assert.Contains(got, n => core.Config.getSprite(n).isType(Config.SpriteType.PRIZE));
		Assert.Contains(got, n => core.Config.getSprite(n).isType(Config.SpriteType.COLLECTION));
		Assert.Contains(Android.Events, e => e.StartsWith("purchaseCanceled2 sku,com.bratator.coinrush.coin50,"));

		Assert.True(Android.BannerShown);
		Gui("Remove Add");
		Assert.False(Android.BannerShown);

		Gui("Shake +10(0)");
		Assert.Equal(10f, p.shakePoint);
		Assert.Equal(100f, p.comboPoint);
		Gui("Shake 1");
		Gui("Shake 2");
		Assert.Equal(0, Engine.Vibrations);
		Gui("Shake 3");
		Assert.Equal(1, Engine.Vibrations);
		float wall = Play.Find("leftwall").transform.position.y;
		Gui("WALL");
		Engine.Run(0.5f);
		Assert.True(Play.Find("leftwall").transform.position.y > wall);

		File.Delete(Play.SavePath);
		Gui("Save");
		Assert.True(File.Exists(Play.SavePath));

		// The sequence again closes it.
		foreach (char c in seq)
			Play.Find(c == 'c' ? "combo_button" : "shake_button").SendMessage("OnClick");
		Engine.Step();
		Assert.Empty(Engine.GuiLabels);
		core.xxxEnabled = true;
		Gui("Exit");
		Assert.True(Engine.QuitRequested);
		Gui("Reset Game");
		Assert.False(File.Exists(Play.SavePath));
	}
}
