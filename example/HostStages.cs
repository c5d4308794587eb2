// The four stage scenes (las_vegas, china, egypt, japan): one builder, only the table's name varies.
// The camera looks straight down on the table (100 px a unit: screen x = 320 + 100 x, y = 768 + 100 z);
// the table's top is at y 0 (a piece off its side falls below MySprite's -0.8), its front edge (the
// BingoTrigger) at z -4.8, well ahead of the pusher's travel (z -0.68..0.74).
using System.Reflection;
using UnityEngine;

public static partial class Host
{
	static partial void RegisterStages()
	{
		// These prefabs, fonts and particles are made once here and shared by all four stages'
		// scenes.
		Transform help = Prefab("HelpInfo:UISprite,BoxCollider,HelpInfo");
		Transform levelUp = Prefab(@"
			LevelUp:UIPanel
			LevelUp/levelup_num:UILabel
			LevelUp/lvlup_prize_icon:UISprite
			LevelUp/levelup_okay:BoxCollider");
		Transform fall = Prefab("FallAni:UISprite,Animation,FallAni");
		fall.GetComponent<Animation>().endMessage = "OnAniFinished";
		Transform explode = Prefab("particle_explode"), spring = Prefab("particle_spring");
		Transform collection = Prefab("particle_collection"), fly = Prefab("tbox_fly");
		UIFont font = new UIFont { name = "new_coin" }, fontx2 = new UIFont { name = "new_coin_x2" };
		// foreach gives each lambda its own stage, so each scene builds its own table name.
		foreach (string stage in Const.LEVEL_NAMES)
			Engine.RegisterScene(stage, () => {
				MainGame game = BuildStage(stage);
				// Each public field of MainGame typed AudioClip gets a new clip named after that
				// field.
				foreach (FieldInfo f in typeof(MainGame).GetFields())
					if (f.FieldType == typeof(AudioClip))
						f.SetValue(game, new AudioClip { name = f.Name });
				game.helpInfoPrefab = help;
				game.levelUpPrefab = levelUp;
				game.fallAniPrefab = fall;
				game.particle_explode = explode;
				game.particle_spring = spring;
				game.particle_collection = collection;
				game.tboxFlyPrefab = fly;
				game.newCointFont = font;
				game.newCointFontx2 = fontx2;
				game.treasureBoxPrefab = treasureBox;
				game.boxAniController = boxAnimator;
				game.mainMenuPrefab = mainMenu;
			});
	}

	static MainGame BuildStage(string stage)
	{
		// For stage "china", table is "table_china". The $table and $ui markers in the spec are
		// replaced with these values.
		string table = "table_" + stage, ui = "Main Scene UI Root (2D)/MainUI", stars = "";
		for (int i = 1; i <= 6; i++)
			stars += "$ui/star_bg/star" + i + ":UISprite\n";
		// The parentheses make both Replace calls apply to the whole spec, including the appended
		// star lines.
		Make((@"
			Main Camera:Camera,AudioSource,MainGame
			$table:BoxCollider
			$table/pushplate:Rigidbody,BoxCollider,Pusher
			$table/leftwall:Rigidbody,BoxCollider
			$table/rightwall:Rigidbody,BoxCollider
			$table/bingo_trigger:BoxCollider,BingoTrigger
			RedLight:Light,RedLight
			TapHere:UISprite
			TBoxCamera:Camera
			TBoxCamera/tbox_panel
			TBoxCamera/tbox_particle!
			Main Scene UI Root (2D)/Camera:Camera
			Main Scene UI Root (2D)/MainSceneUIParent
			$ui:UIPanel
			$ui/coin_label:UILabel
			$ui/coin_label_new:UILabel,Animation
			$ui/coin_timer_label:UILabel
			$ui/cash_label:UILabel
			$ui/level_label:UILabel
			$ui/exp_label_new:UILabel,Animation
			$ui/exp_panel:UIPanel,UIWidget
			$ui/shake_panel:UIPanel,UIWidget
			$ui/combo_panel:UIPanel,UIWidget
			$ui/coin_button:BoxCollider
			$ui/cash_button:BoxCollider
			$ui/shop_button:BoxCollider
			$ui/menu_button:BoxCollider
			$ui/combo_button:BoxCollider
			$ui/combo_button/combo_effect!:Animation
			$ui/shake_button:BoxCollider
			$ui/shake_button/shake_effect!:Animation
			$ui/star_bg:UISprite
			" + stars + @"
			$ui/right_panel
			$ui/right_panel/special_offer!:UITexture,BoxCollider
			$ui/right_panel/special_offer/timer_label:UILabel,CountTimer").Replace("$table", table).Replace("$ui", ui));
		for (int i = 1; i <= 6; i++)
			Get<UISprite>(ui + "/star_bg/star" + i).width = 60;
		Get("Main Camera").tag = "MainCamera";
		// The camera sits 10 above the table and is turned 90° about x to look straight down.
		Get("Main Camera").transform.position = new Vector3(0, 10, -2);
		Get("Main Camera").transform.rotation = Quaternion.Euler(new Vector3(90, 0, 0));
		Get<Camera>("Main Camera").orthographicSize = 5.68f;
		// The table is centred at z -1.8 with depth 6, so it spans z -4.8..1.2. Its height is 1
		// around y -0.5, which puts its top at y 0.
		Place(table, new Vector3(0, -0.5f, -1.8f), new Vector3(3.2f, 1, 6));
		Get(table).tag = "COIN_RUSH_TABLE";
		Get(table).layer = LayerMask.NameToLayer("Table");
		// The pusher spans y 0..0.5 and z -0.7..0.7.
		Place(table + "/pushplate", new Vector3(0, 0.25f, 0), new Vector3(3.2f, 0.5f, 1.4f));
		// The walls are centred at x ±1.65 and are 0.1 thick. Their inner faces are at ±1.6, the
		// table's half width, and they cover z -4.8..-1.2.
		Place(table + "/leftwall", new Vector3(-1.65f, -2.4f, -3), new Vector3(0.1f, 0.5f, 3.6f));
		Place(table + "/rightwall", new Vector3(1.65f, -2.4f, -3), new Vector3(0.1f, 0.5f, 3.6f));
		// The trigger spans z -5.0..-4.8, just beyond the table's front edge.
		Place(table + "/bingo_trigger", new Vector3(0, -0.5f, -4.9f), new Vector3(3.2f, 1, 0.2f));
		Get<BoxCollider>(table + "/bingo_trigger").isTrigger = true;
		foreach (string bar in new[] { "exp_panel", "shake_panel", "combo_panel" })
			Get<UIWidget>(ui + "/" + bar).width = Get<UIWidget>(ui + "/" + bar).height = 200;
		return Get<MainGame>("Main Camera");
	}

	/// <summary>
	/// Place sets the world position, not the local one, even for children of the table.
	/// </summary>
	static void Place(string path, Vector3 position, Vector3 size)
	{
		Get(path).transform.position = position;
		Get<BoxCollider>(path).size = size;
	}
}
