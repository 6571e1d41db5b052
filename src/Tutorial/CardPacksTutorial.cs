/*
 * Walks the player through unlocking, speeding up and opening one card pack in a campaign-view
 * slot. Start picks the slot, registers handlers and force-quits if no slot qualifies. Steps
 * advance through the Step enum in order, either on a screen click or when a flag set by a
 * GoToNextStepWhen method is consumed by an event handler: unlock started, campaign view hidden
 * while the card pack view opens, or campaign view shown again. The unlock alert temporarily hides
 * the pointer and text, and the text saved in _textHiddenByAlert is restored when the alert
 * closes. Leaving the campaign view for any other view, or unloading the scene, ends the tutorial
 * unfinished.
 */
using IXBERO.AlertSystem;
using IXBERO.Localization;
using IXBERO.UI;
using TCG.CardPacks;
using TCG.Controller;
using TCG.ExtensionMethods;
using TCG.Model;
using TCG.SceneLoading;
using TCG.Track;
using TCG.UI;

namespace TCG.Tutorial
{
    /// <summary>
    /// Tutorial for unlocking a fast card pack that is given after level 1.
    /// Class name not followed from programming standards because of backward compatibility.
    /// </summary>
    public class CardPacksTutorial : TutorialBase
    {
        /// <summary>
        /// Defines the steps of the tutorial.
        /// </summary>
        private enum Step
        {
            /// <summary>
            /// TutorialEntry has no case in GoToStep. It is only the starting value, so the first
            /// GoToNextStep goes to ShowCardPackInSlot. Declaration order is the run order, because
            /// GoToNextStep adds one.
            /// </summary>
            TutorialEntry,
            ShowCardPackInSlot,
            ExplainOpeningCardPacksTakesTime,
            WaitForPlayerToStartUnlocking,
            TellPlayerToSpeedUpCardPack,
            OpenCardPack,
            TellDiamandsCanBeBoughtInTheShop,
            TellPlayerToViewNewCards,
            TutorialExit
        }

        /// <summary>
        /// The controller for the root of the card pack package.
        /// </summary>
        CardPackRootController _cardPackController;

        /// <summary>
        /// The navigation controller.
        /// </summary>
        NavigationController _navigationController;

        /// <summary>
        /// The campaign view.
        /// </summary>
        CampaignViewController _campaignView;

        /// <summary>
        /// The current step.
        /// </summary>
        Step _step;

        /// <summary>
        /// The slot being used by the tutorial.
        /// </summary>
        int _usedCardPackSlot;

        /// <summary>
        /// Whether the card pack view is in the process of showing.
        /// </summary>
        bool _cardPackViewIsOpening;

        /// <summary>
        /// Whether the next step should be started as soon as a card pack starts unlocking.
        /// </summary>
        bool _nextStepWhenStartUnlocking;

        /// <summary>
        /// Whether the next step should be started as soon as a card pack starts opening.
        /// </summary>
        bool _nextStepWhenStartOpening;

        /// <summary>
        /// Whether the next step should be started as soon as the card pack is done opening.
        /// </summary>
        bool _nextStepWhenDoneOpening;

        /// <summary>
        /// The text that would be shown after the player unlocked a card pack instead of the unlock alert.
        /// </summary>
        Localization.RawString _textHiddenByAlert;
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="controller">The tutorial controller.</param>
        public CardPacksTutorial(TutorialController controller): base(controller)
        {

        }

        public override void OnTutorialStarted()
        {
            base.OnTutorialStarted();

            // Make sure the card pack which is started first will be the card pack used for the tutorial:
            SetVariables();
            // SetVariables must come first, because the registration reads the controllers and the
            // campaign view it caches.
            RegisterEventHandlers();

            // A value of -1 means no slots are occupied, and -2 means no pack is affordable to
            // speed up. In both cases the tutorial ends without being marked as finished.
            if (_usedCardPackSlot < 0)
            {
                if (_usedCardPackSlot == -1)
                {
                    UnityEngine.Debug.LogWarning(GetType().Name + " was started when all card pack slots are empty. Force quitting this tutorial.");
                }
                else if (_usedCardPackSlot == -2)
                {
                    UnityEngine.Debug.Log(GetType().Name + " was started, but all card pack promises are too expensive to speed up. Force quitting this tutorial.");
                }
                else
                {
                    UnityEngine.Debug.LogWarning(GetType().Name + " was started, but something went wrong. Force quitting this tutorial.");
                }
                EndTutorial(markAsFinished: false, animateOut: true);
                return;
            }

            MonoBehaviourSingleton<Tracking>.Instance.TrackEvent(EventIDs.TutorialCardpackStart);
            GoToNextStep();
        }
        
