/*
 * Text keys of the game's own content: card names and descriptions ("card.<card>.name" and
 * "card.<card>.description", <card> being the card's balance block), rarities, trait names and
 * explanations, battleground names (1-based) and the keys naming where a card was found.
 */
using IXBERO.Localization;
using TCG.Model;
using TCG.Properties;

namespace TCG
{
    public static class CalrofenLocalizations
    {
        public static Localization.RawString GetCardName(CardProperties card)
        {
            return Localization.Key("card." + card.BaseKey + ".name");
        }

        public static Localization.RawString GetCardDescription(CardProperties card)
        {
            return Localization.Key("card." + card.BaseKey + ".description");
        }

        public static Localization.RawString GetRarity(CardProperties.CardRarity rarity)
        {
            return Localization.Key("rarity." + rarity.ToString().ToLowerInvariant());
        }

        public static Localization.RawString GetTraitName(CardProperties.Trait trait)
        {
            return Localization.Key("trait." + trait + ".name");
        }

        public static Localization.RawString GetTraitExplanation(CardProperties.Trait trait)
        {
            return Localization.Key("trait." + trait + ".explanation");
        }

        public static Localization.RawString GetBattlegroundName(int battlegroundNumber)
        {
            return Localization.Key("battleground." + battlegroundNumber + ".name");
        }

        /// <summary>
        /// The key itself, for feed entries that are translated when shown.
        /// </summary>
        public static string GetCardUnlockSourceKey(CardFoundSource source)
        {
            return "card_found_source." + source.ToString().ToLowerInvariant();
        }
    }
}
