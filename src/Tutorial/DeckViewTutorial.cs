/*
 * Walks the player through the deck view in fixed steps: the collection, the deck, the wider card
 * list, then a pointer to the campaign button. Each step shows text and waits for a screen click
 * that calls GoToNextStep, which moves the Step enum forward by one. Steps that scroll first use
 * ScrollToAndRun, which hooks the scroll view's finish and cancel events and runs the step's
 * follow-up once either fires. When the tutorial ends, the scroll handlers are removed before the
 * view reference is cleared.
 */
using IXBERO.UI;
using IXBERO.Localization;
using TCG.Track;
using TCG.UI;
using UnityEngine;

namespace TCG.Tutorial
{
    public class DeckViewTutorial : TutorialBase
    {
        enum Step
        {
            TutorialEntry,
            TellPlayerAboutHisCollection,
            TellPlayerAboutHisDeck,
            ShowPlayerTheManyCards,
            TellPlayerToGoToTheBattlegrounds,
            TutorialExit
        }

        private CardCollectionViewController _deckView;
        private Step _step = Step.TellPlayerAboutHisCollection;

        //Helpers
        System.Action _actionAfterScroll = null;

        public DeckViewTutorial(TutorialController controller) : base(controller) { }

        public override void OnTutorialStarted()
        {
            base.OnTutorialStarted();

            MonoBehaviourSingleton<Tracking>.Instance.TrackEvent(EventIDs.TutorialDeckStart);
            
            SetVariables();
            GoToNextStep();
        }

        public override void OnTutorialEnded()
        {
            StopControllingScrollView();
            UnsetVariables();

            base.OnTutorialEnded();
        }

        void SetVariables()
        {
            // Resetting to TutorialEntry makes the first GoToNextStep land on
            // TellPlayerAboutHisCollection.
            _step = Step.TutorialEntry;
            _deckView = UIBehaviourSingleton<NavigationController>.Instance.GetViewOfType<CardCollectionViewController>();
        }

        void UnsetVariables()
        {
            _deckView = null;
            _actionAfterScroll = null;
        }

        void GoToNextStep()
        {
            // Depends on the order of the Step values. For example, from TellPlayerAboutHisDeck
            // the next step is ShowPlayerTheManyCards.
            GoToStep(_step + 1);
        }

        void GoToStep(Step nextStep)
        {
            _step = nextStep;
            switch (_step)
            {
                case Step.TellPlayerAboutHisCollection:
                    EnableScreenClick();
                    ScrollToAndRun(() => { _deckView.ScrollToDeck(0f); },
                        () =>
                        {
                            ShowCenterText(Localization.Key("tutorial_deck_view_look"), playSound: true);
                            RunOnClick(GoToNextStep);
                        });
                    break;

                case Step.TellPlayerAboutHisDeck:
                    ShowTextBelowDeck(Localization.Format(Localization.Key("tutorial_deck_view_can_be_switched"), SharedKeys.GetCreatureTypePlural()));
                    Highlight("deck", true);
                    RunOnClick(GoToNextStep);
                    break;

                case Step.ShowPlayerTheManyCards:
                    HideHighlights();
                    // No follow-up is passed, so the text and the wait for a click start right
                    // away instead of after the scroll.
                    ScrollToAndRun(() => { _deckView.ScrollToPosition.ScrollTo(Vector2.zero, 10f); }, null);
                    ShowCenterText(Localization.Key("tutorial_deck_view_many_cards"));
                    RunOnClick(GoToNextStep);
                    break;

                case Step.TellPlayerToGoToTheBattlegrounds:
                    ScrollToAndRun(() => { _deckView.ScrollToDeck(-1f); }, () => {
                        ShowCenterText(Localization.Format(Localization.Key("tutorial_deck_view_go_to_battlegrounds"), SharedKeys.GetCreatureTypePlural()));
                        
                        Controller.SetCampaignViewBadgeShown();
                        Presenter.ShowBadge("campaignButtonBadge", true);
                        PointAt("campaignButtonPointer");

                        RunOnClick(GoToNextStep);
                    });
                    break;


                case Step.TutorialExit:
                    EndTutorial();
                    break;

            }
        }

        private void ScrollToAndRun(System.Action scrollAction, System.Action runOnFinished)
        {
            // The handlers are added before the scroll starts, so a finish or cancel raised during
            // scrollAction is not missed. With a null runOnFinished, the handlers only unsubscribe
            // themselves.
            _actionAfterScroll = runOnFinished;
            _deckView.ScrollToPosition.ScrollAnimationFinishedEvent += OnScrollFinished;
            _deckView.ScrollToPosition.ScrollAnimationCancelledEvent += OnScrollFinished;
            scrollAction.Invoke();
        }

        void OnScrollFinished()
        {
            _deckView.ScrollToPosition.ScrollAnimationFinishedEvent -= OnScrollFinished;
            _deckView.ScrollToPosition.ScrollAnimationCancelledEvent -= OnScrollFinished;
            if (_actionAfterScroll != null)
            {
                // Both handlers come off first, and the action is taken and cleared before it
                // runs. Each scroll therefore runs its follow-up once, and a follow-up that starts
                // another scroll keeps its own action.
                System.Action actionAfterScroll = _actionAfterScroll;
                _actionAfterScroll = null;
                actionAfterScroll();
            }
        }

        void StopControllingScrollView()
        {
            // Removing handlers that are not attached does nothing, so this works whether or not a
            // scroll is pending. It must run before UnsetVariables clears _deckView.
            _deckView.ScrollToPosition.ScrollAnimationFinishedEvent -= OnScrollFinished;
            _deckView.ScrollToPosition.ScrollAnimationCancelledEvent -= OnScrollFinished;
        }

        void ShowTextBelowDeck( Localization.RawString text )
        {
            ShowText(text, "belowDeck");
        }
    }
}
