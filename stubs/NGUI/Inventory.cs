// Stand-in for the NGUI library: the inventory types of its examples (items, databases, equipment, storage, slots).
using System.Collections.Generic;
using UnityEngine;

public class InvBaseItem
{
	public enum Slot { None, Weapon, Shield, Body, Shoulders, Bracers, Boots, Trinket }

	public int id16;
	public string name;
	public Slot slot = Slot.None;
	public int minItemLevel = 1;
	public int maxItemLevel = 50;
	public GameObject attachment;
	public string iconName = "";
}

public class InvGameItem
{
	public enum Quality { Broken, Cursed, Damaged, Worn, Sturdy, Polished, Improved, Crafted, Superior, Enchanted, Epic, Legendary }

	public Quality quality = Quality.Sturdy;
	public int itemLevel = 1;

	int mBaseItemID;
	InvBaseItem mBaseItem;

	public InvGameItem (int id, InvBaseItem bi) { mBaseItemID = id; mBaseItem = bi; }

	public InvBaseItem baseItem
	{
		get { if (mBaseItem == null) mBaseItem = InvDatabase.FindByID(mBaseItemID); return mBaseItem; }
	}
}

public class InvDatabase : MonoBehaviour
{
	static List<InvDatabase> mList = new List<InvDatabase>();

	/// <summary>Items are found by (databaseID << 16) | id16.</summary>
	public int databaseID;
	public List<InvBaseItem> items = new List<InvBaseItem>();

	/// <summary>Every database that has woken and not been destroyed.</summary>
	public static InvDatabase[] list
	{
		get { mList.RemoveAll(db => db == null); return mList.ToArray(); }
	}

	void Awake () { if (!mList.Contains(this)) mList.Add(this); }
	void OnDestroy () { mList.Remove(this); }

	public static InvBaseItem FindByID (int id)
	{
		foreach (InvDatabase db in list)
		{
			if (db.databaseID != (id >> 16)) continue;
			foreach (InvBaseItem item in db.items)
				if (item != null && item.id16 == (id & 0xFFFF)) return item;
		}
		return null;
	}
}

public class InvEquipment : MonoBehaviour
{
	InvGameItem[] mItems = new InvGameItem[8];

	public InvGameItem GetItem (InvBaseItem.Slot slot)
	{
		return (slot == InvBaseItem.Slot.None) ? null : mItems[(int)slot];
	}

	/// <summary>
	/// Puts the item in the slot and returns the one it held. An item of another slot is refused
	/// (handed back). The item's prefab goes onto the attachment points of that slot.
	/// </summary>
	public InvGameItem Replace (InvBaseItem.Slot slot, InvGameItem item)
	{
		InvBaseItem bi = (item != null) ? item.baseItem : null;
		if (slot == InvBaseItem.Slot.None || (item != null && (bi == null || bi.slot != slot))) return item;
		InvGameItem prev = mItems[(int)slot];
		mItems[(int)slot] = item;
		Attach(transform, slot, (bi != null) ? bi.attachment : null);
		return prev;
	}

	public InvGameItem Equip (InvGameItem item)
	{
		if (item == null || item.baseItem == null) return item;
		return Replace(item.baseItem.slot, item);
	}

	// InvAttachmentPoint is one of the game's scripts (src/), which this library cannot name, so
	// it is found by name and reached by reflection: its slot field and Attach(GameObject).
	static System.Type mPointType;

	static void Attach (Transform t, InvBaseItem.Slot slot, GameObject prefab)
	{
		if (mPointType == null)
			foreach (System.Reflection.Assembly asm in System.AppDomain.CurrentDomain.GetAssemblies())
				mPointType = mPointType ?? asm.GetType("InvAttachmentPoint");
		Component point = (mPointType != null) ? t.GetComponent(mPointType) : null;
		if (point != null && (InvBaseItem.Slot)mPointType.GetField("slot").GetValue(point) == slot)
			mPointType.GetMethod("Attach").Invoke(point, new object[] { prefab });
		for (int i = 0; i < t.childCount; i++) Attach(t.GetChild(i), slot, prefab);
	}
}

public class UIItemStorage : MonoBehaviour
{
	public int maxItemCount = 8;
	public List<InvGameItem> items = new List<InvGameItem>();

	public InvGameItem GetItem (int slot)
	{
		return (slot >= 0 && slot < items.Count) ? items[slot] : null;
	}

	/// <summary>Puts the item in the slot and returns the one it held; a slot out of range hands the item back.</summary>
	public InvGameItem Replace (int slot, InvGameItem item)
	{
		if (slot < 0 || slot >= maxItemCount) return item;
		while (items.Count <= slot) items.Add(null);
		InvGameItem prev = items[slot];
		items[slot] = item;
		return prev;
	}
}

public abstract class UIItemSlot : MonoBehaviour
{
	// The item picked up by the last click, carried to the next slot clicked.
	static InvGameItem mHeld;

	protected abstract InvGameItem observedItem { get; }
	protected abstract InvGameItem Replace (InvGameItem item);

	/// <summary>Shows the observed item's icon each frame, hidden while the slot is empty.</summary>
	public UISprite icon;

	void Update ()
	{
		InvBaseItem bi = (observedItem != null) ? observedItem.baseItem : null;
		if (icon == null) return;
		icon.enabled = (bi != null);
		if (bi != null) icon.spriteName = bi.iconName;
	}

	/// <summary>Swaps the held item with the slot's.</summary>
	protected void OnClick () { mHeld = Replace(mHeld); }
}
