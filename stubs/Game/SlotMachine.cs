// Stand-in for the game's slot machine: the host picks a wheel, every machine shows it and the prize list.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class SlotMachine : MonoBehaviour {
    internal static SlotMachine _instance;
    private static Player _playerWhoRolled;
    private TextMeshProUGUI _prizesText;

    public static Item[] AvailableItems { get; private set; }
    public static bool ExcludeBoat { get; private set; }

    /// <summary>The wheel of the last roll, as Roll got it, and the prize's index in it.</summary>
    public byte[] ItemIDs { get; private set; }
    public byte[] ItemSkins { get; private set; }
    public byte Rolled { get; private set; }

    private void Awake() {
        _instance = this;
        AvailableItems = GameInfo.Items.ToArray();
        _prizesText = new GameObject("PrizesText").AddComponent<TextMeshProUGUI>();
        _prizesText.transform.SetParent(transform, false);
        UpdatePrizesText();
    }

    /// <summary>Shows the wheel; on clients the host's RPC calls it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Roll(Player roller, byte[] itemIDs, byte[] itemSkins, byte rolled) {
        _playerWhoRolled = roller;
        ItemIDs = itemIDs;
        ItemSkins = itemSkins;
        Rolled = rolled;
    }

    /// <summary>Called when the wheel stops: a local roller unlocks the prize.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnRollFinished() {
        if (_playerWhoRolled?.Owner?.IsLocalClient != true || SaveData.Current == null) return;
        SaveData.Current.Unlock(ItemIDs[Rolled], ItemSkins[Rolled]);
    }

    /// <summary>A line per prize, the boat last unless it is excluded.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdatePrizesText() {
        var lines = new List<string>();
        foreach (Item item in AvailableItems) lines.Add(item.name);
        if (!ExcludeBoat) lines.Add("Boat");
        _prizesText.text = string.Join("\n", lines);
    }
}

public class SlotMachineManager : FishNet.Object.NetworkBehaviour {
    private const int Slots = 6;

    /// <summary>On the host: picks the wheel's slots, a skin for each and the prize, and rolls them.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RollRandom(Player roller) {
        Item[] items = SlotMachine.AvailableItems;
        var itemIDs = new byte[Slots];
        var itemSkins = new byte[Slots];
        for (int i = 0; i < Slots; i++) {
            int pick = Random.Range(0, items.Length + (SlotMachine.ExcludeBoat ? 0 : 1));
            SkinPreset preset = pick < items.Length ? items[pick].SkinPreset : GameInfo.BoatSkinPreset;
            itemIDs[i] = pick < items.Length ? items[pick].ID : (byte)255;
            itemSkins[i] = (byte)Random.Range(0, preset.Skins.Count);
        }
        SlotMachine._instance.Roll(roller, itemIDs, itemSkins, (byte)Random.Range(0, Slots));
    }
}
