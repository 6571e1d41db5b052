/*
 * Runs a step-by-step lesson on the card collection screen in which the player upgrades one chosen
 * card. Starting the lesson grabs the collection view, listens for it closing, and moves a step
 * counter through the Step enum. Most steps show text and wait for a click. The upgrade step
 * instead scrolls to the chosen card, points at it, and hooks the card info, upgrade and
 * collection views and the card's level change. The first level change marks the lesson finished;
 * returning to the collection afterwards releases the screen and runs the closing steps, and
 * ending the lesson undoes every hook and lock.
 */
using System;
using Invoker;
using UnityEngine;
using IXBERO;
using IXBERO.Localization;
using IXBERO.UI;
using TCG.Controller;
using TCG.Model;
using TCG.Track;
using TCG.UI;

namespace TCG.Tutorial
{
    public class UpgradeCardsTutorial : TutorialBase
    {
        /// <summary>
        /// Steps run in declaration order because GoToNextStep adds one to the current value.
        /// TutorialEntry has no case and only serves as the starting point, so inserting or
        /// reordering members changes the lesson flow.
        /// </summary>
        private enum Step
        {
            TutorialEntry,
            TellPlayerCardsCanBeUpgraded,
            UpgradeCard,
            TellPlayerUpgradesIncreaseAttackAndHealth,
            TellPlayerUpgradesCostCoins,
            TellPlayerUpgradesGiveXP,
            TutorialExit,
        }

        /// <summary>
        /// A battle-deck card gets the pointer below it turned 90 degrees, any other card gets it
        /// above turned 270 degrees, and the upgrade button gets its own offset and a 310-degree
        /// turn.
        /// </summary>
        private static readonly Vector2 CardPointerOffsetAbove = new Vector2(0.5f, 0f);
        private static readonly Vector2 CardPointerOffsetBelow = new Vector2(0.5f, -1f);
        private static readonly Vector2 UpgradeButtonPointerOffset = new Vector2(-0.2f, 0.6f);
        private const float CardPointerRotationAbove = 270.0f;
        private const float CardPointerRotationBelow = 90.0f;
        private const float UpgradeButtonPointerRotation = 310.0f;

        /// <summary>
        /// Current lesson step; SetVariables resets it to TutorialEntry.
        /// </summary>
        private Step _step;
        /// <summary>
        /// Set on the first level change of the chosen card. It decides whether returning to the
        /// collection advances the lesson or repeats the instruction.
        /// </summary>
        private bool _didUpgrade;
        /// <summary>
        /// Lets OnCardInfoShowing place the upgrade-button pointer only once per visit to the info
        /// view. It is cleared when the collection shows again without an upgrade.
        /// </summary>
        private bool _isInInfoView;
        private CardCollectionViewController _deckView;
        private PlayerCard _cardToUpgrade;
        /// <summary>
        /// Whether the chosen card is in the active battle deck. It picks scrolling to the deck or
        /// to the card, where the pointer goes, and where the instruction text appears.
        /// </summary>
        private bool _isInBattleDeck;
        
        public UpgradeCardsTutorial(TutorialController controller) : base(controller)
        {
        }
        
        // Overrides

        public override void OnTutorialStarted()
        {
            base.OnTutorialStarted();
            
            MonoBehaviourSingleton<Tracking>.Instance.TrackEvent(EventIDs.TutorialUpgradeStart);
            // Variables must be set before handlers are registered, because registration uses the
            // fetched collection view. GoToNextStep then moves from TutorialEntry to the first
            // real step.
            SetVariables();
            RegisterEventHandlers();
            GoToNextStep();
        }

        public override void OnTutorialEnded()
        {
            // Releases the scroll, button and interaction locks and the step hooks first, because
            // removing the hidden handler and clearing the view reference both depend on
            // _deckView.
            StopControllingScrollView();
            UnregisterEventHandlers();
            UnsetVariables();
            base.OnTutorialEnded();
        }
        
        // Helpers

        private void SetVariables()
        {
            _step = Step.TutorialEntry;
            _didUpgrade = false;
            _deckView = NavigationController.Instance.GetViewOfType<CardCollectionViewController>();
        }

        private void UnsetVariables()
        {
            _deckView = null;
        }

        private void RegisterEventHandlers()
        {
            _deckView.OnHiddenEvent += OnDeckViewHidden;
        }

        private void UnregisterEventHandlers()
        {
            _deckView.OnHiddenEvent -= OnDeckViewHidden;
        }

        private void GoToNextStep()
        {
            // Example: from TellPlayerCardsCanBeUpgraded (1) this goes to UpgradeCard (2).
            GoToStep(_step + 1);
        }

