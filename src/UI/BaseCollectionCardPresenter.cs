/*
 * Base presenter for one card slot in the collection. SetCard fills the head sprite, rarity frame,
 * traits, stats, level and progress bar, and subscribes the bar to the card's
 * ProgressChangedEvent. SetAvailable then chooses between the owned, findable and locked looks,
 * and decides which click sound plays. Clicks on the card and on its info and use buttons are
 * forwarded to the parentView given by Init, so Init must run first. The subscription is removed
 * before the card is replaced and when the object is destroyed.
 */
using IXBERO.Localization;
using TCG.Audio;
using TCG.Battle;
using TCG.Controller;
using TCG.Effects;
using TCG.ExtensionMethods;
using TCG.Model;
using TCG.Properties;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.UI
{
    public abstract class BaseCollectionCardPresenter : MonoBehaviour
    {
        [SerializeField, Header("Components")] protected Material availableMaterial;
        [SerializeField] protected Material unavailableMaterial;

        [SerializeField] protected Image frame;
        [SerializeField] private CardFrameImages cardRarityImages;
        [SerializeField] protected Image frontImage;
        [SerializeField] protected GameObject lockOverlay;
        [SerializeField] private GameObject selectedUnderlay;
        [SerializeField] private Button cardButton;
        [SerializeField] private GameObject useButton;
        [SerializeField] private GameObject infoButton;
        [SerializeField] private WiggleElement wiggler;

        [SerializeField, Header("Card properties")]
        protected CardProgressBar progressBar;

        [SerializeField] private TextMeshProUGUI energyPropertyLabel;
        [SerializeField] protected GameObject energyPropertyLabelRoot;
        [SerializeField] private TextMeshProUGUI damagePropertyLabel;
        [SerializeField] protected GameObject damageIconGameObject;
        [SerializeField] private TextMeshProUGUI healthPropertyLabel;
        [SerializeField] private TextMeshProUGUI dpsPropertyLabel;
        [SerializeField] protected GameObject dpsIconGameObject;
        [SerializeField] protected GameObject healthDamagePropertiesLabelRoot;
        [SerializeField] private TextMeshProUGUI levelLabel;
        [SerializeField] protected GameObject levelLabelRoot;

        [SerializeField] protected TraitIconController _traitIconController;

        /// <summary>
        /// Null until SetCard runs. Several helpers check for that before reading it.
        /// </summary>
        public PlayerCard Card { get; protected set; }
        
        protected BaseCardCollectionViewController parentView;
        protected bool canBeClicked;
        /// <summary>
        /// Set only by SetAvailable. Until then ShouldShowProgress returns false, and the bar stays
        /// hidden.
        /// </summary>
        protected bool playerOwnsCard;

        public Button CardClickHandler => cardButton;

        public bool PlayerOwnsCard => playerOwnsCard;

        public void Init(BaseCardCollectionViewController parentView)
        {
            this.parentView = parentView;
        }

        public virtual void SetCard(PlayerCard card)
        {
            // Unsubscribes from the previous card first, so its progress events no longer reach
            // this bar.
            UnSubscribe();
            Card = card;

            // The bar first applies its own visibility rule here. SetProperties below reapplies it
            // with ShouldShowProgress, which also requires ownership.
            progressBar.SetCard(card);
            frontImage.sprite =
                RootController.Instance.CardSpriteLoadingController.GetCardHeadSprite(card.Properties.SpriteIdentifier);
            frame.sprite = cardRarityImages.GetFrameImage2D(card.Rarity);

            SetTraits();
            SetProperties();

            // Paired with UnSubscribe, which removes this same handler.
            Card.ProgressChangedEvent += progressBar.SetProgressBar;
        }

        private void OnDestroy()
        {
            UnSubscribe();
        }

        protected virtual void UnSubscribe()
        {
            if (Card != null)
            {
                Card.ProgressChangedEvent -= progressBar.SetProgressBar;
            }
        }

        public void ToggleWiggle(bool enable)
        {
            wiggler.enabled = enable;
        }

        public void ToggleDpsIcon(bool enable)
        {
            dpsIconGameObject.SetActive(enable);
            damageIconGameObject.SetActive(!enable);
        }

        public void SetAvailable(bool found, bool canBeFound, bool canBeFoundInNextTerritory)
        {
            playerOwnsCard = found;

            // For example, with found and canBeFound false but canBeFoundInNextTerritory true, the
            // image is shown with the unavailable material, the rarity frame and the lock overlay.
            frontImage.enabled = Card != null && (found || canBeFound || canBeFoundInNextTerritory);
            frontImage.material = found ? availableMaterial : unavailableMaterial;
            // Must follow the image toggle, since the frame shows the front or back image
            // depending on whether the image is enabled.
            frame.sprite = GetFrameImage(frontImage.enabled);
            levelLabelRoot.SetActive(found);
            energyPropertyLabelRoot.SetActive(found);
            healthDamagePropertiesLabelRoot.SetActive(found);
            // The lock overlay appears only for cards that are not owned, not findable now, but
            // findable in the next territory.
            lockOverlay.SetActive(!canBeFound && !found && canBeFoundInNextTerritory);

            _traitIconController.gameObject.SetActive(found);

            // Runs after playerOwnsCard is set, because ShouldShowProgress reads it.
            progressBar.SetProgressBar(ShouldShowProgress());

            // Only chooses the click sound. OnCardClicked forwards the click either way.
            canBeClicked = found;

            if (found)
            {
                // Only owned cards get their level label refreshed here.
                SetLevelLabel();
            }
        }

        public virtual void OpenMenu(bool useButtonOn, bool infoButtonOn)
        {
            useButton.SetActive(useButtonOn);
            infoButton.SetActive(infoButtonOn);
            
            // The bar stays hidden while the menu is open. CloseMenu restores it by the usual
            // rule.
            progressBar.SetProgressBar(false);
            
            SetSelected(true);
        }

        public virtual void CloseMenu()
        {
            useButton.SetActive(false);
            infoButton.SetActive(false);
            progressBar.SetProgressBar(ShouldShowProgress());
            SetSelected(false);
        }

        public void SetSelected(bool selected)
        {
            selectedUnderlay.SetActive(selected);
        }

        public void OnCardClicked()
        {
            // parentView comes from Init and is used here without a null check.
            parentView.CardClicked(this);
            if (canBeClicked)
            {
                AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.ButtonClick);
            }
            else
            {
                AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.ClickNotAllowed);
            }
        }

        public void OnInfoClicked()
        {
            parentView.OpenCardPopup(this);
        }

        public void OnUseClicked()
        {
            parentView.CardUseClicked(this);
        }

        public void OnUseAnimationFinish()
        {
            parentView.TurnOffPreview();
            parentView.UpdatePresentersAfterSwitch();
        }

        protected Sprite GetFrameImage(bool frontImageEnabled)
        {
            // A slot without a card always shows the common back frame.
            if (Card == null)
            {
                return cardRarityImages.commonBackFrame2D;
            }

            return frontImageEnabled
                ? cardRarityImages.GetFrameImage2D(Card.Rarity)
                : cardRarityImages.GetBackImage2D(Card.Rarity);
        }

        protected bool ShouldShowProgress()
        {
            // An owned card at max level shows no bar.
            return Card != null && playerOwnsCard && !Card.ReachedMaxLevel;
        }

        protected void SetTraits()
        {
            _traitIconController.Initialize(Card.Properties, Card.Level);
        }

        protected virtual void SetProperties()
        {
            SetPropertyValues();

            SetLevelLabel();

            progressBar.SetProgressBar(ShouldShowProgress());
        }

        protected void SetLevelLabel()
        {
            levelLabel.SetOriginalText(Localization.Integer(Card.Level));
        }

        private void SetPropertyValues()
        {
            energyPropertyLabel.SetOriginalText(Localization.Integer(Card.EnergyCost));
            damagePropertyLabel.SetOriginalText(Localization.Integer(Card.Attack));
            healthPropertyLabel.SetOriginalText(Localization.Integer(Card.Health));
            // DPS is shown with one decimal place, while the other stats are integers.
            dpsPropertyLabel.SetOriginalText(Localization.Float(Card.DamagePerSecond, 1));
        }
    }
}
