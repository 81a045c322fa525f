using System;
using System.Collections.Generic;
using UnityEngine.Localization.Settings;

namespace BetterSkinRolls {
    /// <summary>The mod's texts in the game's language, English where there is no table for it.</summary>
    internal static class Strings {
        private static readonly Dictionary<string, Dictionary<string, string>> Tables = new Dictionary<string, Dictionary<string, string>> {
            ["en"] = new Dictionary<string, string> {
                ["SelfToggle"] = "Skip completed weapons",
                ["SelfHint"] = "Weapons whose skins you have all unlocked don't come up on your rolls.",
                ["StrikeToggle"] = "Strike completed prizes",
                ["StrikeHint"] = "Completed weapons are struck through in the slot machine's prize list."
            },
            ["fr"] = new Dictionary<string, string> {
                ["SelfToggle"] = "Ignorer les armes terminées",
                ["SelfHint"] = "Les armes dont vous avez débloqué tous les skins ne sortent plus dans vos tirages.",
                ["StrikeToggle"] = "Barrer les lots terminés",
                ["StrikeHint"] = "Les armes terminées sont barrées dans la liste des lots de la machine à sous."
            }
        };

        /// <summary>Raised when the game's selected locale changes.</summary>
        public static event Action LanguageChanged;

        static Strings() {
            LocalizationSettings.SelectedLocaleChanged += locale => LanguageChanged?.Invoke();
        }

        public static string Get(string key) {
            string code = LocalizationSettings.SelectedLocale ? LocalizationSettings.SelectedLocale.Identifier.Code : "en";
            // "fr-FR" reads the "fr" table
            if (!Tables.TryGetValue(code.Split('-')[0], out Dictionary<string, string> table)) table = Tables["en"];
            return table[key];
        }
    }
}
