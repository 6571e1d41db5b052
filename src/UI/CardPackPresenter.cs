/*
 * Shows a card pack's small image for its type.
 */
using TCG.CardPacks;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.UI
{
    public class CardPackPresenter : MonoBehaviour
    {
        [SerializeField] private Image cardPackImage;
        [SerializeField] private CardPackImages cardPackImages;

        /// <summary>
        /// This gives callers the Image component itself, not just its sprite.
        /// </summary>
        public Image CardPackImage
        {
            get { return cardPackImage; }
        }

        public void SetData(CardPackType type)
        {
            // Only the sprite is swapped, using the small variant from cardPackImages; the image's
            // size is left as it is.
            cardPackImage.sprite = cardPackImages.GetSmallSprite(type);
        }
    }
}
