// The start: plays the host's part of a short session on the game's stand-ins, printing what the game would show.
using System;
using System.Linq;
using BepInEx.Bootstrap;
using FishNet;
using FishNet.Connection;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

const string Key = "BetterSkinRolls";

// the game's content: four weapons and the boat, each with a default skin and one of each rarity
string[] weapons = { "Pistol", "Shotgun", "Rifle", "Sniper" };
for (int i = 0; i < weapons.Length; i++) GameInfo.Items.Add(new Item { name = weapons[i], ID = (byte)(i + 1), SkinPreset = Skins() });
GameInfo.BoatSkinPreset = Skins();
LocalizationSettings.SelectedLocale = Locale.CreateLocale("en");

// the save: the Pistol's and the boat's collections are complete, the Shotgun's lacks its Legendary
SaveData.Current = new SaveData();
foreach (byte id in new byte[] { 1, 255 }) for (byte skin = 1; skin <= 4; skin++) SaveData.Current.Unlock(id, skin);
for (byte skin = 1; skin <= 3; skin++) SaveData.Current.Unlock(2, skin);

// this machine hosts a lobby that Alice, who has the mod and has completed the Rifle and the Sniper, joined
var lobby = new CSteamID(5000);
Player me = NewPlayer(100, "You", true);
Player alice = NewPlayer(200, "Alice", false);
SteamManager.CurrentLobbyID = lobby;
InstanceFinder.IsServerStarted = true;
SteamMatchmaking.LocalUser = new CSteamID(alice.SteamID);
SteamMatchmaking.SetLobbyMemberData(lobby, Key, "on:3,4");
SteamMatchmaking.LocalUser = new CSteamID(me.SteamID);

var machine = new GameObject("SlotMachine").AddComponent<SlotMachine>();
var manager = new GameObject("SlotMachineManager").AddComponent<SlotMachineManager>();
var pause = new GameObject("PauseMenu").AddComponent<PauseManager>();

Console.WriteLine("== BepInEx starts the plug-in");
GameObject plugin = Chainloader.Start(typeof(BetterSkinRolls.Plugin).Assembly)[0].gameObject;
plugin.SendMessage("Update");
Console.WriteLine($"Lobby data: {Key} = \"{SteamMatchmaking.GetLobbyData(lobby, Key)}\"; your member data: \"{MemberData(me)}\"; Alice's: \"{MemberData(alice)}\"");

Console.WriteLine("\n== Alice rolls");
manager.RollRandom(alice);
Console.WriteLine("Alice's wheel: " + Wheel());

Console.WriteLine("\n== You roll");
manager.RollRandom(me);
Console.WriteLine("Your wheel: " + Wheel());
machine.OnRollFinished();
Console.WriteLine($"You won: {Slot(machine.ItemIDs[machine.Rolled], machine.ItemSkins[machine.Rolled])}");
Console.WriteLine($"Your member data: \"{MemberData(me)}\"");
Console.WriteLine("Prize list:\n" + Prizes());

Console.WriteLine("\n== The pause menu's options");
pause.OnPause();
Transform options = pause.transform.Find("OptionsScreen");
Transform tabs = options.Find("UpperButtonHolder");
foreach (Transform tab in tabs) Console.WriteLine($"Tab {tab.name}: \"{tab.GetComponentInChildren<TextMeshProUGUI>(true).text}\", width {((RectTransform)tab).sizeDelta.x:0.#}");
tabs.GetChild(tabs.childCount - 1).GetComponent<Button>().onClick.Invoke();
Transform panel = options.Find("BetterSkinRollsDisplay (To toggle)");
Console.WriteLine($"Skin Rolls tab clicked: its panel shown {panel.gameObject.activeSelf}, Gameplay shown {options.Find("GameplayDisplay").gameObject.activeSelf}");
PrintPanel();
Console.WriteLine("Turning off \"Strike completed prizes\"");
Toggle strike = panel.GetComponentsInChildren<Toggle>(true)[1];
strike.isOn = false;
Console.WriteLine("Prize list:\n" + Prizes());
Console.WriteLine("Turning it on again");
strike.isOn = true;
Console.WriteLine("Prize list:\n" + Prizes());
Console.WriteLine("The game switches to French");
LocalizationSettings.SelectedLocale = Locale.CreateLocale("fr");
PrintPanel();

Console.WriteLine("\n== As a client, under a host without the mod");
InstanceFinder.IsServerStarted = false;
SteamManager.CurrentLobbyID = new CSteamID(6000);
plugin.SendMessage("Update");
byte[] itemIDs = { 1, 2, 255, 3, 1, 4 };
byte[] itemSkins = { 1, 2, 3, 4, 4, 1 };
Console.WriteLine("The host's wheel: " + string.Join(" | ", itemIDs.Select((id, i) => Slot(id, itemSkins[i]))));
machine.Roll(me, itemIDs, itemSkins, 0);
Console.WriteLine("Your screen shows: " + Wheel());

SkinPreset Skins() {
    var preset = new SkinPreset();
    foreach (var (name, rarity) in new[] { ("Default", Rarity.None), ("Sand", Rarity.Common), ("Frost", Rarity.Rare), ("Ember", Rarity.Epic), ("Gold", Rarity.Legendary) })
        preset.Skins.Add(new ItemSkin { Name = name, Rarity = rarity });
    return preset;
}

Player NewPlayer(ulong id, string name, bool local) {
    Player player = new GameObject(name).AddComponent<Player>();
    player.SteamID = id;
    player.SteamName = name;
    player.Owner = new NetworkConnection(local);
    return player;
}

string MemberData(Player player) => SteamMatchmaking.GetLobbyMemberData(lobby, new CSteamID(player.SteamID), Key);

string Slot(byte id, byte skin) {
    ItemSkin itemSkin = (id == 255 ? GameInfo.BoatSkinPreset : GameInfo.IDToItem(id).SkinPreset).Skins[skin];
    return $"{(id == 255 ? "Boat" : GameInfo.IDToItem(id).name)} {itemSkin.Name} ({itemSkin.Rarity})";
}

string Wheel() => string.Join(" | ", machine.ItemIDs.Select((id, i) => Slot(id, machine.ItemSkins[i])));

string Prizes() => "  " + machine.GetComponentInChildren<TextMeshProUGUI>(true).text.Replace("\n", "\n  ");

void PrintPanel() {
    foreach (Transform row in panel.Find("Layout")) {
        Toggle toggle = row.GetComponentInChildren<Toggle>(true);
        Console.WriteLine($"  {row.GetComponentInChildren<TextMeshProUGUI>(true).text}{(toggle ? $" [{(toggle.isOn ? "x" : " ")}]" : "")}");
    }
}
