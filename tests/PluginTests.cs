/*
 * Starts from a cfg that sets only Log rolls. It checks that all three settings are bound, that
 * the missing Skip completed weapons entry is written to the cfg file, and that the prize-list
 * patch strikes a completed weapon.
 */
using System.IO;
using Xunit;

namespace BetterSkinRolls.Tests {
    public class PluginTests {
        [Fact]
        public void StartingBindsTheSettingsFromTheCfgAndAppliesThePatches() {
            Game.Start("[General]\nLog rolls = true\n");

            Assert.True(Plugin.Enabled.Value);
            Assert.True(Plugin.StrikeCompletedPrizes.Value);
            Assert.True(Plugin.LogRolls.Value);
            Assert.Contains("Skip completed weapons = true", File.ReadAllText(Game.Cfg));

            Game.Complete(1);
            Game.Machine.UpdatePrizesText();
            Assert.Contains("<s>Pistol</s>", Game.PrizeList());
        }
    }
}
