// Stand-in for Steam's servers through Steamworks.NET: lobby data and lobby member data, kept in memory.
using System;
using System.Collections.Generic;

namespace Steamworks {
    public struct CSteamID : IEquatable<CSteamID> {
        public static readonly CSteamID Nil = new CSteamID(0);
        public ulong m_SteamID;

        public CSteamID(ulong id) {
            m_SteamID = id;
        }

        public static bool operator ==(CSteamID a, CSteamID b) {
            return a.m_SteamID == b.m_SteamID;
        }

        public static bool operator !=(CSteamID a, CSteamID b) {
            return !(a == b);
        }

        public bool Equals(CSteamID other) {
            return this == other;
        }

        public override bool Equals(object other) {
            return other is CSteamID id && this == id;
        }

        public override int GetHashCode() {
            return m_SteamID.GetHashCode();
        }
    }

    public static class SteamMatchmaking {
        // lobby data under the member Nil, each member's data under their ID
        private static readonly Dictionary<(CSteamID, CSteamID, string), string> Data = new Dictionary<(CSteamID, CSteamID, string), string>();

        /// <summary>The user signed in to Steam on this machine, whose member data SetLobbyMemberData writes.</summary>
        public static CSteamID LocalUser { get; set; }

        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue) {
            Data[(steamIDLobby, CSteamID.Nil, pchKey)] = pchValue;
            return true;
        }

        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey) {
            return Get(steamIDLobby, CSteamID.Nil, pchKey);
        }

        public static void SetLobbyMemberData(CSteamID steamIDLobby, string pchKey, string pchValue) {
            Data[(steamIDLobby, LocalUser, pchKey)] = pchValue;
        }

        public static string GetLobbyMemberData(CSteamID steamIDLobby, CSteamID steamIDUser, string pchKey) {
            return Get(steamIDLobby, steamIDUser, pchKey);
        }

        // "" where nothing is set, as Steam answers
        private static string Get(CSteamID lobby, CSteamID member, string key) {
            return Data.TryGetValue((lobby, member, key), out string value) ? value : "";
        }
    }
}
