using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class SmallPartsTests
{
	// Loads a small scene of parts that no scene of the game holds, built as a scene would be.
	static void Scene(string spec, Action fill)
	{
		Play.Start();
		Engine.RegisterScene("parts", () => { Host.Make(spec); fill(); });
		Engine.LoadScene("parts");
	}

	static object Field(object o, string name)
	{
		Type t = o.GetType();
		while (t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) == null)
			t = t.BaseType;
		return t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
	}

	static InvGameItem Shown(UIItemSlot slot)
	{
		return (InvGameItem)slot.GetType().GetProperty("observedItem", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(slot);
	}

	static string Child(string point)
	{
		Transform t = Play.Find(point).transform;
		return t.childCount == 0 ? null : t.GetChild(0).name;
	}

	[Fact]
	public void J28_BridgeTestScreen()
	{
		CallJavaCode screen = null;
		Scene("BridgeTest:CallJavaCode", () => screen = Host.Get<CallJavaCode>("BridgeTest"));
		Program.Command("gui Test");
		Assert.Equal("Push to get cache dir", Field(screen, "cacheDir"));
		Program.Command("gui Push to get cache dir");
		string xdg = Environment.GetEnvironmentVariable("XDG_CACHE_HOME");
		Assert.Equal(string.IsNullOrEmpty(xdg) ? Environment.GetEnvironmentVariable("HOME") + "/.cache" : xdg, Field(screen, "cacheDir"));
		Program.Command("gui Test222");
		Assert.Equal("Hello from Java on " + Android.getDeviceModel(), Field(screen, "cacheDir"));
	}

	[Fact]
	public void J29_InventoryExamples()
	{
		GameObject sword = Engine.Prefab(() => new GameObject("sword")), shield = Engine.Prefab(() => new GameObject("shield"));
		InvBaseItem swordItem = new InvBaseItem { id16 = 1, name = "sword", slot = InvBaseItem.Slot.Weapon, minItemLevel = 5, maxItemLevel = 7, attachment = sword };
		InvBaseItem shieldItem = new InvBaseItem { id16 = 2, name = "shield", slot = InvBaseItem.Slot.Shield, attachment = shield };
		Scene(@"
			Items:InvDatabase
			Hero:InvEquipment,EquipItems
			Hero/hand:InvAttachmentPoint
			Hero/arm:InvAttachmentPoint
			Random:BoxCollider,EquipRandomItem
			Loose:BoxCollider,EquipRandomItem,UIEquipmentSlot
			WeaponSlot:BoxCollider,UIEquipmentSlot
			Bag:UIItemStorage
			BagSlot:BoxCollider,UIStorageSlot", () => {
			Host.Get<InvDatabase>("Items").items.AddRange(new[] { swordItem, shieldItem });
			Host.Get<EquipItems>("Hero").itemIDs = new[] { 1, 99, 2 };
			Host.Get<InvAttachmentPoint>("Hero/hand").slot = InvBaseItem.Slot.Weapon;
			Host.Get<InvAttachmentPoint>("Hero/arm").slot = InvBaseItem.Slot.Shield;
			Host.Get<EquipRandomItem>("Random").equipment = Host.Get<UIEquipmentSlot>("WeaponSlot").equipment = Host.Get<InvEquipment>("Hero");
			Host.Get<UIEquipmentSlot>("WeaponSlot").slot = Host.Get<UIEquipmentSlot>("Loose").slot = InvBaseItem.Slot.Weapon;
			Host.Get<UIStorageSlot>("BagSlot").storage = Host.Get<UIItemStorage>("Bag");
		});
		Engine.Run(0.1f);
		InvEquipment eq = Play.Get<InvEquipment>("Hero");
		InvGameItem held = eq.GetItem(InvBaseItem.Slot.Weapon);
		Assert.Same(swordItem, held.baseItem);
		Assert.InRange(held.itemLevel, 5, 7);
		Assert.InRange((int)held.quality, 0, 11);
		Assert.Same(shieldItem, eq.GetItem(InvBaseItem.Slot.Shield).baseItem);
		Assert.Contains("Warning: Can't resolve the item ID of 99", Engine.Logs);
		Assert.Null(Play.Get<EquipItems>("Hero"));
		Assert.Equal(new[] { "sword(Clone)", "shield(Clone)" }, new[] { Child("hand"), Child("arm") });

		// A click equips a random item of the database; without equipment it does nothing.
		InvGameItem shieldHeld = eq.GetItem(InvBaseItem.Slot.Shield);
		Play.Click("Random");
		Play.Click("Loose");
		Assert.True(eq.GetItem(InvBaseItem.Slot.Weapon) != held ^ eq.GetItem(InvBaseItem.Slot.Shield) != shieldHeld);
		Assert.Equal(1, Play.Find("hand").transform.childCount);

		// Slots show their item; a click picks it up, another slot takes it.
		UIEquipmentSlot weaponSlot = Play.Get<UIEquipmentSlot>("WeaponSlot");
		UIStorageSlot bagSlot = Play.Get<UIStorageSlot>("BagSlot");
		held = Shown(weaponSlot);
		Assert.Same(eq.GetItem(InvBaseItem.Slot.Weapon), held);
		Play.Click("WeaponSlot");
		Assert.Null(Shown(weaponSlot));
		Assert.Null(Child("hand"));
		Play.Click("Loose");
		Assert.Null(Shown(Play.Get<UIEquipmentSlot>("Loose")));
		Play.Click("BagSlot");
		Assert.Same(held, Shown(bagSlot));
		Play.Click("BagSlot");
		Play.Click("WeaponSlot");
		Assert.Same(held, Shown(weaponSlot));
		Assert.Null(Shown(bagSlot));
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
			View/tl
			View/br", () => {
			Host.Get<UIButtonMessage>("Close").functionName = "OnClicked";
			Host.Get("Camera").tag = "MainCamera";
			Host.Get("View/tl").transform.position = new Vector3(-2, 3, 0);
			Host.Get("View/br").transform.position = new Vector3(2, -1, 0);
			Host.Get<UIViewport>("View").topLeft = Host.Get("View/tl").transform;
			Host.Get<UIViewport>("View").fullSize = 2;
		});
		Engine.SetScreen(640, 1136);
		GameObject fade = Play.Find("Fade"), fade2 = Play.Find("Fade2");
		fade.GetComponent<MyFadeOut>().fadeout(2);
		Engine.Run(1f);
		Assert.Equal(0.5f, fade.GetComponent<UISprite>().alpha, 1);
		Assert.False(fade2.activeSelf);
		Engine.Run(1.1f);
		Assert.False(fade.activeSelf);

		// Two degrees a second: 4.2 degrees in 2.1 s.
		Assert.Equal(Math.Sin(4.2 * Math.PI / 360), Play.Find("Ring").transform.rotation.y, 4);

		Play.Click("Close");
		Assert.Null(Play.Find("Close"));

		// The viewport fits only once both corners are set.
		Camera view = Play.Get<Camera>("View");
		Assert.True(view.rect == new Rect(0, 0, 1, 1));
		Play.Get<UIViewport>("View").bottomRight = Play.Find("br").transform;
		Engine.Step();
		Assert.Equal(new[] { 0.145f, 0.4f, 0.71f, 0.4f, 0.8f }.Select(f => Math.Round(f, 3)), new[] { view.rect.x, view.rect.y, view.rect.width, view.rect.height, view.orthographicSize }.Select(f => Math.Round(f, 3)));
	}
}
