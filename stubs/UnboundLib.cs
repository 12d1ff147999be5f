/*
 * Stand-in for UnboundLib, the card library that the plugin depends on: CustomCard and BuildCard
 * only. BuildCard makes the card object with the parts that every card of the game carries, fills
 * its CardInfo from the card's own members, lets SetupCard write its values, then hands the
 * CardInfo to the callback, where one is given.
 */
using System;
using UnityEngine;

namespace UnboundLib.Cards
{
    public abstract class CustomCard : MonoBehaviour
    {
        protected abstract string GetTitle();
        protected abstract string GetDescription();
        protected abstract CardInfo.Rarity GetRarity();
        protected abstract CardInfoStat[] GetStats();
        protected abstract CardThemeColor.CardThemeColorType GetTheme();
        protected abstract GameObject GetCardArt();
        public abstract string GetModName();
        public abstract void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block);
        public abstract void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats);

        public static void BuildCard<T>(Action<CardInfo> callback = null) where T : CustomCard
        {
            GameObject card = new GameObject(typeof(T).Name, typeof(CardInfo), typeof(Gun), typeof(ApplyCardStats),
                typeof(CharacterStatModifiers), typeof(Block), typeof(T));
            CustomCard custom = card.GetComponent<T>();
            CardInfo info = card.GetComponent<CardInfo>();
            info.cardName = custom.GetTitle();
            info.cardDescription = custom.GetDescription();
            info.rarity = custom.GetRarity();
            info.cardStats = custom.GetStats();
            info.colorTheme = custom.GetTheme();
            info.cardArt = custom.GetCardArt();
            custom.SetupCard(info, card.GetComponent<Gun>(), card.GetComponent<ApplyCardStats>(), card.GetComponent<CharacterStatModifiers>(), card.GetComponent<Block>());
            callback?.Invoke(info);
        }
    }
}
