using UnityEngine;

/// <summary>
/// Item slot onto which the player can drag items, or assign Item IDs in order to equip them.
/// </summary>

[AddComponentMenu("NGUI/Examples/UI Storage Slot")]
public class UIStorageSlot : UIItemSlot
{
	public UIItemStorage storage;
	public int slot;

	protected override InvGameItem observedItem
	{
		// Without storage there is no observed item.
		get { return (storage != null) ? storage.GetItem(slot) : null; }
	}

	protected override InvGameItem Replace (InvGameItem item)
	{
		// Without storage the item is handed back unchanged.
		return (storage != null) ? storage.Replace(slot, item) : item;
	}
}
