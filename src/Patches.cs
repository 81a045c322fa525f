/*
 * Harmony patches on the slot machine that keep the local player's completed weapons out of their
 * rolls. On the host, RollRandomPatch narrows the static prize pool (SlotMachine.AvailableItems
 * and ExcludeBoat) to what the roller hasn't completed, and its Finalizer puts the saved pool
 * back. Under a vanilla host, RollPatch rewrites the local copy of the wheel's slots instead.
 * After the local player's roll, OnRollFinishedPatch republishes the lobby data and redraws the
 * prize list, which lets UpdatePrizesTextPatch strike completed names through.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FishNet;
using HarmonyLib;
using TMPro;

namespace BetterSkinRolls {
    internal static class Patches {
        /// <summary>
        /// Read with a null target, as a static field; if the field isn't found, RefreshPrizes does
        /// nothing.
        /// </summary>
        internal static readonly FieldInfo MachineInstance = AccessTools.Field(typeof(SlotMachine), "_instance");
        private static readonly MethodInfo UpdatePrizesText = AccessTools.Method(typeof(SlotMachine), "UpdatePrizesText");

        /// <summary>Has the slot machine redraw its prize list.</summary>
        public static void RefreshPrizes() {
            try {
                var machine = MachineInstance?.GetValue(null) as SlotMachine;
                if (machine && UpdatePrizesText != null) UpdatePrizesText.Invoke(machine, null);
            } catch (Exception e) {
                Plugin.Log.LogWarning($"Could not refresh the prize list: {e.Message}");
            }
        }

        /// <summary>
        /// False for a null or destroyed player, or one without an owner connection.
        /// </summary>
        internal static bool IsLocal(Player player) {
            return player && player.Owner != null && player.Owner.IsLocalClient;
        }
    }

    /// <summary>
    /// On the host, takes the roller's completed weapons out of the prize pool for the length of their roll,
    /// and puts the pool back afterwards.
    /// </summary>
    [HarmonyPatch(typeof(SlotMachineManager), "RollRandom")]
    internal static class RollRandomPatch {
        private static readonly MethodInfo SetAvailableItems = AccessTools.PropertySetter(typeof(SlotMachine), "AvailableItems");
        private static readonly MethodInfo SetExcludeBoat = AccessTools.PropertySetter(typeof(SlotMachine), "ExcludeBoat");

        /// <summary>
        /// Carried from Prefix to Finalizer through Harmony's __state; Active stays false unless
        /// the pool was changed, so Finalizer restores only what Prefix replaced.
        /// </summary>
        internal struct Saved {
            public bool Active;
            public Item[] Items;
            public bool ExcludeBoat;
        }

        /// <summary>
        /// The host's own completed set counts only while the mod's toggle is on; other players'
        /// sets come from their lobby member data, null if they published none or have it off.
        /// </summary>
        private static HashSet<byte> CompletedFor(Player roller) {
            if (Patches.IsLocal(roller)) return Plugin.Enabled.Value ? SkinProgress.LocalCompleted() : null;
            return LobbySync.GetMemberCompleted(roller.SteamID);
        }

        private static void Prefix(Player roller, out Saved __state) {
            // Set first so that every early return and every caught exception leaves Active false.
            __state = default(Saved);
            try {
                if (!roller || SetAvailableItems == null || SetExcludeBoat == null) return;
                Item[] items = SlotMachine.AvailableItems;
                if (items == null) return;

                HashSet<byte> completed = CompletedFor(roller);
                if (Plugin.LogRolls.Value) Plugin.Log.LogInfo($"[host] {roller.SteamName} ({(Patches.IsLocal(roller) ? "you" : "other player")}) rolls; completed weapons: {(completed == null ? "unknown (no mod, or Skip completed weapons off)" : WheelLog.Names(completed))}");
                // With nothing known or nothing completed, the roll runs on the game's pool
                // untouched.
                if (completed == null || completed.Count == 0) return;

                var left = new List<Item>();
                foreach (Item item in items) if (item && !completed.Contains(item.ID)) left.Add(item);
                // 255 stands for the boat
                bool excludeBoat = SlotMachine.ExcludeBoat || completed.Contains(255);
                // No change to make: for example, 12 items with none completed and the boat
                // already excluded leave left.Count at 12 and the flag as it was.
                if (left.Count == items.Length && excludeBoat == SlotMachine.ExcludeBoat) return;
                // nothing would be left on the wheel
                if (left.Count == 0 && excludeBoat) return;

                // Saved before the setters run, so Finalizer gets back the very same array and
                // flag.
                __state = new Saved { Active = true, Items = items, ExcludeBoat = SlotMachine.ExcludeBoat };
                SetAvailableItems.Invoke(null, new object[] { left.ToArray() });
                SetExcludeBoat.Invoke(null, new object[] { excludeBoat });
                if (Plugin.LogRolls.Value) Plugin.Log.LogInfo($"[host] filtered the wheel for {roller.SteamName}: skipping {WheelLog.Names(completed)}, {left.Count} item(s) left, boat {(excludeBoat ? "excluded" : "kept")}");
            } catch (Exception e) {
                Plugin.Log.LogError($"Could not filter the roll: {e}");
            }
        }

        /// <summary>
        /// Runs whether or not RollRandom throws, and hands any exception back unchanged so the
        /// game still sees it.
        /// </summary>
        private static Exception Finalizer(Exception __exception, Saved __state) {
            if (__state.Active) {
                try {
                    SetAvailableItems.Invoke(null, new object[] { __state.Items });
                    SetExcludeBoat.Invoke(null, new object[] { __state.ExcludeBoat });
                } catch (Exception e) {
                    Plugin.Log.LogError($"Could not restore the prize pool: {e}");
                }
            }
            return __exception;
        }
    }

    /// <summary>
    /// Under a host without the mod, swaps the local player's slots of completed weapons for other weapons'
    /// skins of the same rarity, on this machine only; also logs each wheel when roll logging is on.
    /// </summary>
    [HarmonyPatch(typeof(SlotMachine), "Roll")]
    internal static class RollPatch {
        /// <summary>
        /// Changes the slot arrays in place before the game uses them, and only for the local
        /// roller on a client whose lobby host isn't marked as modded.
        /// </summary>
        private static void Prefix(Player roller, byte[] itemIDs, byte[] itemSkins) {
            try {
                if (!Patches.IsLocal(roller) || InstanceFinder.IsServerStarted) return;
                if (!Plugin.Enabled.Value || itemIDs == null || itemSkins == null) return;
                if (LobbySync.GetHostState() != LobbySync.HostState.Vanilla) return;
                HashSet<byte> completed = SkinProgress.LocalCompleted();
                if (completed == null || completed.Count == 0) return;

                // Candidate replacements: the pool's items not completed, plus the boat when the
                // game allows it and it isn't completed.
                var pool = new List<byte>();
                if (SlotMachine.AvailableItems != null) {
                    foreach (Item item in SlotMachine.AvailableItems) if (item && !completed.Contains(item.ID)) pool.Add(item.ID);
                }
                if (!SlotMachine.ExcludeBoat && !completed.Contains(255)) pool.Add(255);
                if (pool.Count == 0) return;

                int changed = 0;
                int count = Math.Min(itemIDs.Length, itemSkins.Length);
                for (int i = 0; i < count; i++) {
                    if (!completed.Contains(itemIDs[i])) continue;
                    SkinPreset preset = SkinProgress.PresetFor(itemIDs[i]);
                    // Skips slots whose skin index is beyond the preset's list, and (below) skins
                    // with the default rarity.
                    if (!preset || itemSkins[i] >= preset.Skins.Count) continue;
                    Rarity rarity = preset.Skins[itemSkins[i]].Rarity;
                    if (rarity == default(Rarity)) continue;

                    // The max is exclusive for ints, so any of the pool's entries can come up, the
                    // same one for several slots.
                    byte id = pool[UnityEngine.Random.Range(0, pool.Count)];
                    SkinPreset other = SkinProgress.PresetFor(id);
                    if (!other) continue;
                    itemIDs[i] = id;
                    // Asks the new weapon's preset for a skin of the rarity the slot had, so the
                    // slot's rarity stays the same.
                    itemSkins[i] = other.GetRandomSkinIndex(rarity);
                    changed++;
                }
                if (changed > 0 && Plugin.LogRolls.Value) Plugin.Log.LogInfo($"Vanilla host, changed locally: {changed} slot(s) of completed collections {SkinProgress.Encode(completed)}");
            } catch (Exception e) {
                Plugin.Log.LogError($"Could not change the roll locally: {e}");
            }
        }

        /// <summary>
        /// Logging only: rolled is an index into the slots, and "?" stands in when it is past their
        /// count.
        /// </summary>
        private static void Postfix(Player roller, byte[] itemIDs, byte[] itemSkins, byte rolled) {
            if (!Plugin.LogRolls.Value) return;
            try {
                string host = InstanceFinder.IsServerStarted ? "you are the host" : "host has the mod: " + (LobbySync.GetHostState() == LobbySync.HostState.Modded ? "yes" : "no");
                HashSet<byte> completed = SkinProgress.LocalCompleted();
                var slots = new List<string>();
                var onWheel = new HashSet<byte>();
                int count = Math.Min(itemIDs.Length, itemSkins.Length);
                for (int i = 0; i < count; i++) {
                    slots.Add(WheelLog.Slot(itemIDs[i], itemSkins[i]));
                    if (completed != null && completed.Contains(itemIDs[i])) onWheel.Add(itemIDs[i]);
                }
                Plugin.Log.LogInfo($"[wheel] {roller?.SteamName} rolled ({(Patches.IsLocal(roller) ? "you" : "other player")}, {host}). Prize: {(rolled < count ? WheelLog.Slot(itemIDs[rolled], itemSkins[rolled]) : "?")}. Your completed weapons on this wheel: {(onWheel.Count == 0 ? "none" : WheelLog.Names(onWheel))}. Slots: {string.Join(" | ", slots)}");
            } catch (Exception e) {
                Plugin.Log.LogWarning($"Could not log the wheel: {e.Message}");
            }
        }
    }

    /// <summary>After the local player's roll, publishes the new state and redraws the prize list.</summary>
    [HarmonyPatch(typeof(SlotMachine), "OnRollFinished")]
    internal static class OnRollFinishedPatch {
        private static readonly FieldInfo PlayerWhoRolled = AccessTools.Field(typeof(SlotMachine), "_playerWhoRolled");

        private static void Postfix() {
            try {
                // Another player's finish changes nothing local; for the local player the
                // completed set may have grown, so it is republished even if unchanged, and the
                // list redraw runs the strike-through below.
                if (!Patches.IsLocal(PlayerWhoRolled?.GetValue(null) as Player)) return;
                LobbySync.PublishNow();
                Patches.RefreshPrizes();
            } catch (Exception e) {
                Plugin.Log.LogWarning($"Could not update after the roll: {e.Message}");
            }
        }
    }

    /// <summary>Strikes the local player's completed weapons through in the slot machine's prize list.</summary>
    [HarmonyPatch(typeof(SlotMachine), "UpdatePrizesText")]
    internal static class UpdatePrizesTextPatch {
        private static void Postfix(SlotMachine __instance) {
            try {
                if (!Plugin.StrikeCompletedPrizes.Value) return;
                HashSet<byte> completed = SkinProgress.LocalCompleted();
                // Works on the first text found under the machine, and only on lines matching a
                // name exactly once trimmed: with the boat (255) completed, a line " Boat" becomes
                // "<s> Boat</s>".
                TextMeshProUGUI text = __instance.GetComponentInChildren<TextMeshProUGUI>(true);
                if (completed == null || completed.Count == 0 || !text) return;

                var names = new HashSet<string>();
                // Names come from WheelLog.Name, so an id with no item matches a line showing its
                // number.
                foreach (byte id in completed) names.Add(WheelLog.Name(id));
                string[] lines = text.text.Split('\n');
                for (int i = 0; i < lines.Length; i++) {
                    if (names.Contains(lines[i].Trim())) lines[i] = "<s>" + lines[i] + "</s>";
                }
                text.text = string.Join("\n", lines);
            } catch (Exception e) {
                Plugin.Log.LogWarning($"Could not strike the completed prizes: {e.Message}");
            }
        }
    }
}
