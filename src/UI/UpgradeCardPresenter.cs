/*
 * Shows a card at a given level on a 3D card. It sets the full sprite, the trait icons, and level,
 * attack and health texts computed from the card properties for that level. The card-moved sound
 * plays at once and again after RevealAnimationTime.
 */
using IXBERO.Localization;
using TCG.Audio;
using TCG.Battle;
using TCG.Controller;
using TCG.Properties;
using TCG.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.UI
{
    public class UpgradeCardPresenter : MonoBehaviour
    {
        private const float RevealAnimationTime = 0.75f;

        [SerializeField] private Generic3DCardPresenter cardPresenter;
        [SerializeField] private TraitIconController traitIcons;

        [SerializeField, Space(8f)]
        private TextMeshProUGUI levelText;
        [SerializeField] private TextMeshProUGUI attackText;
        [SerializeField] private TextMeshProUGUI healthText;

        public void SetData(CardProperties properties, int level)
        {
            AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.CardMoved);

            var property = properties;
            cardPresenter.SetCard(
                property,
                RootController.Instance.CardSpriteLoadingController.GetCardFullSprite(property.SpriteIdentifier).texture);
            traitIcons.Initialize(property, level);

            TextLocalizer.SetOriginalText(levelText, Localization.Integer(level));
            // Attack and health are derived from the level argument, not from any stored player
            // card.
            TextLocalizer.SetOriginalText(attackText, Localization.Integer(properties.GetAttackAtLevel(level)));
            TextLocalizer.SetOriginalText(healthText, Localization.Integer(properties.GetHealthAtLevel(level)));

            AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.CardMoved, RevealAnimationTime);
        }
    }
}
