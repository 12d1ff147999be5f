/*
 * One test a job of shared/JOBS.md, each through the mod as SalvagePlugin.Start joins it and the
 * game's own calls.
 */
using System.Linq;
using System.Reflection;
using HarmonyLib;
using RarityLib.Utils;
using UnboundLib.Cards;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MidnightSalvage.Tests
{
    /// <summary>
    /// Every test seats two fresh players, but all tests share the cards and patches made by the
    /// single load.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void LoadingBuildsTheCardsRegistersEachSpeciesAndPatchesOnce()
        {
            // After the load there should be 24 custom cards, and each of the four game methods
            // should carry exactly one patch of any kind in total.
            Player player = Game.Seat("The Undying Medusa", "The Tide Crown", "Archelon Citadel");
            Assert.Equal(24, Resources.FindObjectsOfTypeAll<CustomCard>().Length);
            foreach (string method in new[] { "DoAttack", "RPCA_DoBlock", "IsBlocking", "TryBlockMe" })
            {
                Patches patches = Harmony.GetPatchInfo(AccessTools.Method(method == "DoAttack" ? typeof(Gun) : typeof(Block), method));
                Assert.Equal(1, patches.Prefixes.Count + patches.Postfixes.Count + patches.Transpilers.Count);
            }
            // Fire returns volleyDamage divided by damage. Three different species should
            // therefore give 1.25, the +25% that the Medusa description states.
            Assert.Equal(1.25f, Game.Fire(player), 3);
        }

        [Fact]
        public void CardFacesCarryTheirTextRarityAndCachedArt()
        {
            CardInfo medusa = Game.Card("The Undying Medusa"), harpoon = Game.Card("Harpoon");
            Assert.Equal("Return once per point. Steal life to rebuild your second health bar.\n" +
                "<size=65%>BLOOM: 3 different species give +25% volley damage.</size>", medusa.cardDescription);
            Assert.Equal("Commit to one hard hit. A miss gives your opponent time to move.", harpoon.cardDescription);
            Assert.Equal(RarityUtils.GetRarity("Legendary"), Game.Card("Leviathan").rarity);
            Texture2D art = medusa.cardArt.GetComponent<Image>().sprite.texture;
            // The art should be 64 by 64 with point filtering and inactive in the hierarchy. Each
            // card has its own art object, and calling GetCardArt again returns that same object
            // rather than a new one.
            Assert.Equal((64, 64, FilterMode.Point), (art.width, art.height, art.filterMode));
            Assert.False(medusa.cardArt.activeInHierarchy);
            Assert.NotSame(medusa.cardArt, harpoon.cardArt);
            MethodInfo getCardArt = typeof(SalvageCard).GetMethod("GetCardArt", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.Same(medusa.cardArt, getCardArt.Invoke(medusa.GetComponent<SalvageCard>(), null));
        }

        [Fact]
        public void PickedCardsMultiplyFactorsAndAddCounts()
        {
            Player player = Game.Seat("Broadside", "Broadside");
            Gun gun = player.GetComponent<Gun>();
            // Counts add and factors multiply per copy. A new player starts with 1 projectile, so
            // reaching 7 means each copy added 3. Damage becomes 0.55 squared, about 0.3025.
            Assert.Equal(7, gun.numberOfProjectiles);
            Assert.Equal(0.55f * 0.55f, gun.damage, 3);
            Assert.Equal(1.45f * 1.45f, gun.reloadTime, 3);
            Assert.Equal(1.1f * 1.1f, player.GetComponent<CharacterStatModifiers>().jump, 3);
        }

        [Fact]
        public void VolleyAddsTheBonusesOfTheSpeciesHeld()
        {
            Player player = Game.Seat("The Undying Medusa", "The Tide Crown", "Flying Gurnard");
            // The jump leaves the player ungrounded before firing. The expected factor, 1.25 +
            // 0.65 = 1.9, shows the two bonuses add rather than multiply.
            Game.Run("jump 1");
            Assert.Equal(1.25f + 0.65f, Game.Fire(player), 3);
        }

        [Fact]
        public void PrimaryBlockHealsRefillsJumpsAndOpensTheSurgeWindow()
        {
            Player player = Game.Seat("Crinoid Garden", "Chambered Nautilus", "Piston Shrimp");
            // Taking 100 damage must leave the player alive at 45, which implies a maximum of 145.
            // The block should then heal 20% of 145, which is 29, for 74 health. It should also
            // restore all 3 jumps spent below and add 1.4 to the next volley.
            Game.Run("hit 1 100");
            for (int i = 0; i < 3; i++) Game.Run("jump 1");
            Game.Run("block 1");
            Assert.Equal(45f + 0.2f * 145f, player.data.health, 3);
            Assert.Equal(3, player.data.currentJumps);
            Assert.Equal(1.25f + 1.4f, Game.Fire(player), 3);
        }

        [Fact]
        public void FloodgateShrinksHealthOnlyWhileTheBlockRecharges()
        {
            Player player = Game.Seat("Floodgate");
            Game.Run("hit 1 50");
            Game.Run("block 1");
            // Health should stay at half the maximum throughout: 30 of 60 at 1 s and at 3 s after
            // the block, then 50 of 100 once 4.1 s have passed.
            foreach ((string wait, float max) in new[] { ("1", 60f), ("2", 60f), ("1.1", 100f) })
            {
                Game.Run("wait " + wait);
                Assert.Equal(max, player.data.maxHealth, 3);
                Assert.Equal(max / 2f, player.data.health, 3);
            }
        }

        [Fact]
        public void DoubleHullWidensTheBlockWindowPerCopy()
        {
            Player twice = Game.Seat("Double Hull", "Double Hull");
            // Player 2 holds no copy of the card, so its block keeps the plain 0.3 s window.
            Block none = Game.P2.data.block;
            Game.Run("block 1");
            Game.Run("block 2");
            Game.Run("wait 0.4");
            Assert.False(none.IsBlocking());
            Assert.False(none.TryBlockMe());
            // With two copies, player 1 should still be blocking at 0.55 s but not at 0.65 s.
            Game.Run("wait 0.15");
            Assert.True(twice.data.block.IsBlocking());
            Assert.True(twice.data.block.TryBlockMe());
            Game.Run("wait 0.1");
            Assert.False(twice.data.block.IsBlocking());
            // The 8 s wait lets player 2's block recharge. After one pick, it should block at 0.4
            // s but no longer at 0.5 s.
            Game.Run("wait 8");
            Game.Run("pick 2 Double Hull");
            Game.Run("block 2");
            Game.Run("wait 0.4");
            Assert.True(none.IsBlocking());
            Game.Run("wait 0.1");
            Assert.False(none.IsBlocking());
        }

        [Fact]
        public void LeviathanSpawnsTheGamesDrillThenHomingEntries()
        {
            Gun gun = Game.Seat("Leviathan").GetComponent<Gun>();
            gun.Attack();
            Assert.Equal(0.35f, gun.volleyDamage, 3);
            // The entries are compared in order: the Drill Ammo entries first, then the Homing
            // entries.
            Assert.Equal(Game.Card("Drill Ammo").GetComponent<Gun>().objectsToSpawn.Concat(Game.Card("Homing").GetComponent<Gun>().objectsToSpawn),
                gun.volleySpawns);
        }
    }
}
