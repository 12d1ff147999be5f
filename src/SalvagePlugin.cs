/*
 * Defines fifteen card types and loads them when the plugin starts. Each card is tagged with a
 * Species flag so later code can tell which Salvage cards a player holds. Start applies the
 * Harmony patches of Reef.cs, creates a hidden container for artwork, then builds each card
 * with a callback that records its CardInfo in Reef, and last, after Effects.Init, the nine cards
 * of CardManifest.cs, which are no species. Each card class sets fixed stat values in
 * SetupCard and leaves OnAddCard empty; conditional volley and block effects are worked out
 * elsewhere from the deck. Card art is loaded from embedded PNG resources on demand and cached
 * under the shared container.
 */
using System.IO;
using System.Linq;
using BepInEx;
using HarmonyLib;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;
using UnityEngine.UI;

namespace MidnightSalvage
{
    /// <summary>
    /// BepInEx loads this plugin after the listed dependency and does not load it if that plugin is
    /// absent; CustomCard.BuildCard below comes from that dependency.
    /// </summary>
    [BepInDependency("com.willis.rounds.unbound")]
    [BepInPlugin("midnightsalvage.content", "Midnight Salvage", "1.2.0")]
    public sealed class SalvagePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Parent of every cached artwork object. It is set once in Start and read by GetCardArt
        /// without a null check, so artwork must not be requested before Start has run.
        /// </summary>
        internal static Transform ArtLibrary;

