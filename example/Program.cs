/*
 * The example host: plays the game's and BepInEx's part so that the mod runs here from its start.
 * It makes the game's own Drill Ammo and Homing cards and two players on two teams, 20 units
 * apart, adds SalvagePlugin to a GameObject as BepInEx does and runs the first frame, so that its
 * Start runs; then it reads one command a line and prints what came of it. Every effect of the
 * mod comes from the mod's own code through the stand-ins in stubs/.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx;
using RarityLib.Utils;
using UnboundLib.Cards;
using UnityEngine;
using UnityEngine.UI;

namespace MidnightSalvage.Example
{
    /// <summary>
    /// Entry point: loads the game and the mod once, then reads standard input as a stream of
    /// commands until it ends.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The banner's name and version are read by reflection from the plugin's BepInPlugin
        /// attribute, so they follow whatever that attribute holds.
        /// </summary>
        public static void Main()
        {
            Host host = Host.Load();
            BepInPlugin plugin = typeof(SalvagePlugin).GetCustomAttribute<BepInPlugin>();
            Console.WriteLine($"Loaded {plugin.Name} {plugin.Version}. Commands: {Host.Commands}");
            // Lines with only spaces are skipped because Run reads words[0] without a check, and
            // such a line splits into no words at all. The loop ends when ReadLine returns null at
            // the end of input.
            for (string line; (line = Console.ReadLine()) != null;)
                if (line.Trim().Length > 0) Console.WriteLine(host.Run(line));
        }
    }

    /// <summary>
    /// Keeps no game state of its own. Players live in PlayerManager.instance, and cards are found
    /// by scanning every object, so any Host sees the same game.
    /// </summary>
    public sealed class Host
    {
        /// <summary>
        /// Usage text for the start-up banner and the unknown-command reply. P is a player number
        /// counted from 1, S is seconds and N is damage.
        /// </summary>
        public const string Commands = "cards, pick P TITLE, fire P, block P, wait S, move P X, jump P, land P, hit P N, show P";
        /// <summary>
        /// The length of one frame in seconds.
        /// </summary>
        private const float Frame = 0.02f;
        /// <summary>
        /// Read anew on each use from PlayerManager.instance, which is set in the manager's
        /// OnEnable, so it works only once Load has created the manager.
        /// </summary>
        private static List<Player> Players => PlayerManager.instance.players;

        /// <summary>
        /// Sets up the game and loads the mod. It runs once a process, as the game loads once.
        /// </summary>
        public static Host Load()
        {
            // Both game cards are made before the plugin is added, so they already exist among all
            // objects when its Start runs on the first frame.
            GameCard("Drill Ammo", "Drill");
            GameCard("Homing", "Homing");
            // The manager must come before Seat, because AddComponent sends OnEnable and that is
            // what sets PlayerManager.instance, which Players reads.
            new GameObject("PlayerManager").AddComponent<PlayerManager>();
            Host host = new Host();
            host.Seat();
            // AddComponent only sends OnEnable here. The plugin's Start waits for the next frame,
            // which Frames.Run plays as a single 0.02 s step.
            new GameObject("BepInEx").AddComponent<SalvagePlugin>();
            Frames.Run(Frame);
            return host;
        }

        /// <summary>
        /// Seats two new players, team 0 at x 0 and team 1 at x 20, in place of any before them.
        /// </summary>
        public void Seat()
        {
            // Old players are switched off, not removed. Their behaviours get OnDisable and miss
            // later Updates. Clearing the list makes the new pair indexes 1 and 2 and names them
            // "Player 1" and "Player 2", since CreatePlayer names each from players.Count + 1.
            foreach (Player old in Players) old.gameObject.SetActive(false);
            Players.Clear();
            PlayerManager.instance.CreatePlayer(0, new Vector3(0f, 0f, 0f));
            PlayerManager.instance.CreatePlayer(1, new Vector3(20f, 0f, 0f));
        }

        /// <summary>
        /// Builds a card with the same parts BuildCard gives a mod card but no CustomCard. It can
        /// be picked, but the cards command leaves it out. Its gun carries one spawn entry whose
        /// effect object is named after effect, the name that fire and show print.
        /// </summary>
        private static void GameCard(string title, string effect)
        {
            GameObject card = new GameObject(title, typeof(CardInfo), typeof(Gun), typeof(ApplyCardStats), typeof(CharacterStatModifiers), typeof(Block));
            card.GetComponent<CardInfo>().cardName = title;
            card.GetComponent<Gun>().objectsToSpawn = new[] { new ObjectsToSpawn { effect = new GameObject(effect) } };
        }

        public string Run(string line)
        {
            // The split yields at most three words, so a card title keeps its spaces. "pick 1 The
            // Tide Crown" gives "pick", "1" and "The Tide Crown".
            string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words[0] == "cards") return Cards();
            if (words[0] == "wait")
            {
                if (!TryNumber(words, 1, out float seconds) || seconds <= 0f) return "wait takes a number of seconds";
                // The wait is cut into equal frames of at most 0.02 s. For example, wait 0.05
                // takes the ceiling of 2.5, which is 3 frames of about 0.0167 s each.
                int frames = (int)Math.Ceiling(seconds / Frame);
                for (int i = 0; i < frames; i++) Frames.Run(seconds / frames);
                return $"waited {Text(seconds)} s";
            }
            if (!new[] { "pick", "fire", "block", "move", "jump", "land", "hit", "show" }.Contains(words[0]))
                return $"unknown command {words[0]}; commands: {Commands}";
            // Player numbers start at 1. With two players, "fire 0", "fire 3" and "fire x" all get
            // the same reply, which states the valid range.
            if (words.Length < 2 || !int.TryParse(words[1], out int index) || index < 1 || index > Players.Count)
                return $"no player {(words.Length < 2 ? "given" : words[1])}; players are 1 to {Players.Count}";
            Player player = Players[index - 1];
            CharacterData data = player.data;
            Gun gun = player.GetComponent<Gun>();
            string name = "P" + index;
            switch (words[0])
            {
                case "pick":
                    // The title match ignores case and runs over every CardInfo, keeping only
                    // cards that also have ApplyCardStats. If titles repeat, the first one in
                    // object order wins.
                    CardInfo card = words.Length < 3 ? null : Resources.FindObjectsOfTypeAll<CardInfo>().FirstOrDefault(c =>
                        string.Equals(c.cardName, words[2].Trim(), StringComparison.OrdinalIgnoreCase) && c.GetComponent<ApplyCardStats>());
                    if (!card) return $"no card titled {(words.Length < 3 ? "" : words[2])}";
                    card.GetComponent<ApplyCardStats>().Pick(player);
                    return $"{name} picked {card.cardName}";
                case "fire":
                    // Attack fails only while the magazine is empty. GunAmmo.Update refills it
                    // after reloadTime seconds of frames, so with 3 rounds a fourth fire needs a
                    // wait first.
                    if (!gun.Attack()) return $"{name} is reloading";
                    // The reply reads the volley fields as DoAttack left them, so it includes any
                    // change made to them around that call.
                    return $"{name} fired {gun.volleyProjectiles} x {Text(gun.volleyDamage)} damage, spawning {Spawns(gun.volleySpawns)}";
                case "block":
                    // TryBlock fails while the player is dead or while counter is below cooldown
                    // times cdMultiplier. Counter starts at infinity, so a living player's first
                    // block succeeds.
                    return data.block.TryBlock() ? $"{name} blocked" : $"{name} cannot block now";
                case "move":
                    if (!TryNumber(words, 2, out float x)) return "move takes a player and an x position";
                    player.transform.position = new Vector3(x, 0f, 0f);
                    return $"{name} at x {Text(x)}";
                case "jump":
                    // Only the jump count is modelled here: a jump spends one and marks the player
                    // airborne. land restores currentJumps to data.jumps.
                    if (data.currentJumps == 0) return $"{name} has no jumps left";
                    data.currentJumps--;
                    data.isGrounded = false;
                    return $"{name} jumped, {data.currentJumps} jumps left";
                case "land":
                    data.isGrounded = true;
                    data.currentJumps = data.jumps;
                    return $"{name} landed";
                case "hit":
                    if (!TryNumber(words, 2, out float damage)) return "hit takes a player and an amount of damage";
                    // A hit that lands while TryBlockMe holds does no damage at all. Otherwise
                    // TakeDamage floors health at 0 and sets dead only at exactly 0, so "hit 1
                    // 100" on 100 health prints "and died".
                    if (data.block.TryBlockMe()) return $"{name} blocked the hit";
                    data.healthHandler.TakeDamage(damage);
                    return $"{name} took {Text(damage)} damage{(data.dead ? " and died" : "")}";
                default:
                    // The default case is "show", the one name left in the command list.
                    GunAmmo ammo = player.GetComponent<GunAmmo>();
                    return $"{name} health {Text(data.health)}/{Text(data.maxHealth)}, jumps {data.currentJumps}/{data.jumps}, " +
                        $"rounds {ammo.RoundsLeft}/{ammo.maxAmmo}, damage x{Text(gun.damage)}, spawns {Spawns(gun.objectsToSpawn)}, " +
                        $"block cooldown {Text(data.block.Cooldown())} s, blocking {(data.block.IsBlocking() ? "yes" : "no")}";
            }
        }

        /// <summary>
        /// Lists only CustomCard objects, so the GameCard cards are left out. Rarity is printed by
        /// indexing RarityUtils.Names with the enum's int value. Each description line is indented,
        /// and each stat is marked + or - by its positive flag. Each card must have art carrying an
        /// Image with a sprite.
        /// </summary>
        private static string Cards() => string.Join("\n", Resources.FindObjectsOfTypeAll<CustomCard>().Select(custom =>
        {
            CardInfo info = custom.GetComponent<CardInfo>();
            Texture2D art = info.cardArt.GetComponent<Image>().sprite.texture;
            return $"{info.cardName} [{RarityUtils.Names[(int)info.rarity]}, {info.colorTheme}, {custom.GetModName()}, art {art.width}x{art.height}]\n" +
                string.Concat(info.cardDescription.Split('\n').Select(text => "  " + text + "\n")) +
                string.Join("\n", info.cardStats.Select(stat => $"  {(stat.positive ? "+" : "-")} {stat.stat} {stat.amount}"));
        }));

        private static string Spawns(ObjectsToSpawn[] spawns) => spawns.Length == 0 ? "nothing" : string.Join(", ", spawns.Select(s => s.effect.name));

        /// <summary>
        /// Uses the invariant culture so "1.5" parses the same in every locale. It returns false
        /// when the word is missing.
        /// </summary>
        private static bool TryNumber(string[] words, int index, out float number)
        {
            number = 0f;
            return words.Length > index && float.TryParse(words[index], NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        }

        /// <summary>
        /// Prints at most three decimals and drops trailing zeros, so 0.35 prints as "0.35" and 2
        /// prints as "2".
        /// </summary>
        private static string Text(float number) => number.ToString("0.###", CultureInfo.InvariantCulture);
    }
}
