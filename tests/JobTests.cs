/*
 * One test a job of shared/JOBS.md, each through the mod as SalvagePlugin.Start joins it and the
 * game's own calls.
 */
using UnboundLib.Cards;
using UnityEngine;
using Xunit;

namespace MidnightSalvage.Tests
{
    public class JobTests
    {
        [Fact]
        public void LoadingBuildsTheCardsAndRegistersEachSpecies()
        {
            Player player = Game.Seat("The Undying Medusa", "The Tide Crown", "Archelon Citadel");
            Assert.Equal(15, Resources.FindObjectsOfTypeAll<CustomCard>().Length);
            Assert.Equal(1.25f, Game.Fire(player), 3);
        }
    }
}
