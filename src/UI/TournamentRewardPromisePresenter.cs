/*
 * Shows a single tournament reward by activating the visual root that matches its reward type. For
 * card packs it sets the small pack sprite by pack type. For cards it sets the frame by rarity and
 * the head sprite from the root controller's sprite loading controller. SetData only activates
 * roots and never deactivates the others, and reward types outside the four cases show nothing.
 */
using TCG.Controller;
using TCG.Model;
using System.Linq;
using TCG.Properties;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.UI
{
    /// <summary>
    /// A class for representing the tournament rewards as promises. The rewards are not given until
    /// the specific event has happened.
    /// </summary>
    public class TournamentRewardPromisePresenter : MonoBehaviour
    {
        /// <summary>
        /// The root GameObject containing the visual representation of the card pack
        /// </summary>
        [SerializeField, Header("Reward objects")]
        private GameObject cardPackRoot;

        /// <summary>
        /// The root GameObject containing the visual representation of the card
        /// </summary>
        [SerializeField]
        private GameObject cardRoot;

        /// <summary>
        /// The root GameObject containing the visual representation of the coins
        /// </summary>
        [SerializeField]
        private GameObject coinsRoot;

        /// <summary>
        /// The root GameObject containing the visual representation of the diamonds
        /// </summary>
        [SerializeField]
        private GameObject diamondsRoot;

        [SerializeField, Header("Reward contents")]
        private Image cardPackImage;

        [SerializeField]
        private Image cardFrameImage;

        [SerializeField]
        private Image cardFrontImage;

        [SerializeField, Header("Lookup values")]
        private CardPackImages cardPackImages;

        [SerializeField]
        private CardFrameImages cardRarityImages;

        /// <summary>
        /// Updates the presenter for the reward it will present.
        /// </summary>
        /// <param name="rewardPromise"> The promise that should be set up for</param>
        public void SetData(Reward rewardPromise)
        {
            switch (rewardPromise.RewardType)
            {
                    case RewardType.CardPack:
                    cardPackRoot.SetActive(true);

                    // The cast relies on the reward's concrete class matching RewardType; a
                    // mismatch throws an InvalidCastException.
                    CardPackReward reward = (CardPackReward)rewardPromise;
                    cardPackImage.sprite = cardPackImages.GetSmallSprite(reward.PackType);
                    break;

                    case RewardType.Card:
                    cardRoot.SetActive(true);

                    CardReward cardReward = (CardReward)rewardPromise;
                    CardProperties card = cardReward.Card;
                    cardFrameImage.sprite = cardRarityImages.GetFrameImage2D(card.Rarity);
                    // The head sprite is looked up by the card's sprite identifier through
                    // RootController.Instance, which must already exist.
                    cardFrontImage.sprite = RootController.Instance.CardSpriteLoadingController.GetCardHeadSprite(card.SpriteIdentifier);
                    break;

                    // Coins and diamonds show only their root object, with no amount set here.
                    case RewardType.Coins:
                    coinsRoot.SetActive(true);
                    break;

                    case RewardType.Diamonds:
                    diamondsRoot.SetActive(true);
                    break;
            }
        }
    }
}
