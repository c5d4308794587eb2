/*
 * Tests for stage select, driven through the Play helpers. They scroll the stage list with drag
 * commands and unlock stages either by owned collection pieces or by cash. They also cover the
 * collection screen and how a piece collected in the main game leads to that screen and can unlock
 * the next locked stage. Each test starts on a fresh save folder, then edits Core.Instance.Profile
 * directly to set owned pieces, cash or unlocked flags before clicking through the screens.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class StageSelectTests
{
	/// <summary>
	/// The path may name children, as in "china/mark/label"; if no object matches, the GetComponent
	/// call on null throws instead of failing an assertion.
	/// </summary>
	static string Text(string path) { return GameObject.Find(path).GetComponent<UILabel>().text; }

	static string Spr(string path) { return GameObject.Find(path).GetComponent<UISprite>().spriteName; }

	/// <summary>
	/// Own("lv", 3) adds lv_col1, lv_col2 and lv_col3, the pieces counted on labels such as "3 /
	/// 10".
	/// </summary>
	static void Own(string prefix, int n)
	{
		for (int i = 1; i <= n; i++)
			Core.Instance.Profile.addItem(prefix + "_col" + i);
	}

	[Fact]
	public void J02_StageSelect()
	{
		Play.Start();
		Assert.Equal("0 / 10", Text("collection_button/label"));
		// Each 630 of drag moves one stage: -630 reaches china, the next -1890 moves three stages
		// further to the fifth stage (dot4), and +2520 returns four stages to las_vegas.
		Program.Command("drag list -630");
		Assert.Equal(new[] { "f_china", "stage_china_map", "dot_1", "dot_2", "stage_collection" },
			new[] { Spr("title"), Spr("map"), Spr("dot1"), Spr("dot0"), Spr("china/mark") });
		Assert.Equal("100", Text("unlock_button/label"));
		Assert.Equal("0/10", Text("china/mark/label"));
		Assert.Null(Play.Find("collection_button"));
		// A locked stage's button does nothing.
		Play.Click("china");
		Assert.Equal("scenelist", Engine.LoadedLevel);
		Program.Command("drag list -1890");
		Assert.Equal(new[] { "f_coming_soon", "stage_coming_soon_map", "dot_1" }, new[] { Spr("title"), Spr("map"), Spr("dot4") });
		Assert.Null(Play.Find("unlock_button"));
		Program.Command("drag list 2520");
		Assert.Equal("f_las_vegas", Spr("title"));
		Play.Click("las_vegas");
		Assert.Equal("las_vegas", Engine.LoadedLevel);
		Assert.NotNull(Core.Instance.mainGame);

		// The older SceneList loads its stages, locked or not.
		Play.Start();
		Play.Click("Egypt");
		Assert.Equal("egypt", Engine.LoadedLevel);
	}

	[Fact]
	public void J03_UnlockStage()
	{
		Play.Start();
		Own("lv", 10);
		Program.Command("drag list -630");
		// With all ten lv pieces owned, china's price is 0, so the click unlocks it without a
		// confirm.
		Assert.Equal("0", Text("unlock_button/label"));
		Play.Click("unlock_button");
		Core core = Core.Instance;
		Assert.True(core.Profile.stages[1].unlocked);
		Assert.True(GameObject.Find("china/locked/lockrope").GetComponent<Animation>().isPlaying);
		Assert.Equal(1, Play.Get<AudioSource>("list").plays);
		Assert.True(File.Exists(Play.SavePath));
		Assert.Contains("unlock2 entry,collection,level,1,cash,0", Android.Events);
		Engine.Run(2f);
		Assert.Equal("stage_play", Spr("china/mark"));
		Assert.Null(GameObject.Find("china/mark/label"));
		Assert.Equal("0 / 10", Text("collection_button/label"));

		// For cash after a confirm: egypt costs (20 - 10) * 8 + 20.
		core.Profile.Cash = 150;
		Program.Command("drag list -630");
		Play.Click("unlock_button");
		Assert.Equal("Are you sure to unlock this map with 100 Cash?", Play.Label("MSBLabel"));
		Play.Click("BTN_YES");
		Assert.True(core.Profile.stages[2].unlocked);
		// 150 Cash minus egypt's price of 100 leaves 50.
		Assert.Equal(50, core.Profile.Cash);
		Assert.Contains("unlock2 entry,cash,level,1,cash,100+", Android.Events);

		// Without the cash the confirm offers the store; no does nothing.
		Program.Command("drag list -630");
		Play.Click("unlock_button");
		// Japan needs 30 pieces and ten are owned: (30 - 10) * 8 + 20 = 180, minus the 50 Cash
		// held gives 130.
		Assert.Equal("You need 130 more Cash, would you like to purchase some?", Play.Label("MSBLabel"));
		Play.Click("BTN_NO");
		Assert.Null(Play.Find("Charge UI Root (2D)"));
		Play.Click("unlock_button");
		Play.Click("BTN_YES");
		Assert.NotNull(Play.Find("Charge UI Root (2D)"));
		// The store replaces the stage list rather than opening over it; closing it brings back
		// the list at japan.
		Assert.Null(Play.Find("ScenList UI Root (2D)"));
		Assert.Equal("unlockScene", core.chargeEntery);
		Play.Click("close_button");
		Assert.Null(Play.Find("Charge UI Root (2D)"));
		Assert.Equal("f_japan", Spr("title"));
		Assert.False(core.Profile.stages[3].unlocked);
	}

	[Fact]
	public void J04_CollectionScreen()
	{
		Play.Start();
		Core core = Core.Instance;
		core.Profile.stages[1].unlocked = true;
		Own("cn", 3);
		Program.Command("drag list -630");
		// Only stages[1] is flipped by hand here, so the cn pieces count on china's button while
		// egypt stays locked for the click below.
		Assert.Equal("3 / 10", Text("collection_button/label"));
		Play.Click("collection_button");
		Assert.Equal("collection", Engine.LoadedLevel);
		// A locked stage's piece shows nothing; an unlocked one's spins.
		Play.Click("eg_col1");
		Assert.Null(Play.Find("CollectionView"));
		Play.Click("cn_col2");
		GameObject model = GameObject.Find("CollectionView/collection");
		Quaternion r = model.transform.localRotation;
		Engine.Run(0.5f);
		Assert.NotEqual(r, model.transform.localRotation);
		Play.Click("back");
		Assert.Null(Play.Find("CollectionView"));
		Assert.Equal("collection", Engine.LoadedLevel);
		Play.Click("back");
		Assert.Equal("scenelist", Engine.LoadedLevel);
		Assert.Equal("f_china", Spr("title"));

		// From the main game: the new piece plays; too few for egypt (20), so back to the game, its effects going on.
		Program.Command("drag list 630");
		Play.Enter("las_vegas");
		Play.Bingo("coin3");
		Play.Bingo("lv_col7");
		Assert.Equal("collection", Engine.LoadedLevel);
		Assert.True(Play.Get<Animation>("lv_col7").isPlaying);
		Engine.Run(2f);
		Play.Click("back");
		Assert.Equal("las_vegas", Engine.LoadedLevel);
		Assert.NotNull(Play.Find("RedLight"));
		// A piece that completes egypt's need unlocks it in stage select.
		Own("eg", 10);
		Own("jp", 5);
		Play.Bingo("lv_col8");
		Engine.Run(2f);
		Assert.Equal("scenelist", Engine.LoadedLevel);
		Assert.Equal("f_egypt", Spr("title"));
		Assert.True(core.Profile.stages[2].unlocked);
		Assert.Contains("unlock2 entry,collection,level,1,cash,0", Android.Events);
	}

	[Fact]
	public void UnlockPriceAndTheStageAPieceUnlocks()
	{
		// Each stage needs ten pieces more than the last; each missing one costs 8 Cash on top of 20.
		Play.Start();
		Own("lv", 9);
		Program.Command("drag list -630");
		// Nine lv pieces against china's ten: (10 - 9) * 8 + 20 = 28; against egypt's twenty: (20
		// - 9) * 8 + 20 = 108.
		Assert.Equal("28", Text("unlock_button/label"));
		Program.Command("drag list -630");
		Assert.Equal("108", Text("unlock_button/label"));

		// With enough for egypt too, a new piece unlocks the first locked stage only.
		Own("eg", 10);
		Own("jp", 5);
		// +1260 goes back two stages from egypt to las_vegas.
		Program.Command("drag list 1260");
		Play.Enter("las_vegas");
		Play.Bingo("lv_col10");
		Engine.Run(2f);
		Assert.Equal("f_china", Spr("title"));
		// Only stages[1] is checked as unlocked, even though the pieces owned would cover egypt as
		// well.
		Assert.Equal(new[] { true, false }, new[] { Core.Instance.Profile.stages[1].unlocked, Core.Instance.Profile.stages[2].unlocked });
	}
}
