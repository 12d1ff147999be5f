/*
 * Tracks which Salvage species each player holds and turns that into runtime effects through two
 * Harmony hooks. Startup registration maps cards to Species flags, and Reef.Read folds a player's
 * current cards into a School, which holds a flag set and a count of distinct species. Before each
 * attack, VolleyPatch reads the school and multiplies the attack's damage factor by Reef.Volley.
 * After each primary block, PrimaryBlockPatch primes the SurgeWindow timer that VolleyPatch checks
 * later, refills jumps and heals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace MidnightSalvage
{
    /// <summary>
    /// Each species is a separate bit, so a whole deck fits in one value and checking membership
    /// takes a single AND.
    /// </summary>
    [Flags]
    internal enum Species
    {
        None = 0, BallastBelt = 1, FinKick = 2, SpearTip = 4, AirPocket = 8, PressureHull = 16,
        EchoSounder = 32, SampleRack = 64, CrabClaw = 128, QuickHatch = 256, PressureLance = 512,
        Siphon = 1024, CableSpool = 2048, Medusa = 4096, Crown = 8192, Verdict = 16384
    }

    internal struct School
    {
        public Species Members; public int Count;
        public bool Bloom => Count >= 3;
        public bool Has(Species species) => (Members & species) != 0;
        /// <summary>
        /// Add ignores a species that is already present, so Count is the number of distinct
        /// species. Two Medusa cards and one Crown give a Count of 2, which is short of Bloom.
        /// </summary>
        public void Add(Species species) { if (Has(species)) return; Members |= species; Count++; }
    }

    internal static class Reef
    {
        /// <summary>
        /// Filled only by Register during startup, and read on every volley and block.
        /// </summary>
        private static readonly Dictionary<CardInfo, Species> SpeciesByCard = new Dictionary<CardInfo, Species>();

        internal static void Register(CardInfo card, Species species) => SpeciesByCard[card] = species;

        internal static School Read(List<CardInfo> deck)
        {
            School school = new School();
            if (deck == null) return school;
            foreach (CardInfo card in deck)
            {
                if (!card) continue;
                // A card that is not registered itself still counts as a species when its
                // sourceCard is registered.
                if (SpeciesByCard.TryGetValue(card, out Species species) ||
                    (card.sourceCard && SpeciesByCard.TryGetValue(card.sourceCard, out species))) school.Add(species);
            }
            return school;
        }

        internal static float Volley(School school, bool airborne, bool close, bool afterBlock,
            bool injured, int ammo, int capacity)
        {
            // Bonuses add to a single base factor rather than multiplying together. At Bloom,
            // firing while close and airborne gives 1.25 + 0.85 + 0.65 = 2.75.
            float multiplier = school.Bloom ? 1.25f : 1f;
            if (school.Has(Species.BallastBelt) && close) multiplier += 0.85f;
            if (school.Has(Species.FinKick) && airborne) multiplier += 0.65f;
            if (school.Has(Species.SpearTip) && capacity > 0 && ammo == capacity) multiplier += 1.25f;
            if (school.Has(Species.SampleRack) && ammo > 0 && ammo <= (school.Bloom ? 2 : 1)) multiplier += 1.75f;
            if (school.Has(Species.CrabClaw) && afterBlock) multiplier += 1.40f;
            if (school.Has(Species.Siphon) && injured) multiplier += 1f;
            if (school.Has(Species.CableSpool)) multiplier += 0.15f * Mathf.Min(school.Count, 6);
            if (school.Has(Species.Verdict) && ammo > 0 && (ammo == capacity || ammo == 1))
                multiplier += 2f;
            return multiplier;
        }

        internal static bool EnemyInRange(Player player)
        {
            PlayerManager manager = PlayerManager.instance;
            if (!manager || manager.players == null) return false;
            Vector2 origin = player.transform.position;
            foreach (Player other in manager.players)
            {
                if (!other || other.teamID == player.teamID || !other.data || other.data.dead || !other.data.isPlaying)
                    continue;
                // 81 is 9 squared; comparing squared distances avoids a square root.
                if (((Vector2)other.transform.position - origin).sqrMagnitude <= 81f) return true;
            }
            return false;
        }
    }

    [HarmonyPatch(typeof(Gun), "DoAttack")]
    internal static class VolleyPatch
    {
        /// <summary>
        /// Gives direct access to the private currentAmmo field of GunAmmo, so each shot can read
        /// it without a reflection lookup.
        /// </summary>
        private static readonly AccessTools.FieldRef<GunAmmo, int> RoundsLeft =
            AccessTools.FieldRefAccess<GunAmmo, int>("currentAmmo");

        /// <summary>
        /// As a prefix, this runs before the original DoAttack body, so the rounds are read before
        /// that body executes.
        /// </summary>
        private static void Prefix(Gun __instance, GunAmmo ___gunAmmo, bool useAmmo, ref float damageM)
        {
            Player player = __instance.player;
            if (!player || !player.data || player.data.dead) return;
            CharacterData data = player.data;
            School school = Reef.Read(data.currentCards);
            if (school.Count == 0) return;
            // When no ammo-based species is held, or the attack does not use ammo, ammo is passed
            // as -1 and capacity as 0, which fails every ammo test in Volley.
            bool needsAmmo = useAmmo && ___gunAmmo &&
                (school.Has(Species.SampleRack) || school.Has(Species.SpearTip) || school.Has(Species.Verdict));
            SurgeWindow surge = school.Has(Species.CrabClaw) ? data.GetComponent<SurgeWindow>() : null;
            // The range scan runs only when BallastBelt is held, and a missing SurgeWindow counts
            // as not charged.
            damageM *= Reef.Volley(school, !data.isGrounded,
                school.Has(Species.BallastBelt) && Reef.EnemyInRange(player), surge && surge.Charged,
                data.maxHealth > 0f && data.health <= 0.5f * data.maxHealth,
                needsAmmo ? RoundsLeft(___gunAmmo) : -1, needsAmmo ? ___gunAmmo.maxAmmo : 0);
        }
    }

    public sealed class SurgeWindow : MonoBehaviour
    {
        /// <summary>
        /// Starts at negative infinity so Charged is false until the first Prime. OnDisable resets
        /// it to that value, so a window does not carry over once the component is disabled.
        /// </summary>
        private float endsAt = float.NegativeInfinity;
        internal bool Charged => Time.time < endsAt;
        internal void Prime() => endsAt = Time.time + 1.25f;
        private void OnDisable() => endsAt = float.NegativeInfinity;
    }

    [HarmonyPatch(typeof(Block), "RPCA_DoBlock")]
    internal static class PrimaryBlockPatch
    {
        /// <summary>
        /// Runs after the block RPC. The SurgeWindow component is added on the first qualifying
        /// block and reused on later blocks.
        /// </summary>
        private static void Postfix(CharacterData ___data, bool firstBlock, bool onlyBlockEffects, BlockTrigger.BlockTriggerType triggerType)
        {
            // Primary blocks only.
            if (!firstBlock || onlyBlockEffects || triggerType != BlockTrigger.BlockTriggerType.Default
                || !___data || ___data.dead || !___data.isPlaying) return;
            School school = Reef.Read(___data.currentCards);
            if (school.Has(Species.CrabClaw))
            {
                SurgeWindow surge = ___data.GetComponent<SurgeWindow>();
                if (!surge) surge = ___data.gameObject.AddComponent<SurgeWindow>();
                surge.Prime();
            }
            if (school.Has(Species.AirPocket)) ___data.currentJumps = Mathf.Max(___data.currentJumps, ___data.jumps);
            if (school.Has(Species.QuickHatch) && ___data.healthHandler && ___data.health > 0f)
                ___data.healthHandler.Heal(___data.maxHealth * (school.Bloom ? 0.2f : 0.12f));
        }
    }
}
