/*
 * Tests game startup and saving through a harness: Play.Start boots the game, Play.Restart reloads
 * it so profile state must come back from the save, and Android.Events collects the logged event
 * lines that the tests check. J01 checks the first-run scene, sprites and offline coins, then that
 * unlocking stages changes the stage-select title and dot sprites. J17 round-trips profile fields
 * through the save file, corrupts the file two ways, then feeds a hand-built stream to
 * StageInfo.Load at version 7.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class StartAndSaveTests
{
	[Fact]
	public void J01_Start()
	{
		Play.Start();
		Core core = Core.Instance;
		Assert.Equal("scenelist", Engine.LoadedLevel);
		Assert.NotNull(core.Config.getSprite("coin1"));
		Assert.NotNull(core.getSpritePrefab("p_pearl"));
		Assert.NotNull(core.getSpritePrefab("golden_tb"));
		// On first start OfflineCoins reads -1; after the restart below it reads 0.
		Assert.Equal(-1, core.OfflineCoins);
		Assert.Contains(Android.Events, e => e.StartsWith("login2 uid,"));
		Assert.Equal("f_las_vegas", Play.Sprite("title"));
		Assert.Equal("dot_1", Play.Sprite("dot0"));

		core.Profile.stages[1].unlocked = true;
		core.Profile.stages[2].unlocked = true;
		// The reload picks up the two unlocked stages, which changes the title and dot sprites
		// asserted next.
		Play.Restart();
		Assert.Equal(0, Core.Instance.OfflineCoins);
		Assert.Equal("f_egypt", Play.Sprite("title"));
		Assert.Equal("dot_1", Play.Sprite("dot2"));
		Assert.Equal("dot_2", Play.Sprite("dot0"));
	}

	[Fact]
	public void J17_SaveAndLoad()
	{
		Play.Start();
		Profile p = Core.Instance.Profile;
		// A fresh start has written no save yet, and the new profile starts with 100 coins and one
		// golden_key.
		Assert.False(File.Exists(Play.SavePath));
		Assert.Equal(100, p.Coins);
		Assert.Equal(1, p.getItemCount("golden_key"));
		p.Coins = 321;
		p.Cash = 45;
		p.Exp = 60;
		p.Level = 3;
		p.addItem("p_pearl", 2, 3);
		p.stages[3].unlocked = true;
		Play.Restart();
		p = Core.Instance.Profile;
		Assert.Equal(new[] { 321, 45, 60, 3, 3 }, new[] { p.Coins, p.Cash, p.Exp, p.Level, p.getItemCount("p_pearl", 2) });
		Assert.True(p.stages[3].unlocked);
		Assert.False(p.stages[2].unlocked);
		Assert.DoesNotContain(Android.Events, e => e.Contains("checkFailed"));

		// A save whose checksum does not match is reported and still loads.
		Application.Quit();
		byte[] save = File.ReadAllBytes(Play.SavePath);
		// Flipping the low bit of the last byte keeps the length but breaks the checksum match.
		save[save.Length - 1] ^= 1;
		File.WriteAllBytes(Play.SavePath, save);
		Play.Start(true);
		Assert.Contains("loadFailed3 reason,checkFailed", Android.Events);
		Assert.Equal(321, Core.Instance.Profile.Coins);

		// A save too short to hold its checksum fails to load: the backup is used, with its message.
		Core.Instance.Profile.Coins = 500;
		Application.Quit();
		File.WriteAllBytes(Play.SavePath, new byte[8]);
		Play.Start(true);
		Assert.Equal(321, Core.Instance.Profile.Coins);
		Assert.Equal("Failed to load game, using old profile.", Play.Label("MSBLabel"));

		// A stage saved before version 8 has no isOnTable field; the stage after it still loads.
		MemoryStream old = new MemoryStream();
		IOUtil.SaveStream ss = new IOUtil.SaveStream(old);
		// First stage: two ints, then one sprite record named coin1.
		ss.writeInt(1);
		ss.writeInt(1);
		ss.writeString("coin1");
		for (int i = 0; i < 8; i++)
			ss.writeInt(0); // position, rotation, colour: no isOnTable
		ss.writeInt(0);
		// Second stage: 0 then -1, which the asserts below read as locked with a null sprite list.
		ss.writeInt(-1);
		old.Position = 0;
		IOUtil.LoadStream ls = new IOUtil.LoadStream(old);
		Profile.StageInfo[] stages = { new Profile.StageInfo(), new Profile.StageInfo() };
		// Version 7 is below 8, so no isOnTable is read; reading one would start stages[1]
		// mid-record and fail its asserts.
		stages[0].Load(ls, 7);
		stages[1].Load(ls, 7);
		Assert.Equal("coin1", stages[0].sprites[0].name);
		Assert.False(stages[1].unlocked);
		Assert.Null(stages[1].sprites);

		// resetGame deletes the save file and requests an engine quit.
		Core.Instance.resetGame();
		Assert.False(File.Exists(Play.SavePath));
		Assert.True(Engine.QuitRequested);
	}
}
