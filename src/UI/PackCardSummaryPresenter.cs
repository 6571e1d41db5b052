/*
 * Fills one tile of the pack summary from a reward. A card reward shows its head sprite, rarity
 * frame, progress bar and a localized "plus" amount, and a new card also gets the ray effect and
 * scaling. Coins and diamonds show their sprite on a Common frame with the progress bar hidden.
 * Rarity is recorded so that PackSummaryPresenter can order the tiles.
 */
using IXBERO.Localization;
using TCG.CardPacks;
using TCG.Controller;
using TCG.Effects;
using TCG.Model;
using TCG.Properties;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace TCG.UI
{
    public class PackCardSummaryPresenter : MonoBehaviour
    {
        [SerializeField] private CardFrameImages cardRarityImages;
        [SerializeField] private Image frontFrame;
        [SerializeField] private CardProgressBar progressBar;

        [SerializeField] private Image frontImage;
        [SerializeField] private Sprite diamondsTexture;
        [SerializeField] private Sprite coinsTexture;

        [SerializeField] private TextMeshProUGUI amountText;
        [SerializeField, Header("New card elements")] private CardRaysPresenter raysPresenter;
        [SerializeField] private GameObject raysRoot;
        [SerializeField] private ScaleElement scaleElement;

        /// <summary>
        /// Read by PackSummaryPresenter.SortChildren. Currency rewards count as Common, so real
        /// cards of higher rarity sort ahead of them.
        /// </summary>
        public CardProperties.CardRarity Rarity { get; private set; }

        public void SetData(CardPackEffect effect)
        {
            switch (effect.Type)
            {
                case EffectTypes.Card:
                {
                    var cardEffect = (CardEffect)effect;
                    var card = RootController.Instance.Player.GetCardByName(cardEffect.Name);
                    frontImage.sprite =
                        RootController.Instance.CardSpriteLoadingController.GetCardHeadSprite(
                            card.Properties.SpriteIdentifier);
                    frontFrame.sprite = cardRarityImages.GetFrameImage2D(card.Rarity);

                    progressBar.SetCard(card);
                    // An amount of 3 fills the "plus" pattern with the integer 3. Coins and
                    // diamonds use the same format.
                    TextLocalizer.SetOriginalText(amountText,
                        Localization.Format(Localization.Key("plus"), Localization.Integer(effect.Amount)));
                    Rarity = card.Rarity;

                    var isNew = cardEffect.IsNew;

                    // Both the rays and the scaling follow isNew, so a tile that is not new shows
                    // neither.
                    raysRoot.SetActive(isNew);
                    scaleElement.enabled = isNew;

                    if (isNew)
                    {
                        // The ray presenter receives the effect before FadeIn starts.
                        raysPresenter.SetEffect(effect);
                        raysPresenter.FadeIn();
                    }
                    break;
                }
                case EffectTypes.Coins:
                    // Clearing the card makes the bar's own visibility check fail. The explicit
                    // SetProgressBar(false) then also hides it.
                    progressBar.SetCard(null);
                    frontImage.sprite = coinsTexture;
                    frontFrame.sprite = cardRarityImages.GetFrameImage2D(CardProperties.CardRarity.Common);
                    progressBar.SetProgressBar(false);
                    TextLocalizer.SetOriginalText(amountText,
                        Localization.Format(Localization.Key("plus"), Localization.Integer(effect.Amount)));
                    Rarity = CardProperties.CardRarity.Common;

                    raysRoot.SetActive(false);
                    scaleElement.enabled = false;
                    break;
                case EffectTypes.Diamonds:
                    progressBar.SetCard(null);
                    frontImage.sprite = diamondsTexture;
                    frontFrame.sprite = cardRarityImages.GetFrameImage2D(CardProperties.CardRarity.Common);
                    progressBar.SetProgressBar(false);
                    TextLocalizer.SetOriginalText(amountText,
                        Localization.Format(Localization.Key("plus"), Localization.Integer(effect.Amount)));
                    Rarity = CardProperties.CardRarity.Common;

                    raysRoot.SetActive(false);
                    scaleElement.enabled = false;
                    break;
                // Unknown types only log an error. The tile keeps its previous sprites and Rarity.
                default:
                    Debug.LogErrorFormat("ArgumentOutOfRange: {0}", effect);
                    break;
            }
        }
    }
}
