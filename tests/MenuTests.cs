/*
 * Tests the options tab added to the pause screen and the strike-through in the slot machine's
 * prize list. Each test starts a fresh session with Game.Start, then finds the tab buttons, panels
 * and toggles by child name. Two helpers turn a hierarchy into arrays of child names or row texts,
 * so the built layout can be compared as plain strings. Settings are changed directly on Plugin's
 * config entries, and the tests check that the menu and the prize list follow them.
 */
using System.Linq;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using Xunit;

namespace BetterSkinRolls.Tests {
    public class MenuTests {
        /// <summary>
        /// Looked up again on every access, so it reflects the hierarchy after OnPause or after a
        /// panel is destroyed. Panel is null when the tab was never built, because Transform.Find
        /// returns null for a missing child.
        /// </summary>
        private static Transform Options => Game.Pause.transform.Find("OptionsScreen");
        private static Transform Panel => Options.Find("BetterSkinRollsDisplay (To toggle)");

        private static string[] Names(Transform parent) {
            return parent.Cast<Transform>().Select(child => child.name).ToArray();
        }

        private static string[] Texts(Transform panel) {
            // Takes the first TextMeshProUGUI in each Layout row, including inactive ones, in
            // sibling order, so each index lines up with the same position in Names.
            return panel.Find("Layout").Cast<Transform>().Select(row => row.GetComponentInChildren<TextMeshProUGUI>(true).text).ToArray();
        }

        [Fact]
        public void CompletedPrizesAreStruckWhileTheSettingIsOn() {
            Game.Start();
            Game.Complete(1);
            Game.Complete(255);
            Game.Machine.UpdatePrizesText();
            // Weapon ids 1 and 255 are completed, so the first line (Pistol) and the last line
            // (Boat) are wrapped in strike tags while the middle two stay plain.
            Assert.Equal("<s>Pistol</s>\nShotgun\nRifle\n<s>Boat</s>", Game.PrizeList());

            // UpdatePrizesText is not called again here, so the list is expected to change from
            // the setting change alone, in both directions.
            Plugin.StrikeCompletedPrizes.Value = false;
            Assert.Equal("Pistol\nShotgun\nRifle\nBoat", Game.PrizeList());
            Plugin.StrikeCompletedPrizes.Value = true;
            Assert.Equal("<s>Pistol</s>\nShotgun\nRifle\n<s>Boat</s>", Game.PrizeList());
        }

        [Fact]
        public void PausingAddsTheSkinRollsTabWithItsToggles() {
            Game.Start();
            // a toggle row with more parts than its label and toggle; the hints keep only the label
            new GameObject("Background").transform.SetParent(Options.Find("GameplayDisplay").Find("Layout").Find("Nametags"), false);
            Game.Pause.OnPause();
            Transform tabs = Options.Find("UpperButtonHolder");
            Assert.Equal(new[] { "GameplayButton", "AudioButton", "BetterSkinRollsButton" }, Names(tabs));
            Assert.Equal("Skin Rolls", tabs.GetChild(2).GetComponentInChildren<TextMeshProUGUI>(true).text);
            // The three tabs share a width of 1000 with two gaps of 10: (1000 - 20) / 3 ≈ 326.667
            // each, compared to three decimals.
            foreach (Transform tab in tabs) Assert.Equal((1000f - 2 * 10f) / 3, ((RectTransform)tab).sizeDelta.x, 3);

            Assert.False(Panel.gameObject.activeSelf);
            // The layout holds the title, then each toggle row followed by its own hint row, in
            // that order.
            Assert.Equal(new[] { "Text", "BetterSkinRolls_Skipcompletedweapons", "BetterSkinRolls_Hint", "BetterSkinRolls_Strikecompletedprizes", "BetterSkinRolls_Hint" }, Names(Panel.Find("Layout")));
            // The hint row keeps only its Text child, so the extra Background added to Nametags
            // above is not copied into it.
            Assert.Equal(new[] { "Text" }, Names(Panel.Find("Layout").GetChild(2)));
            Assert.Equal(new[] { "Better Skin Rolls", "Skip completed weapons", Strings.Get("SelfHint"), "Strike completed prizes", Strings.Get("StrikeHint") }, Texts(Panel));
            // The gameplay layout itself is left as it was, with no rows moved out of it.
            Assert.Equal(new[] { "Text", "CameraShake", "Nametags" }, Names(Options.Find("GameplayDisplay").Find("Layout")));

            // Clicking the new tab shows its panel and hides the gameplay panel. Clicking the
            // first tab reverses both.
            tabs.GetChild(2).GetComponent<Button>().onClick.Invoke();
            Assert.True(Panel.gameObject.activeSelf);
            Assert.False(Options.Find("GameplayDisplay").gameObject.activeSelf);
            tabs.GetChild(0).GetComponent<Button>().onClick.Invoke();
            Assert.False(Panel.gameObject.activeSelf);
            Assert.True(Options.Find("GameplayDisplay").gameObject.activeSelf);

            Toggle[] toggles = Panel.GetComponentsInChildren<Toggle>(true);
            // Switching the toggle writes straight through to the setting. A setting changed in
            // code only reaches the toggle on the next OnPause.
            toggles[0].isOn = false;
            Assert.False(Plugin.Enabled.Value);
            Plugin.StrikeCompletedPrizes.Value = false;
            Game.Pause.OnPause();
            Assert.False(toggles[1].isOn);
        }

        [Fact]
        public void AnOptionsScreenWithoutAGameplayPanelLogsOneError() {
            Game.Start();
            // DestroyImmediate removes the panel at once, so OnPause runs in the same frame
            // without it.
            Object.DestroyImmediate(Options.Find("GameplayDisplay").gameObject);
            try {
                string output = Game.Output(() => {
                    Game.Pause.OnPause();
                    Game.Pause.OnPause();
                });
                // Pausing twice still yields exactly one error line, so the failure is not retried
                // while this session lasts, and no panel is created.
                Assert.Single(output.Split('\n'), line => line.StartsWith("[Error:Better Skin Rolls] Could not add the Options tab"));
                Assert.Null(Panel);
            } finally {
                // the next session's options screen is tried again
                AccessTools.Field(typeof(GameMenus), "_optionsFailed").SetValue(null, false);
            }
        }

        [Fact]
        public void TheTextsFollowTheGamesLanguage() {
            Game.Start();
            Game.Pause.OnPause();
            // The locale is switched without pausing again, so the panel's texts must update by
            // themselves. German has no entry and keeps the English text.
            LocalizationSettings.SelectedLocale = Locale.CreateLocale("fr");
            Assert.Equal("Ignorer les armes terminées", Texts(Panel)[1]);
            Assert.Equal("Les armes terminées sont barrées dans la liste des lots de la machine à sous.", Texts(Panel)[4]);
            LocalizationSettings.SelectedLocale = Locale.CreateLocale("de");
            Assert.Equal("Skip completed weapons", Texts(Panel)[1]);
        }
    }
}
