/*
 * Stand-in for RarityLib, which adds rarities beyond the game's three: the rarities it knows, by
 * name, each the CardInfo.Rarity of its place in the list.
 */
using System;

namespace RarityLib.Utils
{
    public static class RarityUtils
    {
        public static readonly string[] Names = { "Common", "Uncommon", "Rare", "Epic", "Legendary" };

        public static CardInfo.Rarity GetRarity(string name)
        {
            int index = Array.IndexOf(Names, name);
            if (index < 0) throw new ArgumentException("Unknown rarity " + name);
            return (CardInfo.Rarity)index;
        }
    }
}
