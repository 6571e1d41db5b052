/*
 * Victory screen for even tiers. It shows one card presenter per effect of the controller's even
 * pack, with a reroll paid in diamonds. Init builds the presenters. Reroll asks the controller for
 * a new reward and runs a coroutine that hides, adds and shows cards. Continue collects the
 * reward, then the base opens the used-cards popup. _cardPresenters is kept index-aligned with the
 * pack's effects.
 */
using System.Collections;
using System.Collections.Generic;
using TCG.CardPacks;
using TCG.Controller;
using TCG.ExtensionMethods;
using TCG.Model;
using TCG.Properties;
using TCG.Track;
using TCG.UI;
using IXBERO.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.EndOfBattle
{
    public class EnduranceVictoryScreenEvenPresenter : EnduranceVictoryScreenBasePresenter
    {
        private const string RevealTrigger = "Reveal";
        private const string HideTrigger = "Hide";
        private const string ShowTrigger = "Show";
        /// <summary>
        /// Waits in seconds used by the reroll coroutine between its hide, reveal and show steps.
        /// </summary>
        private const float RevealTime = 0.25f;
        private const float HideTime = 0.5f;
        private const float ShowTime = 0.5f;

        [SerializeField] private Button rerollButton;
        [SerializeField] private TextMeshProUGUI rerollCostText;

        [Header("Card data")]
        [SerializeField] private EnduranceVictoryRewardCardPresenter cardPresenterPrefab;
        [SerializeField] private Transform cardPresenterParent;

        private readonly List<EnduranceVictoryRewardCardPresenter> _cardPresenters = new List<EnduranceVictoryRewardCardPresenter>();
        /// <summary>
        /// A fresh properties instance owned by this screen; the reroll cost is read from it.
        /// </summary>
        private readonly EnduranceModeProperties _properties = new EnduranceModeProperties();
        
        private EnduranceController EnduranceController => RootController.Instance.EnduranceController;
        private Player Player => RootController.Instance.Player;

        public override void Init(EndOfBattlePresenter presenter)
        {
            base.Init(presenter);

            ProfileBarPresenter.Instance.SlideIn();
            SetRerollButton();
            ShowCardPackRewardContent(EnduranceController.EvenPackReward);
        }

        public void OnRerollClicked()
        {
            // This repeats the button's affordability check and returns before anything is tracked
            // or rerolled.
            if (Player.Diamonds < _properties.RerollCostDiamonds)
            {
                return;
            }

            // The event is recorded before RerollReward, so it carries the difficulty and tier at
            // the moment of the click.
            Tracking.Instance.TrackEvent(new EventBuilder(EventIDs.EnduranceRewardRerolled).FormatAction(EnduranceController.CurrentDifficulty, EnduranceController.CurrentTierNumber));
            EnduranceController.RerollReward();
            // The coroutine reads EvenPackReward after RerollReward has run.
            StartCoroutine(ShowRerolledCardPackRewardContent(EnduranceController.EvenPackReward));
        }

        public void OnReveal()
        {
            for (int index = 0, count = _cardPresenters.Count; index < count; index++)
            {
                // Sends Reveal to every presenter currently in the list.
                _cardPresenters[index].SetTrigger(RevealTrigger);
            }
        }
        
        public void OnSkipClicked()
        {
            animator.SetBool(SkipTrigger, true);
        }

        public override void OnContinueButtonClicked()
        {
            // The reward is collected before the base hides this screen and opens the used-cards
            // popup.
            EnduranceController.CollectEvenPackReward();
            base.OnContinueButtonClicked();
        }
        
        private void SetRerollButton()
        {
            int rerollCost = _properties.RerollCostDiamonds;
            rerollCostText.SetOriginalText(Localization.Integer(rerollCost));
            // The button is enabled only when the player can pay. It is checked again at the end
            // of each reroll coroutine.
            rerollButton.interactable = Player.Diamonds >= rerollCost;
        }

        private IEnumerator ShowRerolledCardPackRewardContent(CardPack pack)
        {
            // Example for 3 cards rerolled into 5: set hidden-side cards 0 to 2, hide 0 to 2, wait
            // 0.5 s, create 3 and 4 with Reveal, wait 0.25 s, show all 5, wait 0.5 s, then
            // re-enable the button.
            int currentCount = _cardPresenters.Count;
            int newCount = pack.Effects.Length;
            bool hasMoreCards = newCount > currentCount;
            // Disabling the button for the whole coroutine keeps a second reroll from starting
            // until SetRerollButton runs at the end.
            rerollButton.interactable = false;

            // Something gone terribly wrong.
            if (newCount < currentCount)
            {
                Debug.LogErrorFormat("[Endurance] A pack with fewer rewards was rerolled into ({0} vs {1}, new type: {2}", newCount, currentCount, pack.Properties.PackType);
            }

            // Update the revealed cards, so the backside will show the correct card.
            for (int index = 0; index < newCount; index++)
            {
                CardPackEffect current = pack.Effects[index];
                if (_cardPresenters.Count > index && current.Type == EffectTypes.Card)
                {
                    // The hidden side is updated before hiding, so the cards flip over to the new
                    // reward.
                    _cardPresenters[index].SetCardToShowOnHidden((CardEffect) current);
                }
            }

            // Hide the current cards...
            for (int index = 0; index < currentCount; index++)
            {
                _cardPresenters[index].SetTrigger(HideTrigger);
            }

            // ...until done hiding.
            yield return new WaitForSeconds(HideTime);

            // Existing presenters are reused; new ones are created only for indices past the old
            // count.
            for (int index = currentCount; index < newCount; index++)
            {
                EnduranceVictoryRewardCardPresenter presenter = InstantiatePresenter(pack.Effects[index]);
                if (presenter != null)
                {
                    presenter.SetTrigger(RevealTrigger);
                }
            }

            if (hasMoreCards)
            {
                // The extra wait happens only when cards were added, giving them time to reveal.
                yield return new WaitForSeconds(RevealTime);
            }

            // Find all card presenters and reveal them.
            for (int index = 0; index < newCount; index++)
            {
                CardPackEffect current = pack.Effects[index];
                if (_cardPresenters.Count > index && current.Type == EffectTypes.Card)
                {
                    // The pending Hide trigger is cleared before Show is set.
                    _cardPresenters[index].ResetTrigger(HideTrigger);
                    _cardPresenters[index].SetTrigger(ShowTrigger);
                }
            }

            // Avoid rerolling more than once during this time
            yield return new WaitForSeconds(ShowTime);
            SetRerollButton();
        }

        private void ShowCardPackRewardContent(CardPack pack)
        {
            // Clearing both the children and the list restarts indices at 0, matching the pack's
            // effects.
            cardPresenterParent.transform.DestroyChildren();
            _cardPresenters.Clear();
            for (int index = 0, count = pack.Effects.Length; index < count; index++)
            {
                var presenter = InstantiatePresenter(pack.Effects[index]);
                presenter.SetTrigger(ShowTrigger);
            }
        }

        private EnduranceVictoryRewardCardPresenter InstantiatePresenter(CardPackEffect effect)
        {
            // Only card effects get a presenter. Anything else is logged, returns null and is not
            // added to the list.
            if (effect.Type == EffectTypes.Card)
            {
                var presenter = Instantiate(cardPresenterPrefab);
                presenter.transform.SetParent(cardPresenterParent, false);
                presenter.SetData((CardEffect)effect);
                _cardPresenters.Add(presenter);
                return presenter;
            }

            Debug.LogErrorFormat("A CardPackEffect of type {0} was encountered in the EnduranceVictoryScreenEvenPresenter! This should not happen!", effect.Type);
            return null;
        }
    }
}
