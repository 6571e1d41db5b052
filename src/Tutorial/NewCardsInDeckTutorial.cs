/*
 * Runs a step-by-step tutorial on the card collection view. It picks one found but unchosen card,
 * scrolls to the deck and then to that card, and waits until the player adds the card to the
 * active deck, with the rest of the view locked. After that it shows two messages. GoToStep is the
 * state machine: each step either waits for a click via RunOnClick(GoToNextStep) or subscribes to
 * view and player events. Scroll animations are chained through ScrollToAndRun, which keeps a
 * single pending callback. Hiding the view ends the tutorial at once.
 */
using IXBERO.Localization;
using IXBERO.UI;
using TCG.Track;
using TCG.UI;
using TCG.Properties;
using TCG.Model;
using TCG.Controller;
using System;
using UnityEngine;

namespace TCG.Tutorial
{
	public class NewCardsInDeckTutorial : TutorialBase
	{
		private Step _step;
		/// <summary>
		/// Offset from the card centre and the rotation used to place the pointer in
		/// OnScrolledToFoundCard.
		/// </summary>
		private static Vector3 _cardPointerOffset = new Vector3(0.7f, 0.1f);
		private static float _cardPointerRotation = 270;
		private CardCollectionViewController _viewController;
		/// <summary>
		/// Set only in AddingCardToDeck. It clears itself after running, so calling it again does
		/// nothing.
		/// </summary>
		private Action _unregisterUseCardEventHandlers;
		/// <summary>
		/// Callback for the scroll in progress. It is null when no scroll is pending.
		/// </summary>
		private Action _actionAfterScroll;
		private PlayerCard _foundCard;
		private Player _player;

		public NewCardsInDeckTutorial(TutorialController controller) : base(controller)
		{
		}

		public override void OnTutorialStarted()
		{
			base.OnTutorialStarted();

			Tracking.Instance.TrackEvent(EventIDs.TutorialNewCardsStart);

			// Must run before RegisterEventHandlers and GoToStep, because both use _viewController
			// and _player.
			SetVariables();
			RegisterEventHandlers();
			GoToStep(Step.TellPlayerAboutNewCards);
		}

		public override void OnTutorialEnded()
		{
			// All unsubscribing happens before UnsetVariables clears the references it needs.
			StopControllingScrollView();

			UnregisterEventHandlers();
			UnsetVariables();
			base.OnTutorialEnded();
		}

		private void SetVariables()
		{
			_viewController = NavigationController.Instance.GetViewOfType<CardCollectionViewController>();
			_player = RootController.Instance.Player;
			_actionAfterScroll = null;
		}

		private void UnsetVariables()
		{
			_viewController = null;
			_player = null;
			_actionAfterScroll = null;
		}

		private void RegisterEventHandlers()
		{
			_viewController.OnHiddenEvent += OnViewHidden;
		}

		private void UnregisterEventHandlers()
		{
			_viewController.OnHiddenEvent -= OnViewHidden;
			StopControllingScrollView();

			UnregisterUseCardEventHandlers();
		}

		void OnViewHidden(ViewController viewController)
		{
			EndTutorial(false, false);
		}


		private void GoToNextStep()
		{
			// Relies on the declaration order of Step. For example, EncouragePlayerToPlayMore + 1
			// is TutorialEnd.
			GoToStep(_step + 1);
		}

		private void GoToStep(Step nextStep)
		{
			_step = nextStep;
			switch (_step)
			{
				case Step.TellPlayerAboutNewCards:
					_viewController.DeselectCard();
					// Prefers the first card that is not Common and otherwise takes the first
					// card, so at least one found card is assumed.
					_foundCard = _player.FoundUnchosenCardCollectionInActiveDeck.Find(x => x.Rarity != CardProperties.CardRarity.Common);
					if (_foundCard == null)
						_foundCard = _player.FoundUnchosenCardCollectionInActiveDeck[0];
					// Scrolls to the deck, then to the card. The text appears only after the
					// second scroll finishes or is cancelled.
					ScrollToAndRun(() => { _viewController.ScrollToDeck(); }, () =>
					   ScrollToAndRun(() => { _viewController.ScrollToCard(_foundCard); }, () =>
					   {
						   ShowCenterText(Localization.Key("tutorial_newcards_added"), false);
						   RunOnClick(GoToNextStep);
					   }
					 )
				   );
					break;

				case Step.TellPlayerCardsAreStronger:
					ShowCenterText(Localization.Key("tutorial_newcards_stronger_cards"), false);
					RunOnClick(GoToNextStep);
					break;

				case Step.AddingCardToDeck:
					// Detaches the three handlers attached below so they can be removed as a group
					// from either CheckIfDeckContainsFoundCard or teardown.
					_unregisterUseCardEventHandlers = delegate
					{
						 _viewController.StartedUsingCardEvent -= OnStartUsingCard;
						 _viewController.CancelledUsingCardEvent -= ScrollBackToFoundCard;
						 _player.DeckChangedEvent -= CheckIfDeckContainsFoundCard;

						 _unregisterUseCardEventHandlers = null;
					 };

					_viewController.StartedUsingCardEvent += OnStartUsingCard;
					_viewController.CancelledUsingCardEvent += ScrollBackToFoundCard;
					_player.DeckChangedEvent += CheckIfDeckContainsFoundCard;
					// The view is already on the found card from the first step, so the pointer
					// can be shown straight away.
					OnScrolledToFoundCard();
					break;

				case Step.TellPlayerToManageHisDeck:
					Tracking.Instance.TrackEvent(EventIDs.TutorialNewCardsSwapped);
					ShowTextBelowDeck(Localization.Key("tutorial_newcards_manage_deck"));
					RunOnClick(GoToNextStep);
					break;
				case Step.EncouragePlayerToPlayMore:
					ShowTextBelowDeck(Localization.Key("tutorial_newcards_lots_of_cards"));
					RunOnClick(GoToNextStep);
					break;
				case Step.TutorialEnd:
                    EndTutorial(true, true);
					break;
			}
		}

