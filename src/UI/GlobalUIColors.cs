/*
 * The colours the screens use for each card rarity, for labels such as "Rarity: Epic".
 */
using TCG.Properties;
using UnityEngine;

namespace TCG.UI
{
    public static class GlobalUIColors
    {
        /// <summary>
        /// Each colour is RGB in the 0–1 range with alpha 1, created once for all callers.
        /// </summary>
        public static readonly Color CommonColor = new Color(0.85f, 0.85f, 0.85f);
        public static readonly Color RareColor = new Color(0.27f, 0.6f, 1f);
        public static readonly Color EpicColor = new Color(0.72f, 0.33f, 0.95f);
        public static readonly Color LegendaryColor = new Color(1f, 0.65f, 0.1f);

        /// <summary>
        /// Rare, Epic and Legendary have their own colours. Every other rarity value, Common or any
        /// unlisted one, falls through to the light grey CommonColor.
        /// </summary>
        public static Color GetRarityColor(CardProperties.CardRarity rarity)
        {
            switch (rarity)
            {
                case CardProperties.CardRarity.Rare:
                    return RareColor;
                case CardProperties.CardRarity.Epic:
                    return EpicColor;
                case CardProperties.CardRarity.Legendary:
                    return LegendaryColor;
                default:
                    return CommonColor;
            }
        }
    }
}
