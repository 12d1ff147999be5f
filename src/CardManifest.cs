/*
 * Defines nine upgrade cards whose SetupCard methods write values onto the gun, character stats
 * and block, matching the lines each card lists in GetStats. Three cards depend on Effects, so
 * Init must run before any of them is set up. Init builds hidden template objects carrying
 * FloodCap and HullWindow, copies the spawn objects of two existing cards to make homing drill
 * shots, and installs the Harmony patch. A FloodCap on a player shrinks max and current health
 * while block recharges. Each HullWindow raises a shared count for its block, which the patched
 * Block methods read through Duration to scale a constant.
 */
namespace MidnightSalvage
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using HarmonyLib;
    using RarityLib.Utils;
    using UnboundLib;
    using UnboundLib.Cards;
    using UnityEngine;

    public sealed class Harpoon : SalvageCard
    {
        protected override string GetTitle() => "Harpoon";
        protected override string GetDescription() => "Commit to one hard hit. A miss gives your opponent time to move.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats() => new[] { Stat("Bullet damage", "+90%", true), Stat("Time between shots", "+50%", false) };
        /// <summary>
        /// Each value matches its stat line: 1.9 for +90% damage and 1.5 for +50% time between
        /// shots.
        /// </summary>
        public override void SetupCard(CardInfo info, Gun g, ApplyCardStats apply, CharacterStatModifiers s, Block b)
        { g.damage = 1.9f; g.attackSpeed = 1.5f; }
    }

    public sealed class BilgePump : SalvageCard
    {
        protected override string GetTitle() => "Bilge Pump";
        protected override string GetDescription() => "Keep firing through an enemy reload. Each bullet hits softer.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats() => new[] { Stat("Ammo", "+4", true), Stat("Bullet speed", "+25%", true), Stat("Bullet damage", "-20%", false) };
        /// <summary>
        /// Ammo is written as a count matching "+4", while speed and damage are factors for +25%
        /// and -20%.
        /// </summary>
        public override void SetupCard(CardInfo info, Gun g, ApplyCardStats apply, CharacterStatModifiers s, Block b)
        { g.ammo = 4; g.projectileSpeed = 1.25f; g.damage = 0.8f; }
    }

    public sealed class Ballast : SalvageCard
    {
        protected override string GetTitle() => "Ballast";
        protected override string GetDescription() => "Stay in the fight longer. Heavy ballast makes dodging harder.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats() => new[] { Stat("Max health", "+80%", true), Stat("Move speed", "-20%", false) };
        public override void SetupCard(CardInfo info, Gun g, ApplyCardStats apply, CharacterStatModifiers s, Block b)
        { s.health = 1.8f; s.movementSpeed = 0.8f; }
    }

    public sealed class Brace : SalvageCard
    {
        protected override string GetTitle() => "Brace";
        protected override string GetDescription() => "Raise your shield more often. Carry the shield at a slower pace.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats() => new[] { Stat("Block cooldown", "-35%", true), Stat("Move speed", "-20%", false) };
        public override void SetupCard(CardInfo info, Gun g, ApplyCardStats apply, CharacterStatModifiers s, Block b)
        { b.cdMultiplier = 0.65f; s.movementSpeed = 0.8f; }
    }

    public sealed class Broadside : SalvageCard
    { 
        protected override string GetTitle() => "Broadside";
        protected override string GetDescription() => "Fire three extra projectiles per volley. Each pellet does less damage and the gun takes longer to reload.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats() => new[] { Stat("Projectiles", "+3", true), Stat("Jump height", "+10%", true), Stat("Bullet damage", "-45%", false), Stat("Reload time", "+45%", false) };
        /// <summary>
        /// The projectile count 3 matches "+3". The other three values are factors for +10%, -45%
        /// and +45%.
        /// </summary>
        public override void SetupCard(CardInfo info, Gun g, ApplyCardStats apply, CharacterStatModifiers s, Block b)
        { g.numberOfProjectiles = 3; s.jump = 1.1f; g.damage = 0.55f; g.reloadTime = 1.45f; }
    }

    public sealed class Floodgate : SalvageCard
    {
        protected override string GetTitle() => "Floodgate";
        protected override string GetDescription() => "Empty the magazine and refill it fast. Your health pool shrinks only while block recharges.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardInfoStat[] GetStats() => new[] { Stat("Time between shots", "-55%", true), Stat("Reload time", "-45%", true), Stat("HP on cooldown", "-40%", false) };
        /// <summary>
        /// Effects.Flood is only assigned inside Effects.Init. If this runs first, the card hands
        /// over null instead of the FloodCap template.
        /// </summary>
        public override void SetupCard(CardInfo info, Gun g, ApplyCardStats apply, CharacterStatModifiers s, Block b)
        { g.attackSpeed = 0.45f; g.reloadTime = 0.55f; s.AddObjectToPlayer = Effects.Flood; }
    }

    public sealed class DoubleHull : SalvageCard
    {
        protected override string GetTitle() => "Double Hull";
        protected override string GetDescription() => "Hold each block for half again as long. The shield takes longer to recharge.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats() => new[] { Stat("Block duration", "+50%", true), Stat("Block cooldown", "+35%", false) };
        /// <summary>
        /// This reads Effects.Hull, which also comes from Init. The longer hold comes from
        /// HullWindow and BlockWindowPatch, not from a field set here.
        /// </summary>
        public override void SetupCard(CardInfo info, Gun g, ApplyCardStats apply, CharacterStatModifiers s, Block b)
        { s.AddObjectToPlayer = Effects.Hull; b.cdMultiplier = 1.35f; }
    }

    public sealed class Deadweight : SalvageCard
    {
        protected override string GetTitle() => "Deadweight";
        protected override string GetDescription() => "Triple bullet damage. The slow shot rewards firing close or cutting off an escape.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardInfoStat[] GetStats() => new[] { Stat("Bullet damage", "×3", true), Stat("Bullet speed", "-80%", false), Stat("Ammo", "-1", false) };
        /// <summary>
        /// The -1 ammo matches the "-1" stat line, and 0.2 bullet speed matches -80%.
        /// </summary>
        public override void SetupCard(CardInfo info, Gun g, ApplyCardStats apply, CharacterStatModifiers s, Block b)
        { g.damage = 3f; g.projectileSpeed = 0.2f; g.ammo = -1; }
    }

    public sealed class Leviathan : SalvageCard
    {
        protected override string GetTitle() => "Leviathan";
        protected override string GetDescription() => "Bullets drill through cover and home toward opponents. Each hit deals less damage.";
        /// <summary>
        /// The rarity is looked up by name through RarityLib rather than taken from the built-in
        /// enum.
        /// </summary>
        protected override CardInfo.Rarity GetRarity() => RarityUtils.GetRarity("Legendary");
        protected override CardInfoStat[] GetStats() => new[] { Stat("Drilling", "On", true), Stat("Homing", "On", true), Stat("Bullet damage", "-65%", false) };
        /// <summary>
        /// Every copy of this card assigns the same array instance built in Init, holding the drill
        /// entries followed by the homing entries.
        /// </summary>
        public override void SetupCard(CardInfo info, Gun g, ApplyCardStats apply, CharacterStatModifiers s, Block b)
        { g.objectsToSpawn = Effects.SeekingDrill; g.damage = 0.35f; }
    }

    internal static class Effects
    {
        /// <summary>
        /// These are assigned by Init and only read by the card setups.
        /// </summary>
        internal static ObjectsToSpawn[] SeekingDrill;
        internal static GameObject Flood;
        internal static GameObject Hull;

        /// <summary>
        /// Walks up from the given transform through each parent and returns the first
        /// CharacterData found. It returns null if no ancestor has one.
        /// </summary>
        internal static CharacterData Owner(Transform node)
        {
            while (node)
            {
                CharacterData owner = node.GetComponent<CharacterData>();
                if (owner) { return owner; }
                node = node.parent;
            }
            return null;
        }

        /// <summary>
        /// If no loaded card matches a name, or a match has no Gun or has an empty objectsToSpawn,
        /// First throws. In that case SeekingDrill stays unset and the patch is never applied.
        /// </summary>
        internal static void Init(Transform library)
        {
            Flood = Template<FloodCap>(library);
            Hull = Template<HullWindow>(library);
            CardInfo[] cards = Resources.FindObjectsOfTypeAll<CardInfo>();
            // Card names are trimmed and compared without case. SelectMany joins the first
            // matching card's spawn arrays in order, "DRILL AMMO" first.
            SeekingDrill = new[] { "DRILL AMMO", "HOMING" }
                .SelectMany(name => cards.First(c =>
                    string.Equals((c.cardName ?? "").Trim(), name, StringComparison.OrdinalIgnoreCase) &&
                    c.GetComponent<Gun>() && c.GetComponent<Gun>().objectsToSpawn.Length > 0).GetComponent<Gun>().objectsToSpawn)
                .ToArray();
            // PatchCategory applies only the [HarmonyPatch] classes of this category, which here
            // is BlockWindowPatch; Start applies the uncategorized ones.
            new Harmony("midnightsalvage.blockwindow").PatchCategory(typeof(Effects).Assembly, "blockwindow");
        }

        /// <summary>
        /// Creates an empty object named after T under the given library transform and adds T to
        /// it. That component's OnEnable and OnDisable run on the instances made from the template.
        /// </summary>
        private static GameObject Template<T>(Transform library) where T : MonoBehaviour
        {
            GameObject template = new GameObject(typeof(T).Name);
            template.transform.SetParent(library, false);
            template.AddComponent<T>();
            return template;
        }
    }

    public sealed class FloodCap : MonoBehaviour
    {
        private CharacterData data;
        private bool reduced;

        /// <summary>
        /// The owner is looked up once on enable. If the object is not under a CharacterData, data
        /// stays null and every later step returns early.
        /// </summary>
        private void OnEnable() { data = Effects.Owner(this.transform); }

        private void LateUpdate()
        {
            if (!data || !data.block) { return; }
            // Health is reduced only while the player is playing and alive and the block counter
            // is still below its cooldown. Otherwise it is restored.
            SetReduced(data.isPlaying && !data.dead && data.block.counter < data.block.Cooldown());
        }

        /// <summary>
        /// Restoring on disable keeps removal of the object from leaving health permanently scaled
        /// down.
        /// </summary>
        private void OnDisable() { SetReduced(false); }

        private void SetReduced(bool next)
        {
            // The early return when the state is unchanged stops the 0.6 factor from compounding
            // every frame.
            if (!data || next == reduced) { return; }
            reduced = next;
            // Max health 100 with health 50 becomes 60 and 30. Restoring multiplies by 1/0.6 to
            // get back to 100 and 50.
            float change = next ? 0.6f : 1f / 0.6f;
            data.maxHealth *= change;
            data.health *= change;
        }
    }

    public sealed class HullWindow : MonoBehaviour
    {
        /// <summary>
        /// This dictionary is static, so counts are shared by all players and keyed by each Block.
        /// Entries exist only while their count is at least one.
        /// </summary>
        private static readonly Dictionary<Block, int> Counts = new Dictionary<Block, int>();
        private Block block;

        private void OnEnable()
        {
            CharacterData data = Effects.Owner(this.transform);
            if (!data || !data.block) { return; }
            block = data.block;
            // TryGetValue leaves count at 0 for a new block, so the first instance stores 1.
            int count; Counts.TryGetValue(block, out count);
            Counts[block] = count + 1;
        }

        private void OnDisable()
        {
            int count;
            if (block == null || !Counts.TryGetValue(block, out count)) { return; }
            // The entry is removed when the last instance goes away, so Duration falls back to the
            // unscaled value.
            if (count == 1) { Counts.Remove(block); } else { Counts[block] = count - 1; }
            block = null;
        }

        /// <summary>
        /// Each active instance adds half of the standard value. With 0.3 and one instance the
        /// result is 0.45; with two it is 0.6.
        /// </summary>
        public static float Duration(float standard, Block block)
        {
            int count;
            return Counts.TryGetValue(block, out count) ? standard * (1 + 0.5f * count) : standard;
        }
    }

    /// <summary>
    /// Patches the two Block methods returned by TargetMethods.
    /// </summary>
    [HarmonyPatch]
    [HarmonyPatchCategory("blockwindow")]
    internal static class BlockWindowPatch
    {
        private static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(Block), "IsBlocking");
            yield return AccessTools.Method(typeof(Block), "TryBlockMe");
        }

        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> code)
        {
            foreach (CodeInstruction op in code)
            {
                yield return op;
                // Each 0.3f constant is left on the stack. Then the Block instance is loaded and
                // Duration(float, Block) is called, so its result replaces the constant.
                if (op.opcode == System.Reflection.Emit.OpCodes.Ldc_R4 && (float)op.operand == 0.3f)
                {
                    yield return new CodeInstruction(System.Reflection.Emit.OpCodes.Ldarg_0);
                    yield return new CodeInstruction(System.Reflection.Emit.OpCodes.Call,
                        AccessTools.Method(typeof(HullWindow), nameof(HullWindow.Duration)));
                }
            }
        }
    }
}
