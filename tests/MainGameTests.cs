using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class MainGameTests
{
	const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

	// Stage select's stage button; on a new game the help is clicked away unless kept.
	static MainGame Enter(string stage = "las_vegas", bool keepHelp = false)
	{
		Play.Click(stage);
		Engine.Run(0.2f);
		if (!keepHelp && Play.Find("HelpInfo(Clone)") != null)
			Play.Click("HelpInfo(Clone)");
		return Core.Instance.mainGame;
	}

	static List<MySprite> Pieces(string name = null)
	{
		return Engine.SceneObjects.Select(g => g.GetComponent<MySprite>()).Where(m => m != null && m.isOnTable() && (name == null || m.SpriteData.name == name)).ToList();
	}

	// A touch on the table at x, z (the camera shows 100 px a unit).
	static void Tap(float x, float z)
	{
		Engine.Tap(320 + 100 * x, 768 + 100 * z);
		Engine.Step();
	}

	// Places a piece at the table's front edge, so `bingo` collects it.
	static MySprite Front(string name, int color = -1)
	{
		return Core.Instance.mainGame.spawnSprite(name, new Vector3(0, 0.04f, -4.75f), Quaternion.identity, color).GetComponent<MySprite>();
	}

	static void Bingo(string name, int color = -1)
	{
		Front(name, color);
		Program.Command("bingo");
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
		return string.Join(",", Enumerable.Range(1, 6).Select(i => Play.Find("star" + i) == null ? "-" : Play.Sprite("star" + i) == "game_star1" ? "o" : "x"));
	}

	static string Clip()
	{
		return Camera.main.GetComponent<AudioSource>().lastOneShot.name;
	}

	[Fact]
	public void J05_MainGameStart()
	{
		Play.Start();
		Core core = Core.Instance;
		core.Profile.Coins = 20;
		core.remainDoubleEffect = 3f;
		MainGame game = Enter(keepHelp: true);
		Assert.Equal(0, game.SceneId);
		Assert.Equal(44, Pieces("coin1").Count);
		Assert.Equal(2, Pieces().Count(p => p.SpriteData.isType(Config.SpriteType.SPECIAL_COIN)));
		Assert.Equal(2, Pieces().Count(p => p.SpriteData.isType(Config.SpriteType.PRIZE)));
		Assert.Equal(new[] { "20", "10", "1" }, new[] { Play.Label("coin_label"), Play.Label("cash_label"), Play.Label("level_label") });
		Assert.InRange(int.Parse(Play.Label("coin_timer_label")), 29, 30);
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
		game = Enter(keepHelp: true);
		Assert.False(game.Paused);
		Assert.Equal(layout, Pieces().Select(p => p.SpriteData.name + p.transform.position + p.ColorIndex).OrderBy(s => s).ToArray());
	}
}
