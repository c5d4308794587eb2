/*
 * Drives the game through the test harness to check its services, the quit and pause flow, the
 * hidden debug panel, the bridge screen, the inventory example parts and a set of small
 * behaviours. Most tests start the game with Play.Start and then read Core.Instance, its Profile,
 * the save file and the Android fake's records. Scene builds throwaway scenes from a spec string
 * for parts that no game scene holds. The Gui, Sequence and Pause helpers stand in for panel
 * buttons, the secret tap sequence and the phone's lifecycle messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;
using static Host;
using S = InvBaseItem.Slot;

public class ServicesTests
{
	/// <summary>
	/// Instance and non-public only: used with reflection to reach the private fields pauseTime and
	/// cacheDir.
	/// </summary>
	const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic;
	/// <summary>
	/// Regen text that the exit dialog and the offline welcome both end with; the tests match it
	/// exactly.
	/// </summary>
	const string Regen = "\n\nCoin regeneration rates:\nOffline: 10 Min 0 Sec\nPlaying: 30 Sec\nCoin Regen Limit: 50 Coins";

	static void Enter()
	{
		// Clicking HelpInfo(Clone) closes the help overlay, which J22 shows also unpauses the
		// game, so tests continue on a running stage.
		Play.Enter("las_vegas", true);
		Play.Click("HelpInfo(Clone)");
	}

	// The phone sends the game to the background or back.
	static void Pause(bool paused)
	{
		// Sends the lifecycle message to every scene object, and one frame then lets frame-driven
		// reactions run before the asserts.
		foreach (GameObject go in Engine.SceneObjects)
			go.SendMessage("OnApplicationPause", paused);
		Engine.Step();
	}

	static void Gui(params string[] labels)
	{
		// Each label becomes a "gui" command that presses the debug button with that text, in the
		// given order.
		foreach (string l in labels)
			Program.Command("gui " + l);
	}

	// The shake/combo sequence that toggles the debug panel.
	static void Sequence()
	{
		// Clicks go straight in as OnClick messages with no frame between them, followed by a
		// single frame.
		foreach (char c in "csccssscccccsssssssscsscccssssscccccccsccccsssssssss")
			Play.Find(c == 'c' ? "combo_button" : "shake_button").SendMessage("OnClick");
		Engine.Step();
	}

	[Fact]
	public void J25_AndroidServices()
	{
		Play.Start();
		Core core = Core.Instance;
		Profile p = core.Profile;
		foreach (string e in new[] { "enterGame2", "login2 ", "iabSetup2 " })
			Assert.Contains(Android.Events, x => x.StartsWith(e));
		Enter();
		// The banner hides while the level-up dialog is up and comes back after its OK.
		Assert.True(Android.BannerShown);
		p.Exp = 99;
		Play.Bingo("coin1");
		Assert.False(Android.BannerShown);
		Play.Click("levelup_okay");
		Assert.True(Android.BannerShown);
		// At 50 coins, the regen limit, pausing cancels the notification; J26 at 40 coins
		// schedules one instead.
		p.Coins = 50;
		Pause(true);
		Pause(false);
		Assert.Equal("cancelled", Android.Notifications.Last());

		// Rating, asked at 70+ exp in a hundred, server's texts: YES rewarded, thanked later.
		core.serverConfig = SimpleJSON.JSON.Parse("{'rate_msg':'Rate!','rate_coins':200,'rate_cash':5,'rate_success_msg':'Thanks!'}".Replace('\'', '"')).AsObject;
		Android.RateChoice = "YES";
		// Exp is set with a matching level, so the coin bingo lands in the range where the rating
		// is asked.
		p.Level = core.Config.calcLevel(p.Exp = 269);
		Play.Bingo("coin1");
		Assert.Equal("Rate!", Android.RatePrompt);
		// Cash 15 is 10 plus the server's rate_cash of 5; the coins include its rate_coins of 200.
		Assert.Equal(new[] { 252, 15 }, new[] { p.Coins, p.Cash });
		Engine.Run(5f);
		Assert.Equal("Thanks!", Play.Label("MSBLabel"));
		Assert.Equal("YES", p.rating);

		// A save that fails: a toast; the error is reported.
		string tmp = Path.Combine(Play.DataPath, Const.TEMP_SAVE_FILENAME);
		// A directory at the temp save path blocks the save that Pause(true) starts; deleting it
		// afterwards lets later saves work.
		Directory.CreateDirectory(tmp);
		Pause(true);
		Directory.Delete(tmp);
		Assert.Equal(new[] { "Save game failed." }, Android.Toasts);
		Assert.StartsWith("unhandled | unhandled exception | ", Android.Errors.Last());

		// Next start's inventory: price merged, a pack read by title, one not; owned purchases paid.
		const string sku = "com.bratator.coinrush.";
		// Single quotes become double quotes and '#' becomes the SKU prefix; the purchases carry
		// calcPayload's payload so the restart accepts them as owned.
		Android.Inventory = ("{'skus':{'a':{'productId':'#cash20','title':'20 Cash','price':'$1.29'},'b':{'productId':'#coin77','title':'77 Coins'},"
			+ "'c':{'productId':'#gold','title':'Gold'}},'purchases':[").Replace('\'', '"').Replace("#", sku)
			+ string.Join(",", new[] { "removead", "cash20" }.Select(k => Android.PurchaseJson(sku + k, core.calcPayload(sku + k)))) + "]}";
		Play.Restart();
		core = Core.Instance;
		Assert.Equal("$1.29", core.getSkuDetail(sku + "cash20").price);
		Assert.Equal(77, core.getSkuDetail(sku + "coin77").Coins);
		Assert.Contains(Android.Errors, e => e.Contains("invalid sku title: " + sku + "gold"));
		// RemoveAdd comes from the owned removead purchase, and cash 35 is the 15 from before plus
		// the 20 from cash20.
		Assert.Equal(new[] { 1, 35 }, new[] { core.Profile.RemoveAdd, core.Profile.Cash });
		// The later dialog is drawn above the first.
		int[] depths = Engine.SceneObjects.Where(g => g.name == "MSBLabel").Select(g => g.GetComponent<UILabel>().depth).ToArray();
		Assert.True(depths[1] > depths[0]);
		Play.Click("BTN_OK");
		Play.Click("BTN_OK");
		Play.Click("las_vegas");
		// With ads removed, entering a stage shows no banner.
		Assert.False(Android.BannerShown);
	}

	[Fact]
	public void J26_QuitAndPause()
	{
		Play.Start();
		Core core = Core.Instance;
		Profile p = core.Profile;
		p.Coins = 40;
		Program.Command("key Escape");
		Assert.Matches("^Did you want to exit\\?You will have 50 Coins at .*" + Regen + "$", Play.Label("MSBLabel"));
		Program.Command("key Escape");
		// A second Escape while the dialog is open adds no second dialog.
		Assert.Single(Engine.SceneObjects, g => g.name == "MSBLabel");
		Play.Click("BTN_NO");
		Assert.False(Engine.QuitRequested);

		// Pause saves; back after twenty minutes away, two coins and the welcome.
		Pause(true);
		Assert.True(File.Exists(Play.SavePath));
		// 6000000 ms is 100 minutes, which matches 10 missing coins (50 minus 40) at the offline
		// rate of 10 minutes each.
		Assert.Equal("scheduled 6000000", Android.Notifications.Last());
		long away = Core.getTimeSeconds() - 1200;
		// Both the private pause time and the save time are moved 1200 s back: 1200 / 600 gives 2
		// coins, so 40 becomes 42.
		typeof(Core).GetField("pauseTime", Any).SetValue(core, away);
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

		// No ads, coins at the limit: no time to wait; quits at once.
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
		Enter();
		int coins = p.Coins;
		// Before the panel is open, the button press changes nothing.
		Gui("+50");
		Assert.Equal(coins, p.Coins);

		// The sequence opens the panel on Android.
		Sequence();
		Assert.Contains("MAX: 50", Engine.GuiLabels);

		Gui("COUNTER +100");
		Assert.Equal(100, p.counters[0]);
		Gui("+50");
		// Cash 60 is the starting 10 plus 50; "+50" raises both coins and cash.
		Assert.Equal(new[] { coins + 50, 60 }, new[] { p.Coins, p.Cash });
		Gui("-50");
		Assert.Equal(coins, p.Coins);
		Gui("XP +50", "XP +500");
		// 550 exp gives level 2; taking it back returns to 0 exp and level 1.
		Assert.Equal(new[] { 550, 2 }, new[] { p.Exp, p.Level });
		Gui("XP -500", "XP -50");
		Assert.Equal(new[] { 0, 1 }, new[] { p.Exp, p.Level });
		Play.Click("levelup_okay");

		Gui("BOX", "KEY", "Prize", "Collection", "Combo", "TEST");
		Engine.Run(1f);
		// Sprite names of everything in the scene, with null for objects that have no MySprite;
		// the later checks allow for that null.
		var got = Engine.SceneObjects.Select(g => g.GetComponent<MySprite>()?.SpriteData.name).ToHashSet();
		Assert.Subset(got, new HashSet<string> { "golden_tb", "golden_key", "combo1" });
		Assert.Contains(got, n => n?.StartsWith("p_") == true);
		Assert.Contains(got, n => n?.StartsWith("lv_col") == true);
		Assert.Contains(Android.Events, e => e.StartsWith("purchaseCanceled2 sku,com.bratator.coinrush.coin50"));

		Assert.True(Android.BannerShown);
		Gui("Remove Add");
		Assert.False(Android.BannerShown);

		Gui("Shake +10(0)");
		Assert.Equal(new[] { 10f, 100f }, new[] { p.shakePoint, p.comboPoint });
		// Three shakes make one vibration.
		Gui("Shake 1", "Shake 2", "Shake 3");
		Assert.Equal(1, Engine.Vibrations);
		float wall = Play.Find("leftwall").transform.position.y;
		Gui("WALL");
		Engine.Run(0.5f);
		Assert.True(Play.Find("leftwall").transform.position.y > wall);

		File.Delete(Play.SavePath);
		Gui("Save");
		Assert.True(File.Exists(Play.SavePath));

		// Again, it closes.
		Sequence();
		Assert.Empty(Engine.GuiLabels);
		// With core.xxxEnabled set, "Exit" requests the quit.
		core.xxxEnabled = true;
		Gui("Exit");
		Assert.True(Engine.QuitRequested);
		Gui("Reset Game");
		Assert.False(File.Exists(Play.SavePath));
	}

	[Fact]
	public void J30_SmallBehavioursInTheGame()
	{
		Play.Start();
		// A collection piece's model turns 90 degrees a second.
		Play.Click("collection_button");
		Play.Click("lv_col1");
		Transform model = GameObject.Find("CollectionView/collection").transform;
		// Formats to three decimals so float drift after a second of frames doesn't break the
		// equality.
		Func<Quaternion, string> q = r => $"{r.x:F3} {r.y:F3} {r.z:F3} {r.w:F3}";
		string turned = q(model.localRotation * Quaternion.Euler(new Vector3(0, 90, 0)));
		Engine.Run(1f);
		Assert.Equal(turned, q(model.localRotation));
		Play.Click("back");
		Play.Click("back");

		// The double effect's red light: a colour a second.
		Enter();
		Play.Bingo("coin3");
		List<Color> seen = new List<Color>();
		// A sample is taken before each second runs; six samples span five seconds, and the
		// colours cycle back to red after five.
		for (int i = 0; i < 6; i++, Engine.Run(1f))
			seen.Add(Play.Get<Light>("RedLight").color);
		Assert.Equal(new[] { Color.red, Color.blue, Color.yellow, Color.green, Color.cyan, Color.red }, seen);

		// An opened box's rewards fly out, full size in a second.
		Play.Bingo("golden_tb");
		Play.Click("tbox_btn_open");
		Engine.Run(1.1f);
		Transform fly = Play.Find("tbox_fly(Clone)").transform;
		Engine.Run(0.5f);
		// Half a second into a one-second growth, so the scale should be near 0.5.
		Assert.InRange(fly.localScale.x, 0.45f, 0.65f);
		Engine.Run(0.6f);
		Assert.Equal(1f, fly.localScale.x);

		// The offer timer: hh:mm:ss, its callback once at zero.
		UITool.showDialog("UI/SpecialOfferDialog");
		CountTimer timer = Play.Get<CountTimer>("timer_label");
		int ends = 0;
		timer.setCallback(() => ends++);
		// 90061 s is 25 h 1 min 1 s; hours are not wrapped at 24.
		timer.setTimeSeconds(90061);
		Assert.Equal("25:01:01", Play.Label("timer_label"));
		timer.setTimeSeconds(1);
		// Waits in real time, stepping frames, until the callback fires or four seconds pass; the
		// extra second then checks that it fires only once.
		for (DateTime end = DateTime.Now.AddSeconds(4); ends == 0 && DateTime.Now < end; Thread.Sleep(50))
			Engine.Step();
		Engine.Run(1f);
		Assert.Equal(1, ends);
		Assert.Equal("00:00:00", Play.Label("timer_label"));
	}

	// A small scene of parts that no game scene holds.
	static void Scene(string spec, Action fill)
	{
		Play.Start();
		// The spec builds the objects through Make, fill wires their fields, and loading the scene
		// starts them.
		Engine.RegisterScene("parts", () => { Make(spec); fill(); });
		Engine.LoadScene("parts");
	}

	static string Shown(string slot)
	{
		UISprite icon = Play.Get<UIItemSlot>(slot).icon;
		// Null means the slot shows no icon.
		return icon.enabled ? icon.spriteName : null;
	}

	static string Child(string point)
	{
		Transform t = Play.Find(point).transform;
		// Name of the first child or null, used to see what is attached at a point.
		return t.childCount == 0 ? null : t.GetChild(0).name;
	}

	[Fact]
	public void J28_BridgeTestScreen()
	{
		Scene("BridgeTest:CallJavaCode", () => { });
		Func<object> label = () => typeof(CallJavaCode).GetField("cacheDir", Any).GetValue(Play.Get<CallJavaCode>("BridgeTest"));
		Assert.Equal("Push to get cache dir", label());
		Program.Command("gui Push to get cache dir");
		string xdg = Environment.GetEnvironmentVariable("XDG_CACHE_HOME");
		// Expected path follows XDG_CACHE_HOME, falling back to HOME plus "/.cache" when it is
		// unset or empty.
		Assert.Equal(string.IsNullOrEmpty(xdg) ? Environment.GetEnvironmentVariable("HOME") + "/.cache" : xdg, label());
		Program.Command("gui Test222");
		Assert.Equal("Hello from Java on " + Android.getDeviceModel(), label());
	}

	[Fact]
	public void J29_InventoryExamples()
	{
		GameObject sword = Engine.Prefab(() => new GameObject("sword"));
		InvBaseItem swordItem = new InvBaseItem { id16 = 1, iconName = "sword", slot = S.Weapon, minItemLevel = 5, maxItemLevel = 7, attachment = sword };
		InvBaseItem shieldItem = new InvBaseItem { id16 = 2, slot = S.Shield, attachment = Engine.Prefab(() => new GameObject("shield")) };
		Scene(@"
			Items:InvDatabase
			Hero:InvEquipment,EquipItems
			Hero/hand:InvAttachmentPoint
			Hero/arm:InvAttachmentPoint
			Random:BoxCollider,EquipRandomItem
			Loose:BoxCollider,EquipRandomItem,UIEquipmentSlot
			Weapon:BoxCollider,UIEquipmentSlot
			Bag:BoxCollider,UIStorageSlot,UIItemStorage
			Weapon/icon:UISprite
			Loose/icon:UISprite
			Bag/icon:UISprite", () => {
			Get<InvDatabase>("Items").items.AddRange(new[] { swordItem, shieldItem });
			// ID 99 matches no item in the database, so only the sword and shield are equipped and
			// a warning is logged.
			Get<EquipItems>("Hero").itemIDs = new[] { 1, 99, 2 };
			Get<InvAttachmentPoint>("Hero/hand").slot = Get<UIEquipmentSlot>("Weapon").slot = Get<UIEquipmentSlot>("Loose").slot = S.Weapon;
			Get<InvAttachmentPoint>("Hero/arm").slot = S.Shield;
			Get<EquipRandomItem>("Random").equipment = Get<UIEquipmentSlot>("Weapon").equipment = Get<InvEquipment>("Hero");
			Get<UIStorageSlot>("Bag").storage = Get<UIItemStorage>("Bag");
			foreach (string slot in new[] { "Weapon", "Loose", "Bag" })
				Get<UIItemSlot>(slot).icon = Get<UISprite>(slot + "/icon");
		});
		Engine.Run(0.1f);
		InvEquipment eq = Play.Get<InvEquipment>("Hero");
		InvGameItem held = eq.GetItem(S.Weapon), shield = eq.GetItem(S.Shield);
		Assert.Same(swordItem, held.baseItem);
		Assert.InRange(held.itemLevel, 5, 7);
		Assert.Contains("Warning: Can't resolve the item ID of 99", Engine.Logs);
		Assert.Equal(new[] { "sword(Clone)", "shield(Clone)" }, new[] { Child("hand"), Child("arm") });

		// A click equips a random item; without equipment, nothing.
		Play.Click("Random");
		Play.Click("Loose");
		// Random has equipment and Loose has none, so exactly one of the two slots must now hold a
		// different item.
		Assert.True(eq.GetItem(S.Weapon) != held ^ eq.GetItem(S.Shield) != shield);

		// Slots show their item's icon; a click picks it up, another takes it; one without equipment hands it back.
		held = eq.GetItem(S.Weapon);
		Assert.Equal("sword", Shown("Weapon"));
		Play.Click("Weapon");
		Assert.Null(Shown("Weapon"));
		Assert.Null(Child("hand"));
		Play.Click("Loose");
		Assert.Null(Shown("Loose"));
		Play.Click("Bag");
		Assert.Equal("sword", Shown("Bag"));
		// Clicking Bag takes the sword back onto the cursor, and clicking Weapon re-equips the
		// same item.
		Play.Click("Bag");
		Play.Click("Weapon");
		Assert.Same(held, eq.GetItem(S.Weapon));
		Assert.Equal("sword(Clone)", Child("hand"));

		// The same prefab keeps the child; none removes it.
		InvAttachmentPoint hand = Play.Get<InvAttachmentPoint>("hand");
		// Attaching the prefab already attached returns the existing child rather than a new one.
		Assert.Same(hand.Attach(sword), hand.Attach(sword));
		hand.Attach(null);
		Engine.Step();
		Assert.Null(Child("hand"));
	}

	[Fact]
	public void J30_SmallBehaviours()
	{
		Scene(@"
			Fade:UISprite,MyFadeOut
			Fade2:UISprite,MyFadeOut
			Ring:CircleRotating
			Close:BoxCollider,UIButtonMessage,DestoryOnClick
			Camera:Camera
			View:Camera,UIViewport
			tl
			br", () => {
			Get<UIButtonMessage>("Close").functionName = "OnClicked";
			Get("Camera").tag = "MainCamera";
			Get("tl").transform.position = new Vector3(-2, 3, 0);
			Get("br").transform.position = new Vector3(2, -1, 0);
			Get<UIViewport>("View").topLeft = Get("tl").transform;
			Get<UIViewport>("View").fullSize = 2;
		});
		Engine.SetScreen(640, 1136);
		GameObject fade = Play.Find("Fade"), fade2 = Play.Find("Fade2");
		fade.GetComponent<MyFadeOut>().fadeout(2);
		Engine.Run(1f);
		// fadeout(2) halfway through: alpha about 0.5 at 1 s; Fade2 was never started and stays
		// inactive.
		Assert.Equal(0.5f, fade.GetComponent<UISprite>().alpha, 1);
		Assert.False(fade2.activeSelf);
		Engine.Run(1.1f);
		Assert.False(fade.activeSelf);
		// 2 degrees a second.
		Assert.Equal(Math.Sin(4.2 * Math.PI / 360), Play.Find("Ring").transform.rotation.y, 4);

		Play.Click("Close");
		Assert.Null(Play.Find("Close"));

		// The viewport fits only once both corners are set.
		Camera view = Play.Get<Camera>("View");
		// With only topLeft set, the camera keeps its full-screen rect.
		Assert.True(view.rect == new Rect(0, 0, 1, 1));
		Play.Get<UIViewport>("View").bottomRight = Play.Find("br").transform;
		Engine.Step();
		// The values are for a 640 by 1136 screen with corners at (-2, 3) and (2, -1); the size
		// 0.8 equals fullSize 2 times the height 0.4.
		Assert.Equal(new[] { 0.145, 0.4, 0.71, 0.4, 0.8 }, new[] { view.rect.x, view.rect.y, view.rect.width, view.rect.height, view.orthographicSize }.Select(f => Math.Round(f, 3)));
	}
}