        private void GoToStep(Step nextStep)
        {
            _step = nextStep;
            switch (_step)
            {
                case Step.TellPlayerCardsCanBeUpgraded:
                    // Clears any card selection so a click anywhere on the screen can advance the
                    // step.
                    _deckView.DeselectCard();
                    EnableScreenClick();
                    ShowCenterText(Localization.Key("tutorial_coins_upgrade"));
                    RunOnClick(GoToNextStep);
                    break;
                case Step.UpgradeCard:
                    _cardToUpgrade = ChooseCardToUpgrade();
                    // With no upgradable card the lesson cannot run, so it ends at once and none
                    // of the upgrade-step hooks are added.
                    if (_cardToUpgrade == null)
                    {
                        SetVariables();
                        EndTutorial(true, true);
                        Debug.LogWarning("Ending UpgradeCardsTutorial prematurely because I couldn't find a card to upgrade.");
                        break;
                    }
                    _isInBattleDeck = RootController.Instance.Player.ActiveBattleDeck.Contains(_cardToUpgrade);
                    ShowUpgradeInstruction();
                    ScrollToCardToUpgrade();
                    {
                        // These hooks stay in place across the info, upgrade and collection views
                        // until StopControllingScrollView removes them. This lets the lesson react
                        // each time the player moves between those views.
                        CardInfoViewController cardInfoView = NavigationController.Instance.GetViewOfType<CardInfoViewController>();
                        cardInfoView.OnShowingEvent += OnCardInfoShowing;
                        CardUpgradeView cardUpgradeView = NavigationController.Instance.GetViewOfType<CardUpgradeView>();
                        cardUpgradeView.OnShowingEvent += OnUpgradeViewShowing;
                        CardCollectionViewController cardCollectionView =
                            NavigationController.Instance.GetViewOfType<CardCollectionViewController>();
                        cardCollectionView.OnShowingEvent += OnCardCollectionShowing;
                        _cardToUpgrade.LevelChangedEvent += OnCardUpgraded;
                    }
                    break;
                case Step.TellPlayerUpgradesIncreaseAttackAndHealth:
                    ShowCenterText(Localization.Key("tutorial_upgrade_increased_stats"), false, false);
                    // The pointer returns to the upgraded card while its raised stats are
                    // explained.
                    PointAtCard();
                    RunOnClick(GoToNextStep);
                    break;
                case Step.TellPlayerUpgradesCostCoins:
                    HidePointers();
                    ShowCenterText(Localization.Key("tutorial_upgrade_cost_coins"), false, false);
                    RunOnClick(GoToNextStep);
                    break;
                case Step.TellPlayerUpgradesGiveXP:
                    ShowCenterText(Localization.Key("tutorial_upgrade_xp"), false, false);
                    RunOnClick(GoToNextStep);
                    break;
                case Step.TutorialExit:
                    EndTutorial(true, true);
                    break;
            }
        }

        private void OnDeckViewHidden(ViewController viewController)
        {
            // Leaving the collection ends the lesson without completion. The one exception is when
            // the card info view is opening, since that is part of the upgrade path.
            if (!(NavigationController.Instance.CurrentView is CardInfoViewController))
            {
                EndTutorial(false, false);
            }
        }

        private void OnScrollFinished()
        {
            // Unsubscribes itself so that later scrolls do not re-point the card or lock the
            // screen again.
            _deckView.ScrollToPosition.ScrollAnimationFinishedEvent -= OnScrollFinished;
            PointAtCard();
            DisableScreenClick();
            // Only the chosen card passes the first predicate, so taps on other cards are blocked
            // while the pointer is shown.
            _deckView.SetInteractionAllowedPredicate(x => (x == _cardToUpgrade), x => true, x => false);
        }

        private void OnCardInfoShowing(ViewController cardInfoView)
        {
            if (!_isInInfoView)
            {
                HidePointers();
                HideTexts(false);
                // Waits one frame, then finds the upgrade button and points at it with the
                // apply-upgrade text.
                Presenter.StartCoroutine(Invoker.ActionRoutine.InvokeActionNextFrame(() =>
                {
                    RectTransform rectTransform = NavigationController.Instance.GetViewOfType<CardInfoViewController>().UpgradeButton.GetComponent<RectTransform>();
                    PointAt(rectTransform, UpgradeButtonPointerOffset, UpgradeButtonPointerRotation);
                    ShowCenterText(Localization.Key("tutorial_upgrade_apply_upgrade"), false, false);
                }));
                _isInInfoView = true;
            }
        }

        private void OnCardUpgraded(PlayerCard card, int @from, int to)
        {
            // The card can level up again while the hook remains, but tracking and marking the
            // lesson finished happen only on the first change.
            if (!_didUpgrade)
            {
                MonoBehaviourSingleton<Tracking>.Instance.TrackEvent(EventIDs.TutorialUpgradeDone);
                _didUpgrade = true;
                Controller.MarkCurrentTutorialAsFinished();
            }
            HidePointers();
            HideTexts(true);
        }

