/*
 * The tests' side of the example host: the game loads once a process, as it does for a player,
 * and each test seats two new players on it. Tests run one at a time, since they share that game.
 */
using System.Linq;
using MidnightSalvage.Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MidnightSalvage.Tests
{
    internal static class Game
    {
        private static readonly Host Host = Host.Load();
        internal static Player P2 => PlayerManager.instance.players[1];

        /// <summary>
        /// Seats two new players and returns the first, after it picked the cards with these titles.
        /// </summary>
        internal static Player Seat(params string[] titles)
        {
            Host.Seat();
            foreach (string title in titles) Run("pick 1 " + title);
            return PlayerManager.instance.players[0];
        }

        internal static string Run(string line) => Host.Run(line);

        internal static CardInfo Card(string title) => Resources.FindObjectsOfTypeAll<CardInfo>().Single(c => c.cardName == title);

        /// <summary>
        /// Fires the player's gun and returns what the volley multiplied the gun's damage by.
        /// </summary>
        internal static float Fire(Player player)
        {
            Gun gun = player.GetComponent<Gun>();
            Assert.True(gun.Attack());
            return gun.volleyDamage / gun.damage;
        }

        /// <summary>
        /// Fires the given number of volleys and returns their factors, to three places.
        /// </summary>
        internal static double[] Volleys(Player player, int count) =>
            Enumerable.Range(0, count).Select(_ => System.Math.Round(Fire(player), 3)).ToArray();
    }
}
