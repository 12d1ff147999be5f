/*
 * One test a job of shared/JOBS.md, each through the mod as SalvagePlugin.Start joins it and the
 * game's own calls.
 */
using System.Linq;
using HarmonyLib;
using UnboundLib.Cards;
using UnityEngine;
using Xunit;

namespace MidnightSalvage.Tests
{
    public class JobTests
    {
        [Fact]
        public void LoadingBuildsTheCardsRegistersEachSpeciesAndPatchesOnce()
        {
            Player player = Game.Seat("The Undying Medusa", "The Tide Crown", "Archelon Citadel");
            Assert.Equal(24, Resources.FindObjectsOfTypeAll<CustomCard>().Length);
            foreach (string method in new[] { "DoAttack", "RPCA_DoBlock", "IsBlocking", "TryBlockMe" })
            {
                Patches patches = Harmony.GetPatchInfo(AccessTools.Method(method == "DoAttack" ? typeof(Gun) : typeof(Block), method));
                Assert.Equal(1, patches.Prefixes.Count + patches.Postfixes.Count + patches.Transpilers.Count);
            }
            Assert.Equal(1.25f, Game.Fire(player), 3);
        }

        [Fact]
        public void FloodgateShrinksHealthOnlyWhileTheBlockRecharges()
        {
            Player player = Game.Seat("Floodgate");
            Game.Run("hit 1 50");
            Game.Run("block 1");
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
            Block none = Game.P2.data.block;
            Game.Run("block 1");
            Game.Run("block 2");
            Game.Run("wait 0.4");
            Assert.False(none.IsBlocking());
            Assert.False(none.TryBlockMe());
            Game.Run("wait 0.15");
            Assert.True(twice.data.block.IsBlocking());
            Assert.True(twice.data.block.TryBlockMe());
            Game.Run("wait 0.1");
            Assert.False(twice.data.block.IsBlocking());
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
            Assert.Equal(Game.Card("Drill Ammo").GetComponent<Gun>().objectsToSpawn.Concat(Game.Card("Homing").GetComponent<Gun>().objectsToSpawn),
                gun.volleySpawns);
        }
    }
}