        private void OnCardCollectionShowing(ViewController cardCollectionView)
        {
            // After an upgrade, the screen is released and the lesson moves on to the stat
            // explanation. Without one, the player came back without upgrading, so the card is
            // pointed at again and the next info visit places the button pointer again.
            if (_didUpgrade)
            {
                StopControllingScrollView();
                EnableScreenClick();
                GoToNextStep();
            }
            else
            {
                _isInInfoView = false;
                PointAtCard();
                ShowUpgradeInstruction();
            }
        }

        private void OnUpgradeViewShowing(ViewController cardUpgradeView)
        {
            HidePointers();
            HideTexts(true);
        }

        /// <summary>
        /// Picks the upgradable card with the highest DamagePerSecond. The strict comparison keeps
        /// the earliest card on ties: with values 10, 25, 25, index 1 wins. An empty list leaves
        /// the index at -1, and the method returns null.
        /// </summary>
        private PlayerCard ChooseCardToUpgrade()
        {
            var upgradableCards = RootController.Instance.Player.GetUpgradableCards();
            float maxDps = float.MinValue;
            int chosenIndex = -1;
            for (int i = 0, count = upgradableCards.Count; i < count; i++)
            {
                PlayerCard card = upgradableCards[i];
                if (maxDps < card.DamagePerSecond)
                {
                    maxDps = card.DamagePerSecond;
                    chosenIndex = i;
                }
            }
            return (chosenIndex == -1) ? null : upgradableCards[chosenIndex];
        }
        
        private void ScrollToCardToUpgrade()
        {
            // Screen clicks stay enabled while the scroll animation runs. OnScrollFinished turns
            // them off and points at the card once scrolling ends.
            EnableScreenClick();
            _deckView.ScrollToPosition.ScrollAnimationFinishedEvent += OnScrollFinished;
            if (_isInBattleDeck)
            {
                // A card in the battle deck is reached by scrolling to the deck itself rather than
                // to the card.
                _deckView.ScrollToDeck();
            }
            else
            {
                _deckView.ScrollToCard(_cardToUpgrade);
            }
        }

        private void PointAtCard()
        {
            RectTransform cardRectTransform = _deckView.GetCardSize(_cardToUpgrade);
            if (_isInBattleDeck)
            {
                PointAt(cardRectTransform, CardPointerOffsetBelow, CardPointerRotationBelow);
            }
            else
            {
                PointAt(cardRectTransform, CardPointerOffsetAbove, CardPointerRotationAbove);
            }
            // Scrolling, sort buttons and deck selection are locked so the card stays where the
            // pointer shows it. StopControllingScrollView turns all three back on.
            _deckView.ScrollRect.enabled = false;

            _deckView.SortOrderController.SetButtonsEnabled(false);
            _deckView.DeckSelectionController.SetButtonsEnabled(false);
        }

        private void StopControllingScrollView()
        {
            _deckView.ScrollToPosition.ScrollAnimationFinishedEvent -= OnScrollFinished;
            CardInfoViewController cardInfoView = NavigationController.Instance.GetViewOfType<CardInfoViewController>();
            cardInfoView.OnShowingEvent -= OnCardInfoShowing;
            CardUpgradeView cardUpgradeView = NavigationController.Instance.GetViewOfType<CardUpgradeView>();
            cardUpgradeView.OnShowingEvent -= OnUpgradeViewShowing;
            CardCollectionViewController cardCollectionView = NavigationController.Instance.GetViewOfType<CardCollectionViewController>();
            cardCollectionView.OnShowingEvent -= OnCardCollectionShowing;
            // _cardToUpgrade can be null when no upgradable card was found, and in that case no
            // level handler was added.
            if (_cardToUpgrade != null)
            {
                _cardToUpgrade.LevelChangedEvent -= OnCardUpgraded;
            }
            _deckView.ScrollRect.enabled = true;
            _deckView.SortOrderController.SetButtonsEnabled(true);
            _deckView.DeckSelectionController.SetButtonsEnabled(true);
            _deckView.SetInteractionAllowedPredicate(null, null, null);
        }

        private void ShowUpgradeInstruction()
        {
            Localization.RawString letsGo = Localization.Key("tutorial_upgrade_lets_go");
            // Battle-deck cards get the text at the named belowDeck position; other cards get it
            // centred.
            if (_isInBattleDeck)
            {
                ShowTextBelowDeck(letsGo);
            }
            else
            {
                ShowCenterText(letsGo, false, false);
            }
        }
        
        private void ShowTextBelowDeck(Localization.RawString key)
        {
            ShowText(key, "belowDeck", false, false);
        }
    }
}
