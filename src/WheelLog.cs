/*
 * Turns weapon ids and wheel slots into log text: 255 prints as the boat, an id without an item
 * prints as its number, and a slot adds its skin's name and rarity.
 */
using System.Collections.Generic;

namespace BetterSkinRolls {
    /// <summary>Readable names of weapons and wheel slots, for the log.</summary>
    internal static class WheelLog {
        public static string Name(byte id) {
            if (id == 255) return "Boat";
            Item item = GameInfo.IDToItem(id);
            return item ? item.name : id.ToString();
        }

        public static string Names(IEnumerable<byte> ids) {
            var names = new List<string>();
            foreach (byte id in ids) names.Add(Name(id));
            return names.Count == 0 ? "none" : string.Join(", ", names);
        }

        public static string Slot(byte id, byte skin) {
            SkinPreset preset = SkinProgress.PresetFor(id);
            // A skin index past the preset's list, or no preset, prints as the weapon name and the
            // raw index, like "Boat #3".
            if (!preset || skin >= preset.Skins.Count) return $"{Name(id)} #{skin}";
            ItemSkin itemSkin = preset.Skins[skin];
            return $"{Name(id)} {itemSkin.Name} ({itemSkin.Rarity})";
        }
    }
}