        public override void OnTutorialEnded()
        {
            // Handlers are removed before the references are cleared, because unregistering reads
            // those references.
            UnregisterEventHandlers();
            UnsetVariables();
            
            base.OnTutorialEnded();
        }

        void SetVariables()
        {
            _step = Step.TutorialEntry;
            _cardPackController = RootController.Instance.CardPackController;
            _navigationController = UIBehaviourSingleton<NavigationController>.Instance;
            _campaignView = _navigationController.GetViewOfType<CampaignViewController>();
            // The slot is reset to -1 first, so SetUsedCardPackSlot sees a change for any found
            // slot. A result of -1 leaves it unchanged. With pointAtNewSlot left false, only
            // pointers and highlights are cleared at this point.
            _usedCardPackSlot = -1;
            _cardPackViewIsOpening = false;
            _nextStepWhenStartUnlocking = false;
            _nextStepWhenStartOpening = false;
            _nextStepWhenDoneOpening = false;
            SetUsedCardPackSlot(FindUsedCardPackSlotNumber());
        }

        void UnsetVariables()
        {
            _campaignView = null;
            _cardPackController = null;
            _navigationController = null;
        }

        void RegisterEventHandlers()
        {
            // These are assuming the tutorial views/alerts are the same throughout the tutorial:
            Loader.UnloadingSceneEvent += OnUnloadingScene;
            // Both campaign-view handlers rely on _campaignView being found. The view is assumed
            // to stay the same object for the whole tutorial.
            _campaignView.OnHiddenEvent += OnHiddenCampaignView;
            _campaignView.OnShowingEvent += OnShowingCampaignView;
            _navigationController.ViewShowingEvent += OnShowingView;
            _cardPackController.CardPackStartedUnlockingEvent += OnStartUnlockingCardPack;
        }

        void UnregisterEventHandlers()
        {
            // These may never have been registered. Removing a delegate that is not subscribed
            // leaves a C# event unchanged.
            UnregisterCardPackSpeedUpEvent();
            UnregisterUnlockAlertEvents();
            _cardPackController.CardPackStartedUnlockingEvent -= OnStartUnlockingCardPack;
            _navigationController.ViewShowingEvent -= OnShowingView;
            _campaignView.OnShowingEvent -= OnShowingCampaignView;
            _campaignView.OnHiddenEvent -= OnHiddenCampaignView;
            Loader.UnloadingSceneEvent -= OnUnloadingScene;
        }

        void GoToNextStep()
        {
            // Moves by enum arithmetic. For example, ExplainOpeningCardPacksTakesTime (2) becomes
            // WaitForPlayerToStartUnlocking (3).
            GoToStep(_step + 1);
        }

        void GoToStep(Step nextStep)
        {
            _step = nextStep;

            switch (_step)
            {
                case Step.ShowCardPackInSlot:
                    EnableScreenClick();
                    ShowCenterText(Localization.Key("tutorial_cardpack_slots"));
                    FocusOnSlot(_usedCardPackSlot);
                    RunOnClick(GoToNextStep);
                    break;

                case Step.ExplainOpeningCardPacksTakesTime:
                    ShowCenterText(Localization.Key("tutorial_cardpack_opening_time"));
                    RunOnClick(GoToNextStep);
                    break;

                case Step.WaitForPlayerToStartUnlocking:
                    // The text is shown and also stored, so OnAlertHidden can restore it after the
                    // unlock alert closes.
                    ShowCenterText(_textHiddenByAlert = Localization.Key("tutorial_cardpack_start_opening"));
                    // Clicks stop advancing here, and progress now depends only on the unlock
                    // event.
                    DisableScreenClick();
                    RegisterUnlockAlertEvents();
                    // This may advance at once and show the speed-up step in the same call.
                    GoToNextStepWhenCardPackStartsUnlocking();
                    break;

                case Step.TellPlayerToSpeedUpCardPack:
                    // The cost is read once, when the step starts. For example, 12 selects the
                    // plural form of "n_diamonds" for 12, and that phrase is inserted into the
                    // speed-up text.
                    var inTenMinutesPromiseCost = _cardPackController.GetPromise(_usedCardPackSlot).UpSpeedCostDiamonds;
                    ShowCenterText(_textHiddenByAlert = Localization.Format(Localization.Key("tutorial_cardpack_speedup"),
                        Localization.Format(
                            Localization.PluralKey("n_diamonds", inTenMinutesPromiseCost),
                            Localization.Integer(inTenMinutesPromiseCost))));
                    RegisterCardPackSpeedUpEvent();
                    // Advancing waits for OnHiddenCampaignView while a CardPackView is showing.
                    GoToNextStepWhenCardPackStartsOpening();
                    break;

                case Step.OpenCardPack:
                    this.Controller.MarkCurrentTutorialAsFinished();  // Mark as finished here as if the player quits the game while the card pack is opening, this should still be considered completed.
                    UnregisterCardPackSpeedUpEvent();
                    UnregisterUnlockAlertEvents();
                    HidePointers();
                    HideTexts();
                    HideHighlights();
                    // The next step runs when OnShowingCampaignView sees the campaign view return
                    // after the pack is opened.
                    GoToNextStepWhenCardPackIsDoneOpening();
                    break;

                case Step.TellDiamandsCanBeBoughtInTheShop:
                    ShowCenterText(Localization.Key("tutorial_cardpack_store"));
                    // Unlike the discount tutorial, this draws the badge and pointer without
                    // checking whether the tab bar is shown.
                    ShowStoreBadge();
                    EnableScreenClick();
                    RunOnClick(GoToNextStep);
                    break;

                case Step.TellPlayerToViewNewCards:
                    ShowCenterText(Localization.Key("tutorial_cardpack_deck_view"));
                    ShowCardCollectionBadge();
                    RunOnClick(GoToNextStep);
                    break;

                case Step.TutorialExit:
                    EndTutorial(markAsFinished: true, animateOut: true);
                    break;
            }
        }

