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

	// The game server stand-in gives no config (as when offline) unless a test turns it on, so its
	// SKUs and special offers stay out of the other tests (see tests/ServerTests.cs).
	[System.Runtime.CompilerServices.ModuleInitializer]
	internal static void ServerConfigOff()
	{
		Host.Server.ConfigFails = true;
	}
}
