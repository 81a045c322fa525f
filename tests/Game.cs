using System;
using System.IO;
using BepInEx.Bootstrap;
using FishNet;
using FishNet.Connection;
using HarmonyLib;
using Steamworks;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Xunit;

// The plug-in's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BetterSkinRolls.Tests {
    /// <summary>The game as the example drives it: Pistol (1), Shotgun (2), Rifle (3) and the boat (255).</summary>
    internal static class Game {
        public const string Cfg = "BepInEx/config/BetterSkinRolls.cfg";
        public static readonly Player Me = NewPlayer(100, "You", true);
        public static readonly Player Other = NewPlayer(200, "Alice", false);
        public static SlotMachine Machine;
        public static SlotMachineManager Manager;
        public static PauseManager Pause;
        private static GameObject _plugin;
        private static ulong _lobby = 5000;

        static Game() {
            string[] weapons = { "Pistol", "Shotgun", "Rifle" };
            for (int i = 0; i < weapons.Length; i++) GameInfo.Items.Add(new Item { name = weapons[i], ID = (byte)(i + 1), SkinPreset = Skins() });
            GameInfo.BoatSkinPreset = Skins();
        }

        /// <summary>A new session in a new lobby: the game's objects, an empty save, and the plug-in started with this .cfg text.</summary>
        public static void Start(string cfg = "", bool host = true) {
            new Harmony("tests").UnpatchAll(Plugin.Guid);
            if (Machine) foreach (Component old in new Component[] { Machine, Manager, Pause }) UnityEngine.Object.Destroy(old.gameObject);
            Directory.CreateDirectory(Path.GetDirectoryName(Cfg));
            File.WriteAllText(Cfg, cfg);
            SaveData.Current = new SaveData();
            NewLobby();
            SteamMatchmaking.LocalUser = new CSteamID(Me.SteamID);
            InstanceFinder.IsServerStarted = host;
            LocalizationSettings.SelectedLocale = Locale.CreateLocale("en");
            Machine = new GameObject("SlotMachine").AddComponent<SlotMachine>();
            Manager = new GameObject("SlotMachineManager").AddComponent<SlotMachineManager>();
            Pause = new GameObject("PauseMenu").AddComponent<PauseManager>();
            _plugin = Chainloader.Start(typeof(Plugin).Assembly)[0].gameObject;
        }

        public static CSteamID NewLobby() {
            return SteamManager.CurrentLobbyID = new CSteamID(++_lobby);
        }

        /// <summary>A frame of the game: the plug-in's Update.</summary>
        public static void Frame() {
            _plugin.SendMessage("Update");
        }

        /// <summary>Unlocks every skin of the weapon that has a rarity (1 to 4).</summary>
        public static void Complete(byte id) {
            for (byte skin = 1; skin <= 4; skin++) SaveData.Current.Unlock(id, skin);
        }

        /// <summary>What a member's mod writes to their lobby member data, from their own machine.</summary>
        public static void Publish(Player member, string value) {
            SteamMatchmaking.LocalUser = new CSteamID(member.SteamID);
            SteamMatchmaking.SetLobbyMemberData(SteamManager.CurrentLobbyID, LobbySync.Key, value);
            SteamMatchmaking.LocalUser = new CSteamID(Me.SteamID);
        }

        public static string MemberData(Player member) {
            return SteamMatchmaking.GetLobbyMemberData(SteamManager.CurrentLobbyID, new CSteamID(member.SteamID), LobbySync.Key);
        }

        public static string PrizeList() {
            return Machine.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text;
        }

        /// <summary>What the action prints, the plug-in's log among it.</summary>
        public static string Output(Action action) {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try {
                action();
            } finally {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>A default skin, then one of each rarity.</summary>
        private static SkinPreset Skins() {
            var preset = new SkinPreset();
            foreach (Rarity rarity in Enum.GetValues(typeof(Rarity))) preset.Skins.Add(new ItemSkin { Name = rarity + " skin", Rarity = rarity });
            return preset;
        }

        private static Player NewPlayer(ulong id, string name, bool local) {
            Player player = new GameObject(name).AddComponent<Player>();
            player.SteamID = id;
            player.SteamName = name;
            player.Owner = new NetworkConnection(local);
            return player;
        }
    }
}