        private void Start()
        {
            // PatchAllUncategorized applies every class marked with HarmonyPatch in this assembly
            // that has no category, which here means the volley hook and the primary-block hook in
            // Reef.cs. Effects.Init applies the block-window patch, the one with a category.
            new Harmony("midnightsalvage.content").PatchAllUncategorized(typeof(SalvagePlugin).Assembly);
            GameObject library = new GameObject("Midnight Salvage artwork");
            library.transform.SetParent(transform, false);
            // Deactivating the container keeps the cached artwork objects hidden while they sit
            // under the plugin object.
            library.SetActive(false);
            // The container is published before any card is built, so it exists whenever
            // GetCardArt runs for these cards.
            ArtLibrary = library.transform;

            // Each callback maps the built CardInfo to its Species flag. Reef and the patches test
            // that flag, not the class, so a card built without a matching Register call never
            // counts toward Bloom or any volley bonus.
            CustomCard.BuildCard<Medusa>(card => Reef.Register(card, Species.Medusa));
            CustomCard.BuildCard<Crown>(card => Reef.Register(card, Species.Crown));
            CustomCard.BuildCard<Verdict>(card => Reef.Register(card, Species.Verdict));
            CustomCard.BuildCard<BallastBelt>(card => Reef.Register(card, Species.BallastBelt));
            CustomCard.BuildCard<FinKick>(card => Reef.Register(card, Species.FinKick));
            CustomCard.BuildCard<SpearTip>(card => Reef.Register(card, Species.SpearTip));
            CustomCard.BuildCard<AirPocket>(card => Reef.Register(card, Species.AirPocket));
            CustomCard.BuildCard<PressureHull>(card => Reef.Register(card, Species.PressureHull));
            CustomCard.BuildCard<EchoSounder>(card => Reef.Register(card, Species.EchoSounder));
            CustomCard.BuildCard<SampleRack>(card => Reef.Register(card, Species.SampleRack));
            CustomCard.BuildCard<CrabClaw>(card => Reef.Register(card, Species.CrabClaw));
            CustomCard.BuildCard<QuickHatch>(card => Reef.Register(card, Species.QuickHatch));
            CustomCard.BuildCard<PressureLance>(card => Reef.Register(card, Species.PressureLance));
            CustomCard.BuildCard<Siphon>(card => Reef.Register(card, Species.Siphon));
            CustomCard.BuildCard<CableSpool>(card => Reef.Register(card, Species.CableSpool));

            // Floodgate, Double Hull and Leviathan hand over what Effects.Init makes, so it runs
            // before they are built.
            Effects.Init(library.transform);
            CustomCard.BuildCard<Harpoon>();
            CustomCard.BuildCard<BilgePump>();
            CustomCard.BuildCard<Ballast>();
            CustomCard.BuildCard<Brace>();
            CustomCard.BuildCard<Broadside>();
            CustomCard.BuildCard<Floodgate>();
            CustomCard.BuildCard<DoubleHull>();
            CustomCard.BuildCard<Deadweight>();
            CustomCard.BuildCard<Leviathan>();
        }
    }

    /// <summary>
    /// Shared base that supplies the mod name, the cold-blue theme, the Bloom footnote and the
    /// embedded artwork. Subclasses provide only the title, ability text, rarity, stat lines and
    /// SetupCard values.
    /// </summary>
    public abstract class SalvageCard : CustomCard
    {
        protected virtual string Ability => "";
        /// <summary>
        /// The footnote is wrapped in a rich-text size tag, so it renders at 65% of the body size
        /// beneath the ability text.
        /// </summary>
        protected override string GetDescription() => Ability + "\n<size=65%>BLOOM: 3 different species give +25% volley damage.</size>";
        public override string GetModName() => "Midnight Salvage";
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;

        /// <summary>
        /// Looks for a child of ArtLibrary named after the concrete class. On a miss, it decodes
        /// the embedded resource &lt;ClassName&gt;.png into a sprite on a new UI object and parks
        /// that object there, so each card type loads its image once. For example, a Medusa card
        /// reads Medusa.png on the first call, and every later call returns the same object.
        /// </summary>
        protected override GameObject GetCardArt()
        {
            string artName = GetType().Name;
            Transform existing = SalvagePlugin.ArtLibrary.Find(artName);
            if (existing) return existing.gameObject;

            byte[] bytes;
            using (Stream stream = typeof(SalvageCard).Assembly.GetManifestResourceStream(artName + ".png"))
            using (BinaryReader reader = new BinaryReader(stream)) bytes = reader.ReadBytes((int)stream.Length);
            // The 2x2 size is only a starting value; LoadImage resizes the texture to the decoded
            // image.
            Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            // A resource that does not decode stops card creation with an exception naming the
            // class, rather than leaving a blank texture.
            if (!ImageConversion.LoadImage(texture, bytes)) throw new InvalidDataException("Invalid artwork for " + artName);
            // Point filtering keeps hard pixel edges when the art is scaled.
            texture.filterMode = FilterMode.Point;

            GameObject art = new GameObject(artName, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            art.transform.SetParent(SalvagePlugin.ArtLibrary, false);
            Image image = art.GetComponent<Image>();
            // The sprite covers the whole texture with a centred pivot.
            image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            // The art is laid out in a 200x200 box. preserveAspect fits non-square art inside the
            // box without stretching, and turning off raycastTarget stops the art from catching
            // pointer events.
            image.rectTransform.sizeDelta = new Vector2(200f, 200f);
            image.preserveAspect = true;
            image.raycastTarget = false;
            return art;
        }

        /// <summary>
        /// Builds one stat line for the card face; positive marks whether the line is shown as a
        /// benefit.
        /// </summary>
        protected static CardInfoStat Stat(string label, string amount, bool positive) =>
            new CardInfoStat { stat = label, amount = amount, positive = positive };

        /// <summary>
        /// Left empty because nothing extra is applied when a card is picked; the patches in
        /// Reef.cs recompute the effects from the player's current cards on each volley or block.
        /// </summary>
        public override void OnAddCard(Player player, Gun gun, GunAmmo ammo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers stats) { }
    }

    /// <summary>
    /// The SetupCard values match the stat lines. Count fields such as respawns hold the amount
    /// added, while lifeSteal holds a fraction: 0.5 for +50%.
    /// </summary>
    public sealed class Medusa : SalvageCard
    {
        protected override string GetTitle() => "The Undying Medusa";
        protected override string Ability => "Return once per point. Steal life to rebuild your second health bar.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardInfoStat[] GetStats() => new[] { Stat("Extra lives", "+1", true), Stat("Life steal", "+50%", true) };
        public override void SetupCard(CardInfo info, Gun g, ApplyCardStats apply, CharacterStatModifiers s, Block b)
        { s.respawns = 1; s.lifeSteal = 0.5f; }
    }

    /// <summary>
    /// Two additional blocks plus a cooldown multiplier of 0.6, which matches the -40% line.
    /// </summary>
    public sealed class Crown : SalvageCard
    {
        protected override string GetTitle() => "The Tide Crown";
        protected override string Ability => "Your shield beats three times per primary block. Build around effects that trigger on repeat blocks.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardInfoStat[] GetStats() => new[] { Stat("Extra blocks", "+2", true), Stat("Block cooldown", "-40%", true) };
        public override void SetupCard(CardInfo info, Gun g, ApplyCardStats apply, CharacterStatModifiers s, Block b)
        { b.additionalBlocks = 2; b.cdMultiplier = 0.6f; }
    }

    /// <summary>
    /// Reef.Volley adds +2.0 to the multiplier when the rounds left equal the magazine size or
    /// equal 1. With a one-round magazine both tests pick the same shot, so the bonus is added
    /// once; with a 6-round magazine it applies at 6 and again at 1.
    /// </summary>
    public sealed class Verdict : SalvageCard
    {
        protected override string GetTitle() => "The Abyssal Verdict";
        protected override string Ability => "The first and last volleys of each magazine deal +200% volley damage. A one-round magazine gets the bonus once.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardInfoStat[] GetStats() => new[] { Stat("Damage", "+50%", true), Stat("Shot speed", "+60%", true) };
        public override void SetupCard(CardInfo info, Gun g, ApplyCardStats apply, CharacterStatModifiers s, Block b)
        { g.damage = 1.5f; g.projectileSpeed = 1.6f; }
    }

    /// <summary>
    /// Close means a living, playing player on another team within 9 units, as checked by
    /// Reef.EnemyInRange. That scan runs only when this species is held.
    /// </summary>
    public sealed class BallastBelt : SalvageCard
    {
        protected override string GetTitle() => "Ironjaw Placoderm";
        protected override string Ability => "Fire within 9 units of an enemy to crush armor for +85% volley damage.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats() => new[] { Stat("Health", "+65%", true), Stat("Knockback", "+40%", true) };
        public override void SetupCard(CardInfo info, Gun g, ApplyCardStats apply, CharacterStatModifiers s, Block b)
        { s.health = 1.65f; g.knockback = 1.4f; }
    }

    /// <summary>
    /// Airborne means not grounded when the attack starts, so a shot fired during any jump or fall
    /// qualifies.
    /// </summary>
    public sealed class FinKick : SalvageCard
    {
        protected override string GetTitle() => "Flying Gurnard";
        protected override string Ability => "Fire from the air for +65% volley damage. Jump above cover to keep the bonus.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats() => new[] { Stat("Move speed", "+35%", true), Stat("Jump", "+30%", true) };
        public override void SetupCard(CardInfo info, Gun g, ApplyCardStats apply, CharacterStatModifiers s, Block b)
        { s.movementSpeed = 1.35f; s.jump = 1.3f; }
    }

    /// <summary>
    /// The +1.25 applies only when the rounds left equal the magazine size and that size is above
    /// zero. The first shot from a full 3-round magazine gets it; the next shot, with 2 left, does
    /// not.
    /// </summary>
    public sealed class SpearTip : SalvageCard
    {
        protected override string GetTitle() => "Belemnite Rail";
        protected override string Ability => "A full magazine fires a sabot for +125% volley damage. Reload to prime it again.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats() => new[] { Stat("Shot speed", "+85%", true), Stat("Reload time", "-20%", true) };
        public override void SetupCard(CardInfo info, Gun g, ApplyCardStats apply, CharacterStatModifiers s, Block b)
        { g.projectileSpeed = 1.85f; g.reloadTime = 0.8f; }
    }

    /// <summary>
    /// On each primary block, the block patch raises current jumps to the full jump count and never
    /// lowers a count that is already higher.
    /// </summary>
    public sealed class AirPocket : SalvageCard
    {
        protected override string GetTitle() => "Chambered Nautilus";
        protected override string Ability => "A primary block refills every spent air jump. Cross a gap, block, then climb again.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats() => new[] { Stat("Extra jumps", "+2", true), Stat("Block cooldown", "-15%", true) };
        public override void SetupCard(CardInfo info, Gun g, ApplyCardStats apply, CharacterStatModifiers s, Block b)
        { s.numberOfJumps = 2; b.cdMultiplier = 0.85f; }
    }

    /// <summary>
    /// Health is a multiplier here (2.2 for +120%), while additionalBlocks is a count.
    /// </summary>
    public sealed class PressureHull : SalvageCard
    {
        protected override string GetTitle() => "Archelon Citadel";
        protected override string Ability => "Carry a second shield beat. The repeat can trigger other block cards.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardInfoStat[] GetStats() => new[] { Stat("Health", "+120%", true), Stat("Extra blocks", "+1", true), Stat("Block cooldown", "-15%", true) };
        public override void SetupCard(CardInfo info, Gun g, ApplyCardStats apply, CharacterStatModifiers s, Block b)
        { s.health = 2.2f; b.additionalBlocks = 1; b.cdMultiplier = 0.85f; }
    }

    /// <summary>
    /// reflects holds the bounce count, and dmgMOnBounce holds the per-bounce damage factor: 1.3
    /// for +30%.
    /// </summary>
    public sealed class EchoSounder : SalvageCard
    {
        protected override string GetTitle() => "Ammonite Spiral";
        protected override string Ability => "Bank shots around cover. Each ricochet hits harder than the last.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats() => new[] { Stat("Bounces", "+3", true), Stat("Damage per bounce", "+30%", true), Stat("Shot speed", "+20%", true) };
        public override void SetupCard(CardInfo info, Gun g, ApplyCardStats apply, CharacterStatModifiers s, Block b)
        { g.reflects = 3; g.dmgMOnBounce = 1.3f; g.projectileSpeed = 1.2f; }
    }

    /// <summary>
    /// A volley qualifies when fired with exactly 1 round left, or with 1 or 2 left at Bloom. An
    /// empty magazine (0 rounds) never qualifies.
    /// </summary>
    public sealed class SampleRack : SalvageCard
    {
        protected override string GetTitle() => "Lanternfish Trap";
        protected override string Ability => "Your last round ignites the lure for +175% volley damage. At Bloom, the last two qualify.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats() => new[] { Stat("Ammo", "+3", true), Stat("Shot interval", "-22%", true) };
        public override void SetupCard(CardInfo info, Gun g, ApplyCardStats apply, CharacterStatModifiers s, Block b)
        { g.ammo = 3; g.attackSpeed = 0.78f; }
    }

    /// <summary>
    /// A primary block opens a 1.25 second window in a SurgeWindow component on the player, and any
    /// volley started while the window is open adds +1.40.
    /// </summary>
    public sealed class CrabClaw : SalvageCard
    {
        protected override string GetTitle() => "Piston Shrimp";
        protected override string Ability => "Block, then fire within 1.25 seconds for +140% volley damage. Launch enemies off ledges.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats() => new[] { Stat("Knockback", "+160%", true), Stat("Damage", "+30%", true) };
        public override void SetupCard(CardInfo info, Gun g, ApplyCardStats apply, CharacterStatModifiers s, Block b)
        { g.knockback = 2.6f; g.damage = 1.3f; }
    }

    /// <summary>
    /// Each primary block heals a share of max health: with 100 max health that is 12, or 20 at
    /// Bloom. Nothing is healed when health is zero.
    /// </summary>
    public sealed class QuickHatch : SalvageCard
    {
        protected override string GetTitle() => "Crinoid Garden";
        protected override string Ability => "A primary block mends 12% of max health. At Bloom it mends 20%.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats() => new[] { Stat("Block cooldown", "-25%", true), Stat("Health", "+45%", true) };
        public override void SetupCard(CardInfo info, Gun g, ApplyCardStats apply, CharacterStatModifiers s, Block b)
        { b.cdMultiplier = 0.75f; s.health = 1.45f; }
    }

    public sealed class PressureLance : SalvageCard
    {
        protected override string GetTitle() => "Glass Squid Lens";
        protected override string Ability => "Aim down a long lane. After 10 units of travel your shot doubles its damage.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardInfoStat[] GetStats() => new[] { Stat("Distant damage", "x2", true), Stat("Shot speed", "+70%", true), Stat("Damage", "+35%", true) };
        public override void SetupCard(CardInfo info, Gun g, ApplyCardStats apply, CharacterStatModifiers s, Block b)
        { g.damageAfterDistanceMultiplier = 2f; g.projectileSpeed = 1.7f; g.damage = 1.35f; }
    }

    /// <summary>
    /// Injured means health at or below half of max health, so with 100 max the +1.0 applies from
    /// 50 health down. A max health of zero never counts as injured.
    /// </summary>
    public sealed class Siphon : SalvageCard
    {
        protected override string GetTitle() => "Vampire Lamprey";
        protected override string Ability => "At half health or lower your volleys deal +100% damage. Feed on the hit to recover.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardInfoStat[] GetStats() => new[] { Stat("Life steal", "+35%", true), Stat("Health", "+30%", true) };
        public override void SetupCard(CardInfo info, Gun g, ApplyCardStats apply, CharacterStatModifiers s, Block b)
        { s.lifeSteal = 0.35f; s.health = 1.3f; }
    }

    /// <summary>
    /// Adds 0.15 per distinct species held, capped at six species. Holding 4 species including this
    /// one gives +0.60, and holding 8 species still gives only +0.90.
    /// </summary>
    public sealed class CableSpool : SalvageCard
    {
        protected override string GetTitle() => "Siphonophore Colony";
        protected override string Ability => "Each different Salvage species in your deck adds +15% volley damage, up to +90%. Counts itself.";
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats() => new[] { Stat("Reload time", "-30%", true), Stat("Ammo", "+2", true) };
        public override void SetupCard(CardInfo info, Gun g, ApplyCardStats apply, CharacterStatModifiers s, Block b)
        { g.reloadTime = 0.7f; g.ammo = 2; }
    }
}