        void OnUnloadingScene(string sceneName)
        {
            // This is never marked as finished here. After OpenCardPack,
            // MarkCurrentTutorialAsFinished has already recorded completion.
            EndTutorial(markAsFinished: false, animateOut: true);
        }

        void OnShowingCampaignView(ViewController viewController)
        {
            // The flag is set only in OpenCardPack, so earlier showings of the campaign view do
            // not advance.
            if (_nextStepWhenDoneOpening)
            {
                _nextStepWhenDoneOpening = false;
                GoToNextStep();
            }
        }

        void OnHiddenCampaignView(ViewController viewController)
        {
            // This relies on OnShowingView having flagged the replacing view. Moving to any view
            // other than a CardPackView ends the tutorial unfinished, without the exit animation.
            if (!_cardPackViewIsOpening)
            {
                EndTutorial(markAsFinished: false, animateOut: false);
                return;
            }
            
            if (_nextStepWhenStartOpening)
            {
                _nextStepWhenStartOpening = false;
                GoToNextStep();
            }
        }
        
        void OnShowingView(ViewController viewController)
        {
            // The flag is overwritten on every view showing, so it reflects only the most recent
            // view.
            _cardPackViewIsOpening = viewController is CardPackView;
        }

        void OnStartUnlockingCardPack(int slot, CardPackPromise promise)
        {
            // If the player starts unlocking a different slot, the tutorial adopts that slot and
            // points at it.
            if (slot != _usedCardPackSlot)
            {
                SetUsedCardPackSlot(slot, true);
            }
            if (_nextStepWhenStartUnlocking)
            {
                _nextStepWhenStartUnlocking = false;
                GoToNextStep();
            }
        }

        void OnSpeedUpCardPack(int slot, CardPackPromise promise)
        {
            MonoBehaviourSingleton<Tracking>.Instance.TrackEvent(EventIDs.TutorialCardpackSpeedup);
            // The handler unsubscribes itself, so only the first speed-up is tracked.
            UnregisterCardPackSpeedUpEvent();
        }

        void OnAlertHidden(Alert alert)
        {
            // This restores the slot focus and the saved text that OnAlertShowing hid.
            FocusOnSlot(_usedCardPackSlot);
            ShowCenterText(_textHiddenByAlert);
        }

        void OnAlertShowing(Alert alert)
        {
            HidePointers();
            HideTexts();
        }

        void OnAlertShown(Alert alert)
        {
            // The alert's world rect is converted to the presenter's local space, so the highlight
            // covers the alert.
            Presenter.HighlightRect(new TutorialPresenter.HighlighRect
            {
                rect = Presenter.GetLocalRect(alert.GetAlertWorldRect())
            });
        }

        void GoToNextStepWhenCardPackStartsUnlocking()
        {
            var unlockingPromise = _cardPackController.CurrentlyUnlockingSlot;
            // A slot that is already unlocking, the tutorial's own included, advances at once. If
            // nothing is unlocking, the flag waits for CardPackStartedUnlockingEvent.
            if (unlockingPromise != null)
            {
                GoToNextStep();
            }
            else
            {
                _nextStepWhenStartUnlocking = true;
            }
        }

        void GoToNextStepWhenCardPackStartsOpening()
        {
            _nextStepWhenStartOpening = true;
        }

