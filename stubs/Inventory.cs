// Stand-in for the NGUI inventory example (InvDatabase, InvBaseItem, InvGameItem, InvEquipment,
// NGUITools.RandomRange): item databases in the scene, items and an equipment of slots.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class InvBaseItem
{
    public enum Slot { None, Weapon, Shield, Body, Shoulder, Bracers, Boots, Trinket }

    public int id16;
    public string name;
    public Slot slot;
    public int minItemLevel = 1, maxItemLevel = 50;
}

public class InvGameItem
{
    public enum Quality { Broken, Cursed, Damaged, Worn, Sturdy, Polished, Improved, Crafted, Superior, Enchanted, Epic, Legendary }

    public InvGameItem(int id, InvBaseItem bi)
    {
        itemID = id;
        baseItem = bi;
    }

    public int itemID { get; }
    public InvBaseItem baseItem { get; }
    public Quality quality = Quality.Sturdy;
    public int itemLevel = 1;
}

public class InvDatabase : MonoBehaviour
{
    static readonly List<InvDatabase> databases = new List<InvDatabase>();

    public List<InvBaseItem> items = new List<InvBaseItem>();

    /// <summary>The databases of the loaded scene.</summary>
    public static InvDatabase[] list => databases.ToArray();

    void OnEnable() => databases.Add(this);
    void OnDisable() => databases.Remove(this);

    public static InvBaseItem FindByID(int id)
    {
        foreach (var db in databases)
        {
            var item = db.items.Find(i => i.id16 == id);
            if (item != null) return item;
        }
        return null;
    }
}

public class InvEquipment : MonoBehaviour
{
    public InvGameItem[] equippedItems = new InvGameItem[Enum.GetValues(typeof(InvBaseItem.Slot)).Length];

    /// <summary>Puts the item in its slot and returns what the slot held.</summary>
    public InvGameItem Equip(InvGameItem item)
    {
        int slot = (int)item.baseItem.slot;
        var previous = equippedItems[slot];
        equippedItems[slot] = item;
        return previous;
    }
}

public static class NGUITools
{
    /// <summary>Both bounds inclusive.</summary>
    public static int RandomRange(int min, int max) => UnityEngine.Random.Range(min, max + 1);
}
