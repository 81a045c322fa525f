using System;
using System.Collections.Generic;
using FishNet;
using Steamworks;

namespace BetterSkinRolls {
    /// <summary>
    /// Shares through the Steam lobby data which weapon collections each member has completed, so a host
    /// with the mod can filter their rolls, and marks a lobby whose host runs the mod.
    /// </summary>
    internal static class LobbySync {
        /// <summary>
        /// The same key is used for the member data and for the host's lobby data.
        /// </summary>
        public const string Key = "BetterSkinRolls";

        public enum HostState {
            Vanilla,
            Modded
        }

        /// <summary>
        /// The last values written in _lastLobby. They are cleared when the lobby changes, so
        /// everything is written again in a new lobby.
        /// </summary>
        private static string _lastMember;
        private static string _lastHost;
        private static CSteamID _lastLobby = CSteamID.Nil;

        /// <summary>Publishes the local player's state now, even if it didn't change.</summary>
        public static void PublishNow() {
            Publish(true);
        }

        /// <summary>
        /// Writes the local player's completed weapons to their lobby member data and, as the host, marks the
        /// lobby as having the mod. Unless forced, only what changed since the last publish in this lobby is written.
        /// </summary>
        public static void Publish(bool force) {
            try {
                var lobby = SteamManager.CurrentLobbyID;
                if (lobby == CSteamID.Nil) {
                    // Leaving resets this, so rejoining the same lobby publishes again.
                    _lastLobby = CSteamID.Nil;
                    return;
                }

                if (lobby != _lastLobby) {
                    _lastLobby = lobby;
                    _lastHost = null;
                    _lastMember = null;
                }

                // "off" is published when the setting is off; GetMemberCompleted reads it as null.
                var member = "off";
                if (Plugin.Enabled.Value) {
                    var completed = SkinProgress.LocalCompleted();
                    // If progress can't be read, nothing is written and the member's previous
                    // value stays.
                    member = completed == null ? null : "on:" + SkinProgress.Encode(completed);
                }
                if (member != null && (force || member != _lastMember)) {
                    SteamMatchmaking.SetLobbyMemberData(lobby, Key, member);
                    // Substring(3) drops the "on:" prefix.
                    if (Plugin.LogRolls.Value && member != _lastMember) Plugin.Log.LogInfo($"[lobby] shared with the host: {(member == "off" ? "Skip completed weapons is off" : "completed weapons " + WheelLog.Names(SkinProgress.Decode(member.Substring(3))))}");
                    _lastMember = member;
                }

                // Only the server marks the lobby. _lastHost is set only when SetLobbyData
                // succeeds, so a failed write is retried on the next publish.
                if (InstanceFinder.IsServerStarted && (force || "on" != _lastHost)) {
                    if (SteamMatchmaking.SetLobbyData(lobby, Key, "on")) {
                        if (Plugin.LogRolls.Value && _lastHost == null) Plugin.Log.LogInfo("[lobby] you host this lobby: marked it as having the mod");
                        _lastHost = "on";
                    }
                }
            } catch (Exception e) {
                // Only forced publishes log a failure.
                if (force) Plugin.Log.LogWarning($"Could not update the lobby data: {e.Message}");
            }
        }

        /// <summary>
        /// Whether the current lobby's host runs the mod, from the lobby data the host published;
        /// `HostState.Vanilla` with no lobby, without the data, or if it can't be read.
        /// </summary>
        public static HostState GetHostState() {
            try {
                var lobby = SteamManager.CurrentLobbyID;
                if (lobby == CSteamID.Nil) return HostState.Vanilla;
                var value = SteamMatchmaking.GetLobbyData(lobby, Key);
                // Any non-empty value counts as a modded host.
                return value == "" || value == null ? HostState.Vanilla : HostState.Modded;
            } catch {
                return HostState.Vanilla;
            }
        }

        /// <summary>
        /// The completed weapons a member of the current lobby published, or `null` if they have it off,
        /// published nothing, or there is no current lobby.
        /// </summary>
        public static HashSet<byte> GetMemberCompleted(ulong steamId) {
            try {
                var lobby = SteamManager.CurrentLobbyID;
                if (lobby == CSteamID.Nil || steamId == 0) return null;
                var value = SteamMatchmaking.GetLobbyMemberData(lobby, new CSteamID(steamId), Key);
                if (string.IsNullOrEmpty(value) || !value.StartsWith("on:")) return null;
                return SkinProgress.Decode(value.Substring(3));
            } catch {
                return null;
            }
        }
    }
}