		private void OnStartUsingCard()
		{
			HidePointers();
			ShowTextBelowDeck(Localization.Key("tutorial_newcards_use_card"));
		}

		private void ScrollBackToFoundCard()
		{
			// The action here only re-enables clicks and starts no scroll. OnScrolledToFoundCard
			// runs on the view's next scroll finished or cancelled event.
			ScrollToAndRun(() => { EnableScreenClick(); }, OnScrolledToFoundCard);
		}

		private void OnScrolledToFoundCard()
		{
			ShowCenterText(Localization.Key("tutorial_newcards_add_stronger_card"), false);

			Vector3 cardCenter = _viewController.GetCardPosition(_foundCard);
			Presenter.PointAt(Presenter.GetPosition(cardCenter + _cardPointerOffset, _cardPointerRotation));
			DisableScreenClick();
			FreezeScrollView();
		}

		private void CheckIfDeckContainsFoundCard()
		{
			// DeckChangedEvent fires for any deck change. Changes are ignored until the found card
			// is in the active deck.
			if (!_player.ActiveBattleDeck.Contains(_foundCard))
				return;

			UnfreezeScrollView();

			UnregisterUseCardEventHandlers();

			EnableScreenClick();
			GoToNextStep();
		}

		private void ShowTextBelowDeck(Localization.RawString key)
		{
			ShowText(key, "belowDeck", false, false, true);
		}

		private void FreezeScrollView()
		{
			_viewController.ScrollRect.enabled = false;
			_viewController.SortOrderController.SetButtonsEnabled(false);
			_viewController.DeckSelectionController.SetButtonsEnabled(false);
            // The first predicate admits the found card or any card already in the active deck,
            // the second admits nothing, and the third admits only the found card.
            _viewController.SetInteractionAllowedPredicate(x => x == _foundCard || _player.ActiveBattleDeck.Contains(x), (x) => false, x => x == _foundCard);
		}

		private void UnfreezeScrollView()
		{
			_viewController.ScrollRect.enabled = true;
			_viewController.SortOrderController.SetButtonsEnabled(true);
			_viewController.DeckSelectionController.SetButtonsEnabled(true);
            _viewController.SetInteractionAllowedPredicate(null, null, null);
		}

		private void UnregisterUseCardEventHandlers()
		{
			if (_unregisterUseCardEventHandlers != null)
				_unregisterUseCardEventHandlers();
		}

		private void ScrollToAndRun(Action scrollAction, Action runOnFinished)
		{
			// Only one callback can be pending, so a call replaces one that has not run yet.
			_actionAfterScroll = runOnFinished;

			// Subscribing before scrollAction means an event raised during that call is still
			// caught.
			_viewController.ScrollToPosition.ScrollAnimationFinishedEvent += OnScrollFinished;
			_viewController.ScrollToPosition.ScrollAnimationCancelledEvent += OnScrollFinished;

			scrollAction();
		}

		void OnScrollFinished()
		{
			// Detaches from both events so each ScrollToAndRun produces one callback and
			// subscriptions never pile up.
			_viewController.ScrollToPosition.ScrollAnimationFinishedEvent -= OnScrollFinished;
			_viewController.ScrollToPosition.ScrollAnimationCancelledEvent -= OnScrollFinished;
			if (_actionAfterScroll != null)
			{
				// Copied and cleared before invoking, because the callback may call ScrollToAndRun
				// again and set a new pending action.
				var actionAfterScroll = _actionAfterScroll;
				_actionAfterScroll = null;

				actionAfterScroll();
			}
		}

		private void StopControllingScrollView()
		{
			_viewController.ScrollToPosition.ScrollAnimationFinishedEvent -= OnScrollFinished;
			_viewController.ScrollToPosition.ScrollAnimationCancelledEvent -= OnScrollFinished;

			UnfreezeScrollView();
		}

		private enum Step
		{
			/// <summary>
			/// This is the default value of _step. OnTutorialStarted jumps straight past it.
			/// </summary>
			TutorialEntry,
			TellPlayerAboutNewCards,
			TellPlayerCardsAreStronger,
			AddingCardToDeck,
			TellPlayerToManageHisDeck,
			EncouragePlayerToPlayMore,
			TutorialEnd
		}
	}
}
