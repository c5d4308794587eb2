// Test helpers: start the game as the example does, on a fresh save folder, and reach into its screens.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
	public static string DataPath;

	public static string SavePath
	{
		get { return Path.Combine(DataPath, Const.SAVE_FILENAME); }
	}

	// Starts the game from "loading" until stage select is up; a new save folder unless kept.
	public static void Start(bool keepSave = false)
	{
		if (!keepSave) {
			DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
			Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
		}
		((IList)typeof(UITool).GetField("dialogs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
		Program.Start();
		Assert.True(Engine.RunUntil(() => Engine.LoadedLevel == "scenelist"));
		Engine.Run(1f);
	}

	// Quits (which saves) and starts again on the same save.
	public static void Restart()
	{
		Application.Quit();
		Start(true);
	}

	public static GameObject Find(string name)
	{
		return Program.Find(name);
	}

	public static T Get<T>(string name) where T : Component
	{
		return Find(name).GetComponent<T>();
	}

	public static void Click(string name)
	{
		Assert.NotNull(Find(name));
		Program.Command("click " + name);
	}

	public static string Label(string name)
	{
		return Get<UILabel>(name).text;
	}

	public static string Sprite(string name)
	{
		return Get<UISprite>(name).spriteName;
	}

	// Stage select's stage button; on a new game the help is clicked away unless kept.
	public static MainGame Enter(string stage = "las_vegas", bool keepHelp = false)
	{
		Click(stage);
		Engine.Run(0.2f);
		if (!keepHelp && Find("HelpInfo(Clone)") != null)
			Click("HelpInfo(Clone)");
		return Core.Instance.mainGame;
	}

	// Places a piece at the table's front edge, so `bingo` collects it.
	public static MySprite Front(string name, int color = -1)
	{
		return Core.Instance.mainGame.spawnSprite(name, new Vector3(0, 0.04f, -4.75f), Quaternion.identity, color).GetComponent<MySprite>();
	}

	// A piece placed at the table's front edge and collected.
	public static void Bingo(string name, int color = -1)
	{
		Front(name, color);
		Program.Command("bingo");
	}

	// The game server stand-in gives no config (as when offline) unless a test turns it on, so its
	// SKUs and special offers stay out of the other tests (see tests/ServerTests.cs).
	[System.Runtime.CompilerServices.ModuleInitializer]
	internal static void ServerConfigOff()
	{
		Host.Server.ConfigFails = true;
	}
}
