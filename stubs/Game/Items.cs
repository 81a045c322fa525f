// Stand-in for the game's items, skins and save; its content (the weapons and skins) is the caller's input.
using System.Collections.Generic;
using UnityEngine;

public enum Rarity {
    None,
    Common,
    Rare,
    Epic,
    Legendary
}

public class ItemSkin {
    public string Name;
    public Rarity Rarity;
}

public class SkinPreset : ScriptableObject {
    public List<ItemSkin> Skins = new List<ItemSkin>();

    /// <summary>A random index among the skins of that rarity.</summary>
    public byte GetRandomSkinIndex(Rarity rarity) {
        var matching = new List<byte>();
        for (int i = 0; i < Skins.Count; i++) if (Skins[i].Rarity == rarity) matching.Add((byte)i);
        return matching[Random.Range(0, matching.Count)];
    }
}

public class Item : ScriptableObject {
    public byte ID;
    public SkinPreset SkinPreset;
}

public static class GameInfo {
    public static readonly List<Item> Items = new List<Item>();
    /// <summary>The boat is no item; it has ID 255 on the wheel.</summary>
    public static SkinPreset BoatSkinPreset;

    public static Item IDToItem(byte id) {
        foreach (Item item in Items) if (item.ID == id) return item;
        return null;
    }
}

/// <summary>The local player's unlocked skins.</summary>
public class SaveData {
    private readonly HashSet<(byte, byte)> _unlocked = new HashSet<(byte, byte)>();

    /// <summary>Null until the save is loaded.</summary>
    public static SaveData Current { get; set; }

    public bool IsUnlocked(byte itemID, byte skin) {
        return _unlocked.Contains((itemID, skin));
    }

    public void Unlock(byte itemID, byte skin) {
        _unlocked.Add((itemID, skin));
    }
}

public class Player : FishNet.Object.NetworkBehaviour {
    public ulong SteamID;
    public string SteamName;
}

public static class SteamManager {
    public static Steamworks.CSteamID CurrentLobbyID { get; set; }
}
