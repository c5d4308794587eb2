using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using S = InvBaseItem.Slot;

public class SmallPartsTests
{
	const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic;

	// A small scene of parts that no scene of the game holds, built as a scene would be.
	static void Scene(string spec, Action fill)
	{
		Play.Start();
		Engine.RegisterScene("parts", () => { Host.Make(spec); fill(); });
		Engine.LoadScene("parts");
	}

	static T Get<T>(string path) where T : Component { return Host.Get<T>(path); }

	static InvGameItem Shown(string slot)
	{
		UIItemSlot s = Play.Get<UIItemSlot>(slot);
		return (InvGameItem)s.GetType().GetProperty("observedItem", Any).GetValue(s);
	}

	static string Child(string point)
	{
		Transform t = Play.Find(point).transform;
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
		Assert.Equal(string.IsNullOrEmpty(xdg) ? Environment.GetEnvironmentVariable("HOME") + "/.cache" : xdg, label());
		Program.Command("gui Test222");
		Assert.Equal("Hello from Java on " + Android.getDeviceModel(), label());
	}

	[Fact]
	public void J29_InventoryExamples()
	{
		GameObject sword = Engine.Prefab(() => new GameObject("sword"));
		InvBaseItem swordItem = new InvBaseItem { id16 = 1, slot = S.Weapon, minItemLevel = 5, maxItemLevel = 7, attachment = sword };
		InvBaseItem shieldItem = new InvBaseItem { id16 = 2, slot = S.Shield, attachment = Engine.Prefab(() => new GameObject("shield")) };
		Scene(@"
			Items:InvDatabase
			Hero:InvEquipment,EquipItems
			Hero/hand:InvAttachmentPoint
			Hero/arm:InvAttachmentPoint
			Random:BoxCollider,EquipRandomItem
			Loose:BoxCollider,EquipRandomItem,UIEquipmentSlot
			Weapon:BoxCollider,UIEquipmentSlot
			Bag:BoxCollider,UIStorageSlot,UIItemStorage", () => {
			Get<InvDatabase>("Items").items.AddRange(new[] { swordItem, shieldItem });
			Get<EquipItems>("Hero").itemIDs = new[] { 1, 99, 2 };
			Get<InvAttachmentPoint>("Hero/hand").slot = Get<UIEquipmentSlot>("Weapon").slot = Get<UIEquipmentSlot>("Loose").slot = S.Weapon;
			Get<InvAttachmentPoint>("Hero/arm").slot = S.Shield;
			Get<EquipRandomItem>("Random").equipment = Get<UIEquipmentSlot>("Weapon").equipment = Get<InvEquipment>("Hero");
			Get<UIStorageSlot>("Bag").storage = Get<UIItemStorage>("Bag");
		});
		Engine.Run(0.1f);
		InvEquipment eq = Play.Get<InvEquipment>("Hero");
		InvGameItem held = eq.GetItem(S.Weapon), shield = eq.GetItem(S.Shield);
		Assert.Same(swordItem, held.baseItem);
		Assert.InRange(held.itemLevel, 5, 7);
		Assert.Same(shieldItem, shield.baseItem);
		Assert.Contains("Warning: Can't resolve the item ID of 99", Engine.Logs);
		Assert.Null(Play.Get<EquipItems>("Hero"));
		Assert.Equal(new[] { "sword(Clone)", "shield(Clone)" }, new[] { Child("hand"), Child("arm") });

		// A click equips a random item of the database; without equipment it does nothing.
		Play.Click("Random");
		Play.Click("Loose");
		Assert.True(eq.GetItem(S.Weapon) != held ^ eq.GetItem(S.Shield) != shield);
		Assert.Equal(1, Play.Find("hand").transform.childCount);

		// Slots show their item; a click picks it up, another slot takes it; a slot without equipment hands it back.
		held = Shown("Weapon");
		Assert.Same(eq.GetItem(S.Weapon), held);
		Play.Click("Weapon");
		Assert.Null(Shown("Weapon"));
		Assert.Null(Child("hand"));
		Play.Click("Loose");
		Assert.Null(Shown("Loose"));
		Play.Click("Bag");
		Assert.Same(held, Shown("Bag"));
		Play.Click("Bag");
		Play.Click("Weapon");
		Assert.Same(held, Shown("Weapon"));
		Assert.Null(Shown("Bag"));
		Assert.Equal("sword(Clone)", Child("hand"));

		// The same prefab keeps the child; none removes it.
		InvAttachmentPoint hand = Play.Get<InvAttachmentPoint>("hand");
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
			Host.Get("Camera").tag = "MainCamera";
			Host.Get("tl").transform.position = new Vector3(-2, 3, 0);
			Host.Get("br").transform.position = new Vector3(2, -1, 0);
			Get<UIViewport>("View").topLeft = Host.Get("tl").transform;
			Get<UIViewport>("View").fullSize = 2;
		});
		Engine.SetScreen(640, 1136);
		GameObject fade = Play.Find("Fade"), fade2 = Play.Find("Fade2");
		fade.GetComponent<MyFadeOut>().fadeout(2);
		Engine.Run(1f);
		Assert.Equal(0.5f, fade.GetComponent<UISprite>().alpha, 1);
		Assert.False(fade2.activeSelf);
		Engine.Run(1.1f);
		Assert.False(fade.activeSelf);
		// Two degrees a second: 4.2 in 2.1 s.
		Assert.Equal(Math.Sin(4.2 * Math.PI / 360), Play.Find("Ring").transform.rotation.y, 4);

		Play.Click("Close");
		Assert.Null(Play.Find("Close"));

		// The viewport fits only once both corners are set.
		Camera view = Play.Get<Camera>("View");
		Assert.True(view.rect == new Rect(0, 0, 1, 1));
		Play.Get<UIViewport>("View").bottomRight = Play.Find("br").transform;
		Engine.Step();
		Assert.Equal(new[] { 0.145, 0.4, 0.71, 0.4, 0.8 }, new[] { view.rect.x, view.rect.y, view.rect.width, view.rect.height, view.orthographicSize }.Select(f => Math.Round(f, 3)));
	}
}
