/*
 * One card in a reward list: the card's head image in its rarity frame and its name.
 */
using IXBERO.Localization;
using TCG.Controller;
using TCG.Properties;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.UI
{
    public class RewardCardPresenter : MonoBehaviour
    {
        [SerializeField] private CardFrameImages cardRarityImages;
        [SerializeField] private Image frame;
        [SerializeField] private Image frontImage;
        [SerializeField] private TextMeshProUGUI nameLabel;

        public void SetCard(CardProperties card)
        {
            // The head sprite is looked up by the card's sprite identifier through the root
            // controller's shared sprite loader, so every reward presenter draws from the same
            // source.
            frontImage.sprite = RootController.Instance.CardSpriteLoadingController.GetCardHeadSprite(card.SpriteIdentifier);
            // The frame uses the 2D variant of the rarity frame.
            frame.sprite = cardRarityImages.GetFrameImage2D(card.Rarity);
            // The name label is optional; a presenter without one shows only the image and frame.
            if (nameLabel != null)
            {
                TextLocalizer.SetOriginalText(nameLabel, CalrofenLocalizations.GetCardName(card));
            }
        }
    }
}
