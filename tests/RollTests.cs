/*
 * Tests filtering a Steam lobby's rolls by completed weapons. Each member publishes its completed
 * weapon ids as member data, either "on:" with a comma list or "off". The host marks the lobby
 * under LobbySync.Key, and when it rolls for a member it leaves that member's completed weapons
 * off the wheel. When the host lacks the mod, the local player's own roll is rewritten instead.
 * Further tests cover the log lines and SkinProgress's set encoding.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Steamworks;
using Xunit;

namespace BetterSkinRolls.Tests {
    public class RollTests {
        [Fact]
        public void LobbyDataCarriesEachMembersCompletedWeaponsAndTheHostsMark() {
            Game.Start();
            Game.Complete(2);
            Game.Frame();
            // After completing weapon 2 and running one frame, the local member data is "on:2".
            // Because this session hosts, the lobby key reads "on" and the host state is Modded.
            Assert.Equal("on:2", Game.MemberData(Game.Me));
            Assert.Equal("on", SteamMatchmaking.GetLobbyData(SteamManager.CurrentLobbyID, LobbySync.Key));
            Assert.Equal(LobbySync.HostState.Modded, LobbySync.GetHostState());

            Plugin.Enabled.Value = false;
            Game.Frame();
            Assert.Equal("off", Game.MemberData(Game.Me));
            // With the setting off, the member data is only "off", and reading it back gives null
            // rather than an empty set.
            Assert.Null(LobbySync.GetMemberCompleted(Game.Me.SteamID));

            // a new lobby gets both again
            Game.NewLobby();
            Game.Frame();
            Assert.Equal("off", Game.MemberData(Game.Me));
            Assert.Equal("on", SteamMatchmaking.GetLobbyData(SteamManager.CurrentLobbyID, LobbySync.Key));

            // A published "on:1,255" reads back as the set {1, 255}.
            Game.Publish(Game.Other, "on:1,255");
            Assert.Equal(new HashSet<byte> { 1, 255 }, LobbySync.GetMemberCompleted(Game.Other.SteamID));
            Game.NewLobby();
            // The new lobby has had no frame yet, so its key is unset and the host reads as
            // Vanilla.
            Assert.Equal(LobbySync.HostState.Vanilla, LobbySync.GetHostState());
        }

        [Fact]
        public void HostLeavesAMembersCompletedWeaponsOffTheirWheel() {
            Game.Start();
            Item[] pool = SlotMachine.AvailableItems;
            Game.Publish(Game.Other, "on:1,2,255");
            // The other member has completed 1, 2 and 255, so every wheel slot holds the one id
            // left, 3. Afterwards the original pool instance is back and ExcludeBoat is cleared.
            Game.Manager.RollRandom(Game.Other);
            Assert.All(Game.Machine.ItemIDs, id => Assert.Equal(3, id));
            Assert.Same(pool, SlotMachine.AvailableItems);
            Assert.False(SlotMachine.ExcludeBoat);

            // no slot machine: RollRandom throws, and the pool is put back all the same
            var instance = AccessTools.Field(typeof(SlotMachine), "_instance");
            instance.SetValue(null, null);
            try {
                Assert.Throws<NullReferenceException>(() => Game.Manager.RollRandom(Game.Other));
            } finally {
                instance.SetValue(null, Game.Machine);
            }
            Assert.Same(pool, SlotMachine.AvailableItems);
            Assert.False(SlotMachine.ExcludeBoat);
        }

        [Fact]
        public void MembersWithoutAUsableSetRollTheFullPool() {
            Game.Start("[General]\nLog rolls = true\n");
            string output = Game.Output(() => {
                // Three cases that must not filter: no published data, "off", and all four weapons
                // completed.
                Game.Manager.RollRandom(Game.Other);
                Game.Publish(Game.Other, "off");
                Game.Manager.RollRandom(Game.Other);
                Game.Publish(Game.Other, "on:1,2,3,255");
                Game.Manager.RollRandom(Game.Other);
            });
            Assert.DoesNotContain("filtered the wheel", output);
            // Each roll still logs its rolls line. Three occurrences split the output into four
            // parts, hence the length minus one.
            Assert.Equal(3, output.Split("[host] Alice (other player) rolls").Length - 1);
        }

        [Fact]
        public void UnderAHostWithoutTheModTheLocalPlayersCompletedSlotsAreSwapped() {
            Game.Start(host: false);
            Game.Complete(1);
            // Pistol Rare, Pistol's default skin, Shotgun Epic
            byte[] ids = { 1, 1, 2 }, skins = { 2, 0, 3 };
            Game.Machine.Roll(Game.Me, ids, skins, 0);
            Assert.NotEqual(1, ids[0]);
            Assert.Equal(Rarity.Rare, SkinProgress.PresetFor(ids[0]).Skins[skins[0]].Rarity);
            Assert.Equal(new byte[] { 1, 2 }, new[] { ids[1], ids[2] });
            Assert.Equal(new byte[] { 0, 3 }, new[] { skins[1], skins[2] });

            // another player's roll, then the local player's under a host with the mod
            byte[] others = { 1 };
            Game.Machine.Roll(Game.Other, others, new byte[] { 2 }, 0);
            SteamMatchmaking.SetLobbyData(SteamManager.CurrentLobbyID, LobbySync.Key, "on");
            byte[] modded = { 1 };
            Game.Machine.Roll(Game.Me, modded, new byte[] { 2 }, 0);
            // Neither roll is swapped: one belongs to another player, and the other happens after
            // the lobby key says the host has the mod.
            Assert.Equal(new byte[] { 1, 1 }, new[] { others[0], modded[0] });
        }

        [Fact]
        public void LogRollsPrintsTheHostsTheWheelsAndTheLobbysLines() {
            string[] lines = { "[host] Alice (other player) rolls; completed weapons: Pistol", "[host] filtered the wheel for Alice: skipping Pistol", "[wheel] Alice rolled", "[lobby] shared with the host: completed weapons none", "[lobby] you host this lobby" };
            // Runs once with Log rolls on and once with an empty cfg. Each listed line must appear
            // exactly when the setting is on.
            foreach (bool on in new[] { true, false }) {
                Game.Start(on ? "[General]\nLog rolls = true\n" : "");
                Game.Publish(Game.Other, "on:1");
                string output = Game.Output(() => {
                    Game.Frame();
                    Game.Manager.RollRandom(Game.Other);
                });
                foreach (string line in lines) Assert.Equal(on, output.Contains(line));
            }
        }

        [Fact]
        public void TheLocalPlayersWinningSkinIsPublishedAndStruckAtOnce() {
            Game.Start();
            // Rifle's skins 1 to 3 are unlocked, and the roll wins skin 4. Right after
            // OnRollFinished, with no frame in between, the member data reads "on:3" and Rifle is
            // struck.
            for (byte skin = 1; skin <= 3; skin++) SaveData.Current.Unlock(3, skin);
            Game.Frame();
            Game.Machine.Roll(Game.Me, new byte[] { 3 }, new byte[] { 4 }, 0);
            Game.Machine.OnRollFinished();
            Assert.Equal("on:3", Game.MemberData(Game.Me));
            Assert.Contains("<s>Rifle</s>", Game.PrizeList());

            // another player's roll publishes nothing, though the local save changed meanwhile
            Game.Complete(1);
            Game.Machine.Roll(Game.Other, new byte[] { 2 }, new byte[] { 4 }, 0);
            Game.Machine.OnRollFinished();
            Assert.Equal("on:3", Game.MemberData(Game.Me));
            Assert.DoesNotContain("<s>Pistol</s>", Game.PrizeList());
        }

        [Fact]
        public void SkinProgressCountsOnlySkinsWithARarityAndEncodesSets() {
            Game.Start();
            Game.Complete(1);
            // Unlocking skins 0 to 3 of weapon 2 is not enough to list it, so only weapon 1 counts
            // as completed.
            for (byte skin = 0; skin <= 3; skin++) SaveData.Current.Unlock(2, skin);
            Assert.Equal(new HashSet<byte> { 1 }, SkinProgress.LocalCompleted());
            // With no save loaded, the result is null rather than an empty set.
            SaveData.Current = null;
            Assert.Null(SkinProgress.LocalCompleted());

            // Encode writes the ids in ascending order, whatever order they are given in.
            Assert.Equal("3,7,255", SkinProgress.Encode(new byte[] { 255, 7, 3 }));
            Assert.Equal(new HashSet<byte> { 3, 7, 255 }, SkinProgress.Decode(SkinProgress.Encode(new byte[] { 255, 7, 3 })));
            // Decode skips entries that are not numbers, do not fit in a byte, or are empty.
            // "3,x,256,,7" keeps only 3 and 7.
            Assert.Equal(new HashSet<byte> { 3, 7 }, SkinProgress.Decode("3,x,256,,7"));
        }
    }
}
