/*
 * Stand-in for the game's own types, which are not on this machine: only the members that the mod
 * and the example host call, doing the game's plain work. A card object carries a CardInfo and the
 * Gun, CharacterStatModifiers and Block whose values SetupCard writes; ApplyCardStats.Pick gives
 * them to a player as the game does: factors multiply, counts add. PlayerManager.CreatePlayer
 * stands in for the game's player object. Components find their neighbours on enable.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnboundLib.Cards;
using UnityEngine;

public class CardInfo : MonoBehaviour
{
    public enum Rarity { Common, Uncommon, Rare }
    public string cardName;
    public string cardDescription;
    public Rarity rarity;
    public CardInfoStat[] cardStats;
    public CardThemeColor.CardThemeColorType colorTheme;
    public GameObject cardArt;
    /// <summary>
    /// The card this one was copied from, where it is a copy.
    /// </summary>
    public CardInfo sourceCard;
}

public class CardInfoStat
{
    public string stat;
    public string amount;
    public bool positive;
}

public class CardThemeColor
{
    public enum CardThemeColorType { ColdBlue }
}

public class ObjectsToSpawn
{
    public GameObject effect;
}

public class CharacterStatModifiers : MonoBehaviour
{
    public float health = 1f, movementSpeed = 1f, jump = 1f, lifeSteal;
    public int respawns, numberOfJumps;
    public GameObject AddObjectToPlayer;
}

public class CharacterData : MonoBehaviour
{
    public Block block;
    public HealthHandler healthHandler;
    public List<CardInfo> currentCards = new List<CardInfo>();
    public float maxHealth = 100f, health = 100f;
    public int jumps = 1, currentJumps = 1;
    public bool isGrounded = true, isPlaying = true, dead;

    private void OnEnable()
    {
        block = GetComponent<Block>();
        healthHandler = GetComponent<HealthHandler>();
    }
}

public class Player : MonoBehaviour
{
    public int teamID;
    public CharacterData data;
    private void OnEnable() => data = GetComponent<CharacterData>();
}

public class PlayerManager : MonoBehaviour
{
    public static PlayerManager instance;
    public List<Player> players = new List<Player>();
    private void OnEnable() => instance = this;

    public Player CreatePlayer(int teamID, Vector3 position)
    {
        GameObject body = new GameObject("Player " + (players.Count + 1), typeof(CharacterData), typeof(Player), typeof(HealthHandler),
            typeof(Block), typeof(Gun), typeof(GunAmmo), typeof(CharacterStatModifiers), typeof(Gravity));
        body.transform.position = position;
        Player player = body.GetComponent<Player>();
        player.teamID = teamID;
        player.GetComponent<Gun>().numberOfProjectiles = 1;
        players.Add(player);
        return player;
    }
}

public class Gravity : MonoBehaviour { }

public class HealthHandler : MonoBehaviour
{
    private CharacterData data;
    private void OnEnable() => data = GetComponent<CharacterData>();

    public void Heal(float amount) => data.health = System.Math.Min(data.health + amount, data.maxHealth);

    public void TakeDamage(float amount)
    {
        data.health = System.Math.Max(data.health - amount, 0f);
        data.dead = data.health == 0f;
    }
}

public class Gun : MonoBehaviour
{
    public Player player;
    public float damage = 1f, attackSpeed = 1f, projectileSpeed = 1f, reloadTime = 1f, knockback = 1f,
        dmgMOnBounce = 1f, damageAfterDistanceMultiplier = 1f;
    public int reflects, numberOfProjectiles, ammo;
    public ObjectsToSpawn[] objectsToSpawn = new ObjectsToSpawn[0];
    /// <summary>
    /// The last volley: the damage of each projectile, how many flew, and what each spawned.
    /// </summary>
    public float volleyDamage;
    public int volleyProjectiles;
    public ObjectsToSpawn[] volleySpawns;
    private GunAmmo gunAmmo;

    private void OnEnable()
    {
        player = GetComponent<Player>();
        gunAmmo = GetComponent<GunAmmo>();
    }

    /// <summary>
    /// Pulls the trigger; false while the magazine is empty and reloading.
    /// </summary>
    public bool Attack()
    {
        if (gunAmmo && gunAmmo.RoundsLeft == 0) return false;
        DoAttack(1f, true);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DoAttack(float damageM, bool useAmmo)
    {
        if (useAmmo && gunAmmo) gunAmmo.Spend();
        volleyDamage = damage * damageM;
        volleyProjectiles = numberOfProjectiles;
        volleySpawns = objectsToSpawn;
    }
}

public class GunAmmo : MonoBehaviour
{
    public int maxAmmo = 3;
    private int currentAmmo = 3;
    private float reloading;
    public int RoundsLeft => currentAmmo;

    internal void Spend() => currentAmmo--;

    internal void Reload()
    {
        currentAmmo = maxAmmo;
        reloading = 0f;
    }

    /// <summary>
    /// An empty magazine refills once the gun's reload time has passed.
    /// </summary>
    private void Update()
    {
        if (currentAmmo == 0 && (reloading += Time.deltaTime) >= GetComponent<Gun>().reloadTime) Reload();
    }
}

public class BlockTrigger : MonoBehaviour
{
    public enum BlockTriggerType { Default, Echo }
}

public class Block : MonoBehaviour
{
    /// <summary>
    /// Seconds since the last block; it starts long recharged.
    /// </summary>
    public float counter = float.PositiveInfinity;
    public float cooldown = 4f, cdMultiplier = 1f;
    public int additionalBlocks;
    private CharacterData data;

    private void OnEnable() => data = GetComponent<CharacterData>();
    private void Update() => counter += Time.deltaTime;
    public float Cooldown() => cooldown * cdMultiplier;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsBlocking() => counter < 0.3f;

    /// <summary>
    /// Whether a hit that lands now is blocked.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryBlockMe() => counter < 0.3f;

    /// <summary>
    /// What the block key does: nothing while the block recharges or the player is dead, else a
    /// primary block followed by the additional blocks.
    /// </summary>
    public bool TryBlock()
    {
        if (data.dead || counter < Cooldown()) return false;
        RPCA_DoBlock(true, BlockTrigger.BlockTriggerType.Default, false);
        for (int i = 0; i < additionalBlocks; i++) RPCA_DoBlock(false, BlockTrigger.BlockTriggerType.Default, false);
        return true;
    }

    /// <summary>
    /// A block restarts the counter; one that only plays the block's effects does not.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_DoBlock(bool firstBlock, BlockTrigger.BlockTriggerType triggerType, bool onlyBlockEffects)
    {
        if (!onlyBlockEffects) counter = 0f;
    }
}

public class ApplyCardStats : MonoBehaviour
{
    /// <summary>
    /// Gives this card to the player as the game does when it is picked: the card's factors
    /// multiply the player's, its counts add, its spawn entries follow the gun's own, its object is
    /// added under the player, and the card joins the player's deck before its OnAddCard runs.
    /// </summary>
    public void Pick(Player player)
    {
        Gun card = GetComponent<Gun>(), gun = player.GetComponent<Gun>();
        gun.damage *= card.damage;
        gun.attackSpeed *= card.attackSpeed;
        gun.projectileSpeed *= card.projectileSpeed;
        gun.reloadTime *= card.reloadTime;
        gun.knockback *= card.knockback;
        gun.dmgMOnBounce *= card.dmgMOnBounce;
        gun.damageAfterDistanceMultiplier *= card.damageAfterDistanceMultiplier;
        gun.reflects += card.reflects;
        gun.numberOfProjectiles += card.numberOfProjectiles;
        gun.objectsToSpawn = gun.objectsToSpawn.Concat(card.objectsToSpawn).ToArray();
        GunAmmo ammo = player.GetComponent<GunAmmo>();
        ammo.maxAmmo += card.ammo;
        ammo.Reload();

        CharacterStatModifiers mods = GetComponent<CharacterStatModifiers>(), stats = player.GetComponent<CharacterStatModifiers>();
        CharacterData data = player.data;
        data.maxHealth *= mods.health;
        data.health *= mods.health;
        data.jumps += mods.numberOfJumps;
        data.currentJumps += mods.numberOfJumps;
        stats.movementSpeed *= mods.movementSpeed;
        stats.jump *= mods.jump;
        stats.lifeSteal += mods.lifeSteal;
        stats.respawns += mods.respawns;
        if (mods.AddObjectToPlayer) Instantiate(mods.AddObjectToPlayer, player.transform);

        Block cardBlock = GetComponent<Block>();
        data.block.cdMultiplier *= cardBlock.cdMultiplier;
        data.block.additionalBlocks += cardBlock.additionalBlocks;

        data.currentCards.Add(GetComponent<CardInfo>());
        CustomCard custom = GetComponent<CustomCard>();
        if (custom) custom.OnAddCard(player, gun, ammo, data, data.healthHandler, player.GetComponent<Gravity>(), data.block, stats);
    }
}
