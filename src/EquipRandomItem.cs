using UnityEngine;

/// <summary>
/// Example script showing how to create and equip a random sample item.
/// </summary>

[AddComponentMenu("NGUI/Examples/Equip Random Item")]
public class EquipRandomItem : MonoBehaviour {
	public InvEquipment equipment;

	void OnClick () {
		if (equipment == null) return;

		// Only the first database is used, and the list index is also passed as the item ID.
		var list = InvDatabase.list[0].items;
		if (list.Count == 0) return;

		int qualityCount = 12;

		// Create a sample item
		int index = Random.Range(0, list.Count);
		var baseItem = list[index];
		var item = new InvGameItem(index, baseItem);
		item.quality = (InvGameItem.Quality)Random.Range(0, qualityCount);
		item.itemLevel = NGUITools.RandomRange(baseItem.minItemLevel, baseItem.maxItemLevel);

		// Equip this item
		if (equipment != null) equipment.Equip(item);
	}
}
