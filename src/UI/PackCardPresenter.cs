/*
 * Reveals one pack reward on a 3D card. SetData chooses between diamonds, coins and a card: it
 * switches the sparkle effects and the currency image, and schedules the reward sound after
 * RevealAnimationTime. For a card it also loads the full sprite and trait icons. For a new card, a
 * coroutine counts down _showNewCardDelayTimeLeft and then turns on the new-card effect.
 * SkipEnterAnimation shares that field, so it can shorten the countdown while it runs.
 * CoLeaveAndDestroy cancels the coroutine, fires the leave trigger and destroys the object once
 * the animator reports the leave state.
 */
using System.Collections;
using TCG.Audio;
using TCG.Battle;
using TCG.CardPacks;
using TCG.Controller;
using TCG.ExtensionMethods;
using TCG.Properties;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.UI
{
    public class PackCardPresenter : MonoBehaviour
    {
        /// <summary>
        /// Serves two purposes: the delay before each reward sound and the wait before the new-card
        /// effect appears.
        /// </summary>
        private const float RevealAnimationTime = 0.75f;
        /// <summary>
        /// After a skip, the new-card effect shows within this many seconds at most.
        /// </summary>
        private const float RevealSkipTransitionTime = 0.05f;

        [Header("Card")]
        [SerializeField] private Generic3DCardPresenter cardPresenter;
        [SerializeField] private TraitIconController traitIcons;

        [SerializeField] private Image currenciesImage;
        [SerializeField] private Texture2D currenciesFrontTexture;
        [SerializeField] private Sprite coinsTexture;
        [SerializeField] private Sprite diamondsTexture;

        [SerializeField, Header("Animation")] private Animator animator;
        [SerializeField] private GameObject coinSparkleEffect;
        [SerializeField] private GameObject diamondSparkleEffect;
        [SerializeField] private GameObject newCardEffect;

        /// <summary>
        /// Read by PlayNewCardEffect when it starts. That coroutine is started in the same call
        /// that sets this field, so the value is fixed per card.
        /// </summary>
        private bool _showNewCardEffect;
        /// <summary>
        /// Seconds left before the new-card effect appears. The coroutine counts it down, and
        /// SkipEnterAnimation may lower it.
        /// </summary>
        private float _showNewCardDelayTimeLeft;
        /// <summary>
        /// Kept so StopCoroutine can cancel the pending new-card effect. It stays null until a card
        /// reward has been set.
        /// </summary>
        private IEnumerator _showNewCardRoutine;

        private static readonly int EnterStateShortNameHash = Animator.StringToHash("enter");
        private static readonly int LeaveStateShortNameHash = Animator.StringToHash("leave");

        private static readonly int SkipTriggerHash = Animator.StringToHash("Skip");
        private static readonly int LeaveTriggerHash = Animator.StringToHash("Leave");

        private const float LeaveDelay = 0.4f;

        public Animator AnimationController => animator;

        public bool IsInEnteringState =>
            animator.IsInState(EnterStateShortNameHash, 0, true, -1f);

        public void SetData(CardPackEffect effect)
        {
            // This sound plays immediately. Each branch below queues a second sound, delayed by
            // RevealAnimationTime.
            AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.CardMoved);

            // Effect types other than diamonds, coins and card fall through every branch, so the
            // presenter is left unchanged apart from the sound above.
            if (effect.Type == EffectTypes.Diamonds)
            {
                cardPresenter.SetCurrency(currenciesFrontTexture);
                coinSparkleEffect.SetActive(false);
                diamondSparkleEffect.SetActive(true);
                // Currency branches hide the new-card effect and clear the flag, so no new-card
                // visuals remain from a previous card.
                newCardEffect.SetActive(false);
                _showNewCardEffect = false;
                currenciesImage.enabled = true;
                currenciesImage.sprite = diamondsTexture;
                AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.DiamondsAdded, RevealAnimationTime);
            }
            else if (effect.Type == EffectTypes.Coins)
            {
                cardPresenter.SetCurrency(currenciesFrontTexture);
                coinSparkleEffect.SetActive(true);
                diamondSparkleEffect.SetActive(false);
                newCardEffect.SetActive(false);
                _showNewCardEffect = false;
                currenciesImage.enabled = true;
                currenciesImage.sprite = coinsTexture;
                AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.CoinsAdded, RevealAnimationTime);
            }
            else if (effect.Type == EffectTypes.Card)
            {
                // Assumes every effect of type Card is a CardEffect, since this is a direct cast.
                var cardEffect = (CardEffect)effect;
                var card = RootController.Instance.Player.GetCardByName(cardEffect.Name);
                var properties = card.Properties;
                cardPresenter.SetCard(
                    properties,
                    RootController.Instance.CardSpriteLoadingController.GetCardFullSprite(properties.SpriteIdentifier).texture);
                traitIcons.Initialize(properties, card.Level);

                coinSparkleEffect.SetActive(false);
                diamondSparkleEffect.SetActive(false);
                newCardEffect.SetActive(false);

                // The flag is set before the coroutine starts, because PlayNewCardEffect reads it
                // on its first step.
                _showNewCardEffect = cardEffect.IsNew;
                // Started even when the card is not new. In that case it ends at once. The stored
                // enumerator lets CoLeaveAndDestroy cancel it.
                StartCoroutine(_showNewCardRoutine = PlayNewCardEffect());
                currenciesImage.enabled = false;
                AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.CardMoved, RevealAnimationTime);
            }
        }

        public void SkipEnterAnimation()
        {
            animator.SetTrigger(SkipTriggerHash);

            // Never lengthens the wait. For example, 0.6 s left becomes 0.05 s, while 0.02 s left
            // stays 0.02 s.
            _showNewCardDelayTimeLeft = Mathf.Min(_showNewCardDelayTimeLeft, RevealSkipTransitionTime);
        }

        public IEnumerator CoLeaveAndDestroy(bool immediately)
        {
            // Cancels the pending effect so it cannot switch on while the card is leaving.
            StopNewCardEffectRoutine();

            if (!immediately)
            {
                // With immediately false, the leave trigger fires only after LeaveDelay (0.4 s).
                yield return new WaitForSeconds(LeaveDelay);
            }

            animator.SetTrigger(LeaveTriggerHash);

            // Polls once per frame. The object is destroyed only after the leave-state check
            // passes.
            while (!animator.IsInState(LeaveStateShortNameHash, 0, true, 1f))
            {
                yield return null;
            }

            Destroy(gameObject);
            yield return null;
        }

        private IEnumerator PlayNewCardEffect()
        {
            if (!_showNewCardEffect)
            {
                yield break;
            }

            // The countdown is a field rather than a local so that SkipEnterAnimation can cut it
            // short during the loop.
            _showNewCardDelayTimeLeft = RevealAnimationTime;

            while (_showNewCardDelayTimeLeft > 0f)
            {
                _showNewCardDelayTimeLeft -= Time.deltaTime;

                yield return null;
            }

            newCardEffect.SetActive(true);
        }

        private void StopNewCardEffectRoutine()
        {
            // Null until a card reward starts the coroutine, so calling this for currency rewards
            // does nothing.
            if (_showNewCardRoutine != null)
            {
                StopCoroutine(_showNewCardRoutine);
            }
        }
    }
}
