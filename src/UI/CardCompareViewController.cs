/*
 * Shows one chosen card beside a horizontal carousel of every other card the player owns, sorted
 * by energy cost, and colours the carousel card's stats against the chosen one. Init sets the
 * chosen card and rebuilds the carousel from a reusable pool of presenters. Scroll and drag events
 * pick the centred card through ShowStatsForCard. While no drag is active, Update eases the scroll
 * position back to that card. The flags _dragging, _scrollStickingAwake and _autoScrolling decide
 * whether the scroll position or the arrow buttons pick the shown card.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using System.Collections.Generic;

using IXBERO.Localization;
using IXBERO.UI;

using TCG.Audio;
using TCG.Controller;
using TCG.Model;

using AudioPlayer = TCG.Audio.AudioPlayer;

namespace TCG.UI
{
	public class CardCompareViewController : ViewController
	{
		public override ViewType Type { get { return ViewType.CardCompare; } }

		[SerializeField]
		private float cardIdleWidth = 0.25f;
		[SerializeField]
		private float scrollStickStrength = 0.1f;
		[SerializeField]
		private float scrollSensitivity = 1f;

		[SerializeField]
		private TextMeshProUGUI title;
		[SerializeField]
		private RectTransform cardRoot;

		[SerializeField]
		private CardStatsPresenter cardStats;
		[SerializeField]
		private CardStatsPresenter compareStats;

		[SerializeField]
		private Button swapButton;

		[SpaceAttribute(8)]
		[SerializeField]
		private Canvas canvas;
		[SerializeField]
		private ScrollRect cardsScrollView;
		[SerializeField]
		private RectTransform cardsScrollViewContent;
		[SerializeField]
		private CardAtLevelPresenter cardAtLevelPrefab;

		[SpaceAttribute(8)]
		[SerializeField]
		private AudioPlayer.Clip cardSwipeSound = AudioPlayer.Clip.CardMoved;

		/// <summary>
		/// Pool of carousel presenters; it only grows, and unused entries are deactivated, not
		/// destroyed.
		/// </summary>
		private readonly List<CardAtLevelPresenter> _cardComparePresenters = new List<CardAtLevelPresenter>();
		private PlayerCard _card;
		private List<PlayerCard> _cards = new List<PlayerCard>();

		private int _showingCardIndex;
		private CardAtLevelPresenter _cardToCompare;

		#region States

		private bool _dragging;
		private int _stickToCardIndex;
		private bool _scrollStickingAwake = true;
		private bool _autoScrolling;

		/// <summary>
		/// Scale bounds used in OnScrollChanged: a card's scale runs from SCROLL_END - 1 (0.7) up
		/// to SCROLL_END - SCROLL_START (1.0).
		/// </summary>
		private const float SCROLL_START = 0.7f;
		private const float SCROLL_END = 1.7f;

		#endregion

		private int _activePresenters;
		private bool _showTabBarOnHide;

		public override void Initialize()
		{
			base.Initialize();
			// No card is chosen yet here, so every owned card goes into the carousel.
			FillCardsScrollView(false);
		}
		
		protected override void OnShowing()
		{
			base.OnShowing();
			_showingCardIndex = 0;
			_stickToCardIndex = 0;
			_cards.Clear();

			_scrollStickingAwake = true;
			_dragging = false;
			_autoScrolling = false;

			// Cleared by OnCloseClicked so the tab bar stays hidden when switching to the card
			// info view.
			_showTabBarOnHide = true;
			if (UIBehaviourSingleton<TabBarController>.IsAvailable)
			{
				UIBehaviourSingleton<TabBarController>.Instance.SlideOut();
			}
		}

		protected override void OnHiding()
		{
			base.OnHiding();
			_scrollStickingAwake = false;
			if (UIBehaviourSingleton<TabBarController>.IsAvailable && _showTabBarOnHide)
			{
				UIBehaviourSingleton<TabBarController>.Instance.SlideIn();
			}
		}

		protected virtual void Update()
		{
			if(!_dragging && _scrollStickingAwake)
			{
				UpdateStickingToCard();
			}
		}

		public void Init(PlayerCard card, bool scrollToFirstMatch)
		{
			_card = card;

			ShowCard();

			FillCardsScrollView(scrollToFirstMatch);

			// Swapping is possible only when the chosen card is one the player owns.
			swapButton.interactable = RootController.Instance.Player.FoundCardCollection.Contains(_card);
		}

		private void ShowCard()
		{
			// The single presenter for the chosen card is created once and reused by later Init
			// calls.
			if(_cardToCompare == null)
			{
				_cardToCompare = Instantiate(cardAtLevelPrefab);
				_cardToCompare.transform.SetParent(cardRoot, false);
			}
			_cardToCompare.SetCard(_card.Properties, _card.Level, cardRoot.rect.width);

			TextLocalizer.SetOriginalText(this.title, CalrofenLocalizations.GetCardName(_card.Properties));

			cardStats.SetStats(_card);
		}

		public void ShowStatsForCard(int cardIndex)
		{
			if (_cards == null || _cards.Count == 0) return;
			compareStats.SetStats(_cards[cardIndex]);

			compareStats.CompareStats(_card);

			// The swipe sound plays only when the shown card actually changes.
			if (_showingCardIndex != cardIndex)
			{
				_showingCardIndex = cardIndex;
				AudioPlayer.Instance.Play(cardSwipeSound);
			}
			// A new target wakes the sticking logic so Update moves the scroll position toward it.
			if (_stickToCardIndex != cardIndex)
			{
				_stickToCardIndex = cardIndex;
				_scrollStickingAwake = true;
			}
		}

		private void UpdateStickingToCard()
		{
			float normalizedPosition = cardsScrollView.horizontalNormalizedPosition;
			// Converts the 0..1 scroll position into a fractional card index, e.g. 0.5 with 5
			// cards gives 2.0.
			var cardIndexFromPosition = normalizedPosition * (_activePresenters - 1);
			if(Mathf.Abs(cardIndexFromPosition - _stickToCardIndex) > 0.001f)
			{
				// The remaining offset from the shown card's position is scaled by
				// scrollStickStrength to the power of Time.deltaTime, so the per-frame factor
				// follows elapsed time rather than frame count.
				float targetNormal = _showingCardIndex * 1f / (_activePresenters - 1);
				cardsScrollView.horizontalNormalizedPosition =
					(normalizedPosition - targetNormal) * Mathf.Pow(scrollStickStrength, Time.deltaTime) + targetNormal;
			}
			else
			{
				// Once the position is within 0.001 of the target index, sticking stops and
				// arrow-driven scrolling ends.
				_scrollStickingAwake = false;
				_autoScrolling = false;
			}
		}

		private void FillCardsScrollView(bool scrollToFirstMatch)
		{
			_activePresenters = 0;

			// Copies the collection so that sorting and removing the chosen card leave the
			// player's collection unchanged.
			_cards = new List<PlayerCard>(RootController.Instance.Player.FoundCardCollection);

			// sort cards by energy cost
			_cards.Sort((rhs, lhs) => { return rhs.EnergyCost.CompareTo(lhs.EnergyCost); });

			// The chosen card is left out of the carousel, so carousel indices run over the other
			// owned cards only.
			_cards.Remove(_card);

			//Fill up the presenter list as needed (prefab instantiation)
			for (int i = _cardComparePresenters.Count; i < _cards.Count; i++)
			{
				var newPresenter = Instantiate(cardAtLevelPrefab);
				newPresenter.transform.SetParent(cardsScrollViewContent, false);
				_cardComparePresenters.Add(newPresenter);
			}

			//Set up a presenter for each owned card
			for (int i = 0; i < _cards.Count; i++)
			{
				var card = _cards[i];
				var presenter = _cardComparePresenters[i];
				presenter.gameObject.SetActive(true);
				presenter.SetCard(card.Properties, card.Level, cardRoot.rect.width);
				_activePresenters++;
			}

			//Disable the ones we didn't use
			for (int i = _cards.Count; i < _cardComparePresenters.Count; i++)
			{
				var presenter = _cardComparePresenters[i];
				presenter.gameObject.SetActive(false);
			}

			// Both indices are set before ShowStatsForCard, so this first selection plays no swipe
			// sound and the scroll position is set directly instead of animated.
			if (scrollToFirstMatch)
			{
				var chosenIndex = FindNearestIndexForEnergy(_card.EnergyCost);
				_showingCardIndex = chosenIndex;
				_stickToCardIndex = chosenIndex;
				ShowStatsForCard(chosenIndex);
				cardsScrollView.horizontalNormalizedPosition = chosenIndex / (_activePresenters - 1f);
			}
		}

		private int FindNearestIndexForEnergy(int energy)
		{
			int foundIndex = -1;
			// Counts down from the given cost to the nearest lower cost that exists, e.g. cost 5
			// with costs [2,3,3,7] checks 5, then 4, then 3, and finds index 1.
			while(foundIndex < 0 && energy > 0)
			{
				foundIndex = _cards.FindIndex(c => c.EnergyCost == energy);
				energy--;
			}

			// If no cost matches, the result of -1 is clamped to the first card.
			return Mathf.Clamp(foundIndex, 0, _cards.Count - 1);
		}

		#region UnityEvents

		public void OnSwitchClicked()
		{
			Init(_cards[_showingCardIndex], true);
		}

		public void OnCloseClicked()
		{
			// Stops OnHiding from sliding the tab bar back in while the card info view takes over.
			_showTabBarOnHide = false;
			CardInfoViewController cardInfoController = NavigationController.Instance.Show(ViewType.CardInfo) as CardInfoViewController;
			cardInfoController.Init(_card);
		}

		#region ScrollView

		public void OnScrollChanged(Vector2 scrollvec)
		{
			// scrollvec.x is the normalized horizontal position, so scrollCoef is the fractional
			// index of the centred card.
			var scrollCoef = scrollvec.x * (_activePresenters - 1);
			for (int i = 0; i < _activePresenters && i < _cardComparePresenters.Count; i++)
			{
				var diff = i - scrollCoef;
				// Example with cardIdleWidth 0.25: diff 0 clamps to 0.7 and gives scale 1.0; diff
				// 1.0 gives 0.75 and scale 0.95; diff 1.25 or more gives 0.7.
				var scale = SCROLL_END - Mathf.Clamp(Mathf.Abs(diff) - cardIdleWidth, SCROLL_START, 1f);
				_cardComparePresenters[i].SetScale(scale);
				_cardComparePresenters[i].SetColored(i == _showingCardIndex);
			}

			if (!_autoScrolling)
			{
				// During arrow-driven scrolling the target was already chosen, so the passing
				// scroll positions do not reselect cards.
				var targetCardIndex = Mathf.Clamp(Mathf.RoundToInt(scrollCoef), 0, _cards.Count - 1);
				ShowStatsForCard(targetCardIndex);
			}
		}

		public void OnBeginDrag(BaseEventData data)
		{
			_dragging = true;
			_scrollStickingAwake = false;
			_autoScrolling = false;
		}

		public void OnDrag(BaseEventData baseData)
		{
			var data = baseData as PointerEventData;
			if (data == null) return;

			// Converts the pointer delta in screen pixels into a fraction of the content width by
			// allowing for the canvas scale factor.
			var horizontalMove = data.delta.x / (cardsScrollViewContent.rect.width * canvas.scaleFactor);

			cardsScrollView.horizontalNormalizedPosition += -horizontalMove * scrollSensitivity;
		}

		public void OnEndDrag(BaseEventData baseData)
		{
			var data = baseData as PointerEventData;
			if (data == null) return;

			_dragging = false;
			_scrollStickingAwake = true;
		}

		public void ScrollLeft()
		{
			// Moves to the next card in the sorted list and does nothing at the last one.
			var nextIndex = _showingCardIndex + 1;
			if (nextIndex >= _cards.Count)
			{
				return;
			}

			// ShowStatsForCard re-wakes sticking when the index changes, and Update then animates
			// toward the new card while _autoScrolling holds off OnScrollChanged.
			_scrollStickingAwake = false;
			_autoScrolling = true;
			ShowStatsForCard(nextIndex);
		}

		public void ScrollRight()
		{
			var prevIndex = _showingCardIndex - 1;
			if (prevIndex < 0)
			{
				return;
			}

			_scrollStickingAwake = false;
			_autoScrolling = true;
			ShowStatsForCard(prevIndex);
		}

		#endregion
		#endregion
	}
}
