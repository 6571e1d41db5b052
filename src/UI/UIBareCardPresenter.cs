/*
 * A flat card face without stats: the card's head image in its rarity frame.
 */
using TCG.Controller;
using TCG.Model;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.UI
{
    public class UIBareCardPresenter : MonoBehaviour
    {
        [SerializeField] private CardFrameImages cardRarityImages;
        [SerializeField] private Image frame;
        [SerializeField] private Image frontImage;

        public void SetCard(PlayerCard card)
        {
            frontImage.sprite = RootController.Instance.CardSpriteLoadingController.GetCardHeadSprite(card.Properties.SpriteIdentifier);
            frame.sprite = cardRarityImages.GetFrameImage2D(card.Rarity);
        }
    }
}
