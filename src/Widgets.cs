/*
 * EquipItems equips each listed ID found in the item database on start, adding an InvEquipment if
 * none exists; EquipRandomItem equips a random item from the first database on click. Both roll a
 * random quality and a level within the item's range.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Examples/Equip Items")]
public class EquipItems : MonoBehaviour
{
	public int[] itemIDs;

	void Start ()
	{
		if (itemIDs != null && itemIDs.Length > 0)
		{
			InvEquipment eq = GetComponent<InvEquipment>();
			if (eq == null) eq = gameObject.AddComponent<InvEquipment>();
			int rares = 12;

			for (int i = 0, imax = itemIDs.Length; i < imax; ++i)
			{
				int id = itemIDs[i];
				InvBaseItem item = InvDatabase.FindByID(id);

				if (item != null)
				{
					InvGameItem item2 = new InvGameItem(id, item);
					// Integer Random.Range excludes the upper bound, so quality is one of 0
					// through 11.
					item2.quality = (InvGameItem.Quality)Random.Range(0, rares);
					item2.itemLevel = NGUITools.RandomRange(item.minItemLevel, item.maxItemLevel);
					eq.Equip(item2);
				}
				else Debug.LogWarning("Can't resolve the item ID of " + id);
			}
		}
		// Runs even when no IDs are set, so the component removes itself after its one Start.
		Destroy(this);
	}
}

[AddComponentMenu("NGUI/Examples/Equip Random Item")]
public class EquipRandomItem : MonoBehaviour
{
	public InvEquipment equipment;

	void OnClick ()
	{
		if (equipment == null) return;
		var items = InvDatabase.list[0].items;
		if (items.Count == 0) return;
		int rares = 12;

		int itemIE = Random.Range(0, items.Count);
		var item = items[itemIE];
		InvGameItem item2 = new InvGameItem(itemIE, item);
		item2.quality = (InvGameItem.Quality)Random.Range(0, rares);
		item2.itemLevel = NGUITools.RandomRange(item.minItemLevel, item.maxItemLevel);
		equipment.Equip(item2);
	}
}
