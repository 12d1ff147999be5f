/*
 * The rules that the volley and block jobs rest on: how a deck is read, each species condition on
 * both sides of its edge, and what the patches leave alone.
 */
using UnityEngine;
using Xunit;

namespace MidnightSalvage.Tests
{
    /// <summary>
    /// Tests the fire multiplier from Game.Fire and the per-volley values from Game.Volleys against
    /// decks built by Game.Seat, after scripted hits, moves, jumps, blocks, waits and picks sent
    /// through Game.Run. Most facts seat a player, run events, assert, then change one condition
    /// and assert again, so each pair of asserts brackets one edge. Results are compared to three
    /// decimal places, so even a small change to a card's value fails the matching fact.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void DeckCountsDistinctSpeciesAndCopiesThroughTheirSource()
        {
            Player player = Game.Seat("The Undying Medusa", "The Undying Medusa", "The Tide Crown");
            // The null entry, the Harpoon card and the duplicate Medusa must not raise the result
            // above 1.
            player.data.currentCards.Add(null);
            player.data.currentCards.Add(Game.Card("Harpoon"));
            Assert.Equal(1f, Game.Fire(player), 3);
            // A copy whose sourceCard is Ammonite Spiral is expected to count as that card,
            // lifting 1 to 1.25.
            CardInfo copy = new GameObject("copy").AddComponent<CardInfo>();
            copy.sourceCard = Game.Card("Ammonite Spiral");
            player.data.currentCards.Add(copy);
            Assert.Equal(1.25f, Game.Fire(player), 3);
        }

        [Fact]
        public void BonusesNeedTheirSpeciesAndALivingShooter()
        {
            Player player = Game.Seat("The Undying Medusa", "The Tide Crown");
            // None of these four events raises the result with only Medusa and Tide Crown seated.
            Game.Run("hit 1 60");
            Game.Run("move 1 15");
            Game.Run("jump 1");
            Game.Run("block 1");
            Assert.Equal(1f, Game.Fire(player), 3);
            player = Game.Seat("The Undying Medusa", "The Tide Crown", "Ammonite Spiral");
            // With Ammonite Spiral the result would be 1.25 as in the first fact, but after this
            // 1000-point hit it is expected to fall back to 1.
            Game.Run("hit 1 1000");
            Assert.Equal(1f, Game.Fire(player), 3);
        }

        [Fact]
        public void BallastBeltNeedsALivingEnemyWithinNineUnitsAndFinKickTheAir()
        {
            Player player = Game.Seat("Ironjaw Placoderm", "Flying Gurnard");
            Game.Run("move 1 11");
            Assert.Equal(1.85f, Game.Fire(player), 3);
            Game.Run("move 1 10.9");
            Game.Run("jump 1");
            // Moving to 10.9 and jumping changes the expected value from 1.85 to 1.65, a drop of
            // 0.2.
            Assert.Equal(1.65f, Game.Fire(player), 3);
            Game.Run("move 1 11");
            Game.Run("land 1");
            // Even back at 11 units and landed, the 1000-point hit on player 2 leaves only the
            // base 1.
            Game.Run("hit 2 1000");
            Assert.Equal(1f, Game.Fire(player), 3);
        }

        [Fact]
        public void MagazineBonusesFollowTheRoundsLeft()
        {
            Player player = Game.Seat("Belemnite Rail", "Lanternfish Trap");
            // Only the first and last of six volleys get a bonus, 1.25 and 1.75 over the base 1.
            Assert.Equal(new[] { 2.25, 1, 1, 1, 1, 2.75 }, Game.Volleys(player, 6));
            Game.Run("pick 1 The Undying Medusa");
            // Medusa adds 0.25 to every volley, and the fifth volley now matches the sixth at 3.
            Assert.Equal(new[] { 2.5, 1.25, 1.25, 1.25, 3, 3 }, Game.Volleys(player, 6));
            player = Game.Seat("The Abyssal Verdict");
            Assert.Equal(new[] { 3.0, 1, 3 }, Game.Volleys(player, 3));
            Game.Run("pick 1 Deadweight");
            Game.Run("pick 1 Deadweight");
            // Two Deadweight picks leave one volley, still at 3.
            Assert.Equal(new[] { 3.0 }, Game.Volleys(player, 1));
        }

        [Fact]
        public void CrabClawWindowLastsOneAndAQuarterSecondsAndSiphonNeedsHalfHealth()
        {
            Player player = Game.Seat("Piston Shrimp");
            Game.Run("block 1");
            Game.Run("wait 1.2");
            Assert.Equal(2.4f, Game.Fire(player), 3);
            // A total of 1.3 seconds after the block is past the 1.25-second window, so the 2.4 is
            // lost.
            Game.Run("wait 0.1");
            Assert.Equal(1f, Game.Fire(player), 3);
            player = Game.Seat("Vampire Lamprey");
            Game.Run("hit 1 64");
            Assert.Equal(1f, Game.Fire(player), 3);
            Game.Run("hit 1 1");
            // A 64-point hit is not enough, and one more point crosses the threshold and doubles
            // the result to 2.
            Assert.Equal(2f, Game.Fire(player), 3);
        }

        [Fact]
        public void CableSpoolAddsPerSpeciesUpToSix()
        {
            Player player = Game.Seat("Siphonophore Colony");
            Assert.Equal(1.15f, Game.Fire(player), 3);
            foreach (string title in new[] { "The Undying Medusa", "The Tide Crown", "Archelon Citadel", "Ammonite Spiral", "Glass Squid Lens" })
                Game.Run("pick 1 " + title);
            // Six species add 6 × 0.15 = 0.9 on top of the 1.25 from Ammonite Spiral.
            Assert.Equal(1.25f + 0.9f, Game.Fire(player), 3);
            Game.Run("pick 1 Crinoid Garden");
            // A seventh species leaves the result unchanged because the bonus stops at six.
            Assert.Equal(1.25f + 0.9f, Game.Fire(player), 3);
        }

        [Fact]
        public void OnlyAPrimaryBlockActsAndZeroHealthHealsNothing()
        {
            Player player = Game.Seat("Crinoid Garden", "Piston Shrimp");
            Block block = player.data.block;
            Game.Run("hit 1 100");
            block.RPCA_DoBlock(false, BlockTrigger.BlockTriggerType.Default, false);
            block.RPCA_DoBlock(true, BlockTrigger.BlockTriggerType.Default, true);
            block.RPCA_DoBlock(true, BlockTrigger.BlockTriggerType.Echo, false);
            // None of these three calls may heal the player or start the Piston Shrimp bonus, so
            // health stays at 45 after the 100-point hit.
            Assert.Equal(45f, player.data.health, 3);
            Assert.Equal(1f, Game.Fire(player), 3);
            Game.Run("wait 4");
            Game.Run("block 1");
            // One real block heals 0.12 × 145 = 17.4, taking 45 to 62.4.
            Assert.Equal(45f + 0.12f * 145f, player.data.health, 3);
            player.data.health = 0f;
            Game.Run("wait 4");
            Game.Run("block 1");
            // At zero health the block must not restore any health.
            Assert.Equal(0f, player.data.health);
        }
    }
}
