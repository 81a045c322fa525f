using System.Collections.Generic;
using System.Linq;

namespace BetterSkinRolls {
    /// <summary>The local player's skin collections, and the text form of a set of weapon IDs.</summary>
    internal static class SkinProgress {
        /// <summary>The weapon's skins, the boat's for ID 255; null for an unknown weapon.</summary>
        public static SkinPreset PresetFor(byte id) {
            if (id == 255) return GameInfo.BoatSkinPreset;
            Item item = GameInfo.IDToItem(id);
            return item ? item.SkinPreset : null;
        }

        /// <summary>
        /// The weapons whose every skin with a rarity the local player has unlocked; null until the save is
        /// loaded. Skins without a rarity are the defaults and don't count.
        /// </summary>
        public static HashSet<byte> LocalCompleted() {
            SaveData save = SaveData.Current;
            if (save == null) return null;
            var completed = new HashSet<byte>();
            for (int id = 0; id <= 255; id++) {
                SkinPreset preset = PresetFor((byte)id);
                if (!preset) continue;
                int counted = 0;
                int unlocked = 0;
                for (int skin = 0; skin < preset.Skins.Count; skin++) {
                    if (preset.Skins[skin].Rarity == default(Rarity)) continue;
                    counted++;
                    if (save.IsUnlocked((byte)id, (byte)skin)) unlocked++;
                }
                if (counted > 0 && unlocked == counted) completed.Add((byte)id);
            }
            return completed;
        }

        /// <summary>The IDs ascending, comma-separated, e.g. "3,7,255".</summary>
        public static string Encode(IEnumerable<byte> ids) {
            return string.Join(",", ids.OrderBy(id => id));
        }

        /// <summary>The IDs of Encode's text; a part that isn't a byte is skipped.</summary>
        public static HashSet<byte> Decode(string text) {
            var ids = new HashSet<byte>();
            foreach (string part in (text ?? "").Split(',')) {
                if (byte.TryParse(part, out byte id)) ids.Add(id);
            }
            return ids;
        }
    }
}