        void GoToNextStepWhenCardPackIsDoneOpening()
        {
            _nextStepWhenDoneOpening = true;
        }

        void RegisterCardPackSpeedUpEvent()
        {
            _cardPackController.CardPackSpedUpEvent += OnSpeedUpCardPack;
        }

        void UnregisterCardPackSpeedUpEvent()
        {
            _cardPackController.CardPackSpedUpEvent -= OnSpeedUpCardPack;
        }

        void RegisterUnlockAlertEvents()
        {
            _campaignView.CardPackController.UnlockAlertShownEvent += OnAlertShown;
            _campaignView.CardPackController.UnlockAlertShowingEvent += OnAlertShowing;
            _campaignView.CardPackController.UnlockAlertHiddenEvent += OnAlertHidden;
        }

        void UnregisterUnlockAlertEvents()
        {
            _campaignView.CardPackController.UnlockAlertShownEvent -= OnAlertShown;
            _campaignView.CardPackController.UnlockAlertShowingEvent -= OnAlertShowing;
            _campaignView.CardPackController.UnlockAlertHiddenEvent -= OnAlertHidden;
        }

        void ShowStoreBadge()
        {
            Controller.SetStoreBadgeShown();
            Presenter.ShowBadge("storeButtonBadge", true);
            PointAt("storeButtonPointer");
        }

        void ShowCardCollectionBadge()
        {
            Controller.SetCardCollectionBadgeShown();
            Presenter.ShowBadge("cardCollectionButtonBadge", true);
            PointAt("cardCollectionButtonPointer");
        }

        void FocusOnSlot(int slotIndex = 0)
        {
            // Pointer names carry the slot index, so slot 2 is "cardPackSlot2". The default of 0
            // applies when no index is passed.
            PointAt("cardPackSlot" + slotIndex);
            var slotPresenter = _campaignView.CardPackController.GetSlotPresenter(slotIndex);
            Presenter.HighlightRect(new TutorialPresenter.HighlighRect
            {
                rect = Presenter.GetLocalRect((slotPresenter.transform as UnityEngine.RectTransform).GetWorldRect())
            });
        }

        /// <summary>
        /// Finds the card pack slot that can be used for the tutorial.
        /// Prioritizes speeding a card pack if it can be.
        /// Prioritizes using "cardPack2", as "cardPack1" is the first card pack acquired and has been used
        /// for a while without speed up.
        /// </summary>
        /// <returns>The used card pack slot number.</returns>
        int FindUsedCardPackSlotNumber()
        {
            // Priority order: the currently unlocking pack if affordable, then an affordable
            // Tutorial2 pack, then the last affordable pack in the list.
            if (_cardPackController.IsUnlockingSomeSlot)
            {
                var unlockingPromise = _cardPackController.CurrentlyUnlockingSlot;
                if (CanSpeedUp(unlockingPromise))
                {
                    return unlockingPromise.OccupiedSlotIndex;
                }
            }
            var slots = _cardPackController.GetOccupiedSlots();
            // A null list returns -1. An empty or wholly unaffordable list falls through both
            // loops and returns -2.
            if (slots == null)
            {
                return -1;
            }
            // Search for cardPack2, since cardPack1 has been available for a long time:
            for (int i = 0, iCount = slots.Count; i < iCount; ++i)
            {
                if (slots[i].Type == CardPackType.Tutorial2 &&
                    CanSpeedUp(slots[i]))
                {
                    return slots[i].OccupiedSlotIndex;
                }
            }
            // Search for card packs that can be sped up, search in reverse to get the newest card pack:
            for (int i = slots.Count - 1; i >= 0; --i)
            {
                if (CanSpeedUp(slots[i]))
                {
                    return slots[i].OccupiedSlotIndex;
                }
            }
            return -2;
        }

        bool CanSpeedUp(CardPackPromise promise)
        {
            // Equal amounts pass. A cost of 10 with 10 diamonds can be sped up, while 11 cannot.
            return promise.UpSpeedCostDiamonds <= RootController.Instance.Player.Diamonds;
        }

        /// <summary>
        /// Sets the used card pack slot to the passed value.
        /// </summary>
        /// <param name="newSlot">Value to set the used card pack slot to.</param>
        void SetUsedCardPackSlot(int newSlot, bool pointAtNewSlot = false)
        {
            // Setting the same slot again changes nothing. A negative slot clears pointers and
            // highlights without focusing.
            if (newSlot != _usedCardPackSlot)
            {
                _usedCardPackSlot = newSlot;
                HidePointers();
                HideHighlights();
                if (pointAtNewSlot && _usedCardPackSlot >= 0)
                {
                    FocusOnSlot(_usedCardPackSlot);
                }
            }
        }
    }
}
