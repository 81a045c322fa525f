using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace BetterSkinRolls {
    /// <summary>The plug-in BepInEx starts: binds the settings and applies the patches.</summary>
    [BepInPlugin(Guid, "Better Skin Rolls", "1.0.0")]
    public class Plugin : BaseUnityPlugin {
        /// <summary>Also names the config file, BepInEx/config/BetterSkinRolls.cfg.</summary>
        public const string Guid = "BetterSkinRolls";

        internal static ManualLogSource Log;
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<bool> StrikeCompletedPrizes;
        internal static ConfigEntry<bool> LogRolls;

        private void Awake() {
            Log = Logger;
            Enabled = Config.Bind("General", "Skip completed weapons", true, "Weapons whose skins you have all unlocked don't come up on your rolls.");
            StrikeCompletedPrizes = Config.Bind("General", "Strike completed prizes", true, "Completed weapons are struck through in the slot machine's prize list.");
            LogRolls = Config.Bind("General", "Log rolls", false, "Logs the host's filtering, each wheel and the lobby data.");
            StrikeCompletedPrizes.SettingChanged += (sender, args) => Patches.RefreshPrizes();

            new Harmony(Guid).PatchAll(Assembly.GetExecutingAssembly());
            Log.LogInfo("Better Skin Rolls loaded");
        }

        // Publishes only what changed, so joining, leaving or a setting's change reaches the lobby without a roll.
        private void Update() {
            LobbySync.Publish(false);
        }
    }
}
