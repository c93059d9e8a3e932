using UnityEngine;

/// <summary>
/// Example script showing how to add items to an equipment slot.
/// </summary>

[AddComponentMenu("NGUI/Examples/Equip Items")]
public class EquipItems : MonoBehaviour {
	public int[] itemIDs;

	void Start () {
		if (itemIDs != null && itemIDs.Length > 0) {
			// Ensure we have an equipment container
			var equip = GetComponent<InvEquipment>();
			// Adds the equipment container if the object lacks one.
			if (equip == null) equip = gameObject.AddComponent<InvEquipment>();

			// The int Random.Range excludes its upper bound, so quality is drawn from 0 to 11 and
			// cast to the enum.
			int qualityCount = 12;

			// Go through each item
			for (int i = 0, imax = itemIDs.Length; i < imax; ++i) {
				int itemID = itemIDs[i];

				// Retrieve the item using its ID
				InvBaseItem baseItem = InvDatabase.FindByID(itemID);

				if (baseItem != null) {
					// Create a sample item
					var item = new InvGameItem(itemID, baseItem);
					item.quality = (InvGameItem.Quality)Random.Range(0, qualityCount);
					// Level is random within the base item's own min–max range.
					item.itemLevel = NGUITools.RandomRange(baseItem.minItemLevel, baseItem.maxItemLevel);

					// Equip this item
					equip.Equip(item);
				} else {
					Debug.LogWarning("Can't resolve the item ID of " + itemID);
				}
			}
		}

		// Remove this script from the game entirely -- it's no longer needed
		Destroy(this);
	}
}
