/*
 * Shows one card as a horizontal row of presenters, one for each level from the card's current
 * level up to its maximum, with stats and actions for whichever presenter is centered. Drags, the
 * arrow buttons and the scroll rect's own change callback all lead into ShowStatsForIndex, which
 * sets the shown index and the snap target. Update then eases the scroll rect toward that target
 * and fires CardAtLevelShownEvent once the row settles. Init must run before the view is used,
 * since it sets Card and fills the row. An upgrade is confirmed in a separate view, whose return
 * callback spends coins, levels the card and fades out the old level's presenter without
 * rebuilding the row.
 */
using System;
using System.Collections.Generic;
using IXBERO.Localization;
using TCG.Audio;
using TCG.Controller;
using TCG.Model;
using TCG.Properties;
using TCG.Track;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TCG.UI
{
	public class CardInfoViewController : ViewController
	{
		#region delegates/events

		public delegate void CardAtLevelShownEventHandler(CardAtLevelPresenter card, CardProperties properties, int level);

		/// <summary>
		/// Raised once each time the row settles on a presenter after snapping, with that
		/// presenter, the card's properties and the level it shows.
		/// </summary>
		public event CardAtLevelShownEventHandler CardAtLevelShownEvent;

		public void FireCardAtLevelShownEvent(CardAtLevelPresenter card, CardProperties properties, int level)
		{
			if (CardAtLevelShownEvent != null)
			{
				CardAtLevelShownEvent(card, properties, level);
			}
		}

		#endregion

		public override ViewType Type { get { return ViewType.CardInfo; } }

		public GameObject UpgradeButton
		{
			get { return upgradeButtonRoot; }
		}

		/// <summary>
		/// Valid only after Init, since _showingIndex stays -1 until the first ShowStatsForIndex
		/// call.
		/// </summary>
		public CardAtLevelPresenter CurrentPresenter
		{
			get { return _cardAtLevelPresenters[_showingIndex]; }
		}

		public PlayerCard Card { get; private set; }

		/// <summary>
		/// Index 0 held the card's level at Init, and each upgrade raises Card.Level and
		/// _invisibleLevels together, so the result stays tied to the presenter. Example: filled at
		/// level 3, upgraded once, showing index 2 gives 4 + 2 - 1 = 5.
		/// </summary>
		public int ShowingLevel
		{
			get { return Card.Level + _showingIndex - _invisibleLevels; }
		}

		/// <summary>
		/// A presenter within cardIdleWidth of the center stays flat, and beyond that its rotation
		/// ramps up to 180 degrees over the next cardRotationWidth, both measured in presenter
		/// spacings.
		/// </summary>
		[SerializeField]
		private float cardRotationWidth = 0.25f;

		[SerializeField]
		private float cardIdleWidth = 0.25f;

		/// <summary>
		/// Base of the per-frame factor Mathf.Pow(scrollStickStrength, Time.deltaTime) applied
		/// while snapping toward _stickToIndex.
		/// </summary>
		[SerializeField]
		private float scrollStickStrength = 0.1f;

		/// <summary>
		/// Multiplies the normalized scroll change computed from each drag delta.
		/// </summary>
		[SerializeField]
		private float scrollSensitivity = 1.0f;

		#region UI elements

		[SerializeField]
		[Space(8)]
		private AudioPlayer.Clip cardSwipeSound = AudioPlayer.Clip.CardMoved;

		[SerializeField]
		private TextMeshProUGUI title;

		[SerializeField]
		private TextMeshProUGUI description;

		[SerializeField]
		private TextMeshProUGUI rarityLabel;

		[SerializeField]
		private GameObject upgradeButtonRoot;

		[SerializeField]
		private Button upgradeButton;

		[SerializeField]
		private GameObject upgradeIconsRoot;

		[SerializeField]
		private GameObject redUpgradeButton;

		[SerializeField]
		private Button useButton;

		[SerializeField]
		private GameObject buttonsParent;

		[SerializeField]
		private TextMeshProUGUI upgradeValueLabel;

		[SerializeField]
		private TextMeshProUGUI playerXpLabel;

		[SerializeField]
		[Space(8)]
		private CardPropertyPresenter damagePerSecondElement;

		[SerializeField]
		private CardPropertyPresenter hitSpeedElement;

		[SerializeField]
		private CardPropertyPresenter deployTimeElement;

		[SerializeField]
		[Space(8)]
		private Canvas canvas;

		[SerializeField]
		private ScrollRect cardsScrollView;

		[SerializeField]
		private RectTransform cardsScrollViewContent;

		[SerializeField]
		private RectTransform cardsScrollViewport;

		[SerializeField]
		private CardAtLevelPresenter cardAtLevelPrefab;

		/// <summary>
		/// Extra condition for enabling the use button; when it is null, only membership in the
		/// found collection is checked.
		/// </summary>
		private Predicate<PlayerCard> _useButtonShownPredicate;

		#endregion

		/// <summary>
		/// Pool size created in Initialize; FillCardsScrollView adds more only when a card has more
		/// levels left than this.
		/// </summary>
		private const int BasePresenterCount = 20;

		/// <summary>
		/// Reused across cards: index i holds the card's level at Init plus i, and entries past
		/// _activePresenter are inactive.
		/// </summary>
		private readonly List<CardAtLevelPresenter> _cardAtLevelPresenters = new List<CardAtLevelPresenter>();

		/// <summary>
		/// While true and not dragging, Update keeps easing the scroll rect toward _stickToIndex.
		/// </summary>
		private bool _scrollStickingAwake = true;

		private bool _dragging;

		/// <summary>
		/// While set, OnScrollChanged still rotates presenters but leaves the shown index alone, so
		/// an animated glide does not pick up the levels it passes.
		/// </summary>
		private bool _autoScrolling;

		private int _stickToIndex;

		/// <summary>
		/// Count of leading presenters for levels the card has been upgraded past while this row
		/// stayed filled; indices below it are never shown.
		/// </summary>
		private int _invisibleLevels;

		/// <summary>
		/// Number of active presenters; the scroll rect's 0..1 position spans indices 0 to this
		/// count minus one.
		/// </summary>
		private int _activePresenter;

		/// <summary>
		/// Set to -1 when filling so that the first ShowStatsForIndex(0) counts as a change and
		/// refreshes the stats.
		/// </summary>
		private int _showingIndex;

		/// <summary>
		/// Cleared by the use, compare and upgrade actions so the tab bar stays hidden while
		/// another view opens.
		/// </summary>
		private bool _showTabBarOnHide = true;

		#region ViewController

		public override void Initialize()
		{
			base.Initialize();
			InstantiatePresenters(BasePresenterCount);
		}

		protected override void Start()
		{
			base.Start();
			
			if (_cardAtLevelPresenters.Count > 0)
			{
				var rectTransform = _cardAtLevelPresenters[0].transform as RectTransform;
				if (rectTransform != null)
				{
					var width = rectTransform.rect.width;
					// One presenter width fills the viewport, and FillCardsScrollView passes this
					// viewport width to each presenter.
					cardsScrollViewport.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
				}
			}
		}

		protected override void OnShowing()
		{
			base.OnShowing();

			// Drops any snap, drag or glide state left over from the last time the view was shown.
			_stickToIndex = 0;
			_scrollStickingAwake = true;
			_dragging = false;
			_autoScrolling = false;

			if (TabBarController.IsAvailable)
			{
				TabBarController.Instance.SlideOut();
			}

			RootController.Instance.Player.CurrenciesChangedEvent += OnCurrenciesChanced;
		}

		protected override void OnHiding()
		{
			base.OnHiding();
			_scrollStickingAwake = false;

			if (TabBarController.IsAvailable && _showTabBarOnHide)
			{
				TabBarController.Instance.SlideIn();
			}
			// Reset so that skipping the slide-in affects only the one hide that followed an
			// action.
			_showTabBarOnHide = true;

			RootController.Instance.Player.CurrenciesChangedEvent -= OnCurrenciesChanced;
		}

		#endregion

		protected virtual void Update()
		{
			if (!_dragging && _scrollStickingAwake)
			{
				UpdateStickingToLevel();
			}
		}

		#region public methods

		public void Init(PlayerCard card, Predicate<PlayerCard> useButtonShownPredicate)
		{
			_useButtonShownPredicate = useButtonShownPredicate;
			Init(card);
		}

		public void Init(PlayerCard card)
		{
			Card = card;

			UpdateLevelIndependentStats();
			FillCardsScrollView();
		}

		/// <summary>
		/// Clamped first to [_invisibleLevels, last active presenter] and then to the pool's index range.
		/// Stats and the swipe sound update only when the index changes, and a changed target turns
		/// snapping back on so Update moves the row there.
		/// </summary>
		public void ShowStatsForIndex(int index)
		{
			if (index < _invisibleLevels)
			{
				index = _invisibleLevels;
			}
			else if (index > _activePresenter - 1)
			{
				index = _activePresenter - 1;
			}
			if (index < 0)
			{
				index = 0;
			}
			else if (index >= _cardAtLevelPresenters.Count)
			{
				index = _cardAtLevelPresenters.Count - 1;
			}
			if (_showingIndex != index)
			{
				_showingIndex = index;
				MonoBehaviourSingleton<AudioPlayer>.Instance.Play(cardSwipeSound);
				UpdateLevelDependentStats();
			}

			if (_stickToIndex != index)
			{
				_stickToIndex = index;
				_scrollStickingAwake = true;
			}
		}

		#endregion

		private bool CanUseCard()
		{
			var player = RootController.Instance.Player;
			var containsCard = player.FoundCardCollection.Contains(Card);
			var useButtonIsShown = _useButtonShownPredicate == null || _useButtonShownPredicate(Card);
			return containsCard && useButtonIsShown;
		}

		#region updaters

		private void UpdateStickingToLevel()
		{
			// Converts the normalized position to a fractional presenter index; with 5 presenters,
			// 0.5 maps to 2.0.
			var sPos = cardsScrollView.horizontalNormalizedPosition;
			var newValue = sPos * (_activePresenter - 1);

			if (Mathf.Abs(newValue - _stickToIndex) > 0.001f)
			{
				var level = ((float) _stickToIndex) / (_activePresenter - 1);
				cardsScrollView.horizontalNormalizedPosition = (sPos - level) * Mathf.Pow(scrollStickStrength, Time.deltaTime) + level;
			}
			else
			{
				// Within 0.001 of the target the row counts as settled, and clearing the flag
				// makes the event below fire once per settle.
				_scrollStickingAwake = false;
				if (_activePresenter > 0)
				{
					FireCardAtLevelShownEvent(_cardAtLevelPresenters[_showingIndex], Card.Properties, ShowingLevel);
				}
			}
		}

		private void FillCardsScrollView()
		{
			var properties = Card.Properties;
			var startLevel = Card.Level;
			var remainingCardsCount = properties.MaxLevel - startLevel + 1;
			_activePresenter = 0;
			_invisibleLevels = 0;
			_showingIndex = -1;

			// Grows the pool only when needed; a zero or negative amount creates nothing.
			InstantiatePresenters(remainingCardsCount - _cardAtLevelPresenters.Count);

			for (var i = 0; i < remainingCardsCount; i++)
			{
				var presenter = _cardAtLevelPresenters[i];
				presenter.gameObject.SetActive(true);
				presenter.name = cardAtLevelPrefab.name + " lvl " + (startLevel + i);
				presenter.SetCard(properties, i + startLevel, cardsScrollViewport.rect.width);
				// Only the card's current level is shown in color.
				presenter.SetColored(i == 0);
				presenter.ResetFadeOut();
				_activePresenter++;
			}
			for (var i = remainingCardsCount; i < _cardAtLevelPresenters.Count; i++)
			{
				_cardAtLevelPresenters[i].gameObject.SetActive(false);
			}

			// Scrolls back to the start and applies rotations right away. The explicit
			// ShowStatsForIndex(0) covers the case where _autoScrolling kept OnScrollChanged from
			// setting the index.
			cardsScrollView.horizontalNormalizedPosition = 0;
			OnScrollChanged(cardsScrollView.normalizedPosition);
			ShowStatsForIndex(0);
		}

		private void UpdateLevelDependentStats()
		{
			if (Card == null)
			{
				return;
			}

			var properties = Card.Properties;
			var level = Card.Level + _showingIndex - _invisibleLevels;

			SetCardProperty(damagePerSecondElement, Localization.Key("damage_per_second"), Localization.Float(properties.GetDamagePerSecondAtLevel(level), 1));
			SetCardProperty(deployTimeElement, Localization.Key("deploy_time"), Localization.Float(properties.GetDeployTimeAtLevel(level), 1));
			// The XP shown is what reaching the next level grants, the same lookup
			// OnViewShowingAfterUpgrade makes after LevelUp.
			var playerGain = properties.GetXPGainAtLevel(level + 1);
			TextLocalizer.SetOriginalText(playerXpLabel, Localization.Format("{0} {1}", Localization.ToLower(Localization.Key("earn")), Localization.Integer(playerGain)));

			UpdateUpgradeButton();
			UpdateUseButton();
		}

		private void UpdateLevelIndependentStats()
		{
			if (Card == null)
			{
				return;
			}

			var properties = Card.Properties;

			TextLocalizer.SetOriginalText(title, CalrofenLocalizations.GetCardName(properties));
			TextLocalizer.SetOriginalText(description, CalrofenLocalizations.GetCardDescription(properties));
			// Hides the description box when the card has no description text.
			description.gameObject.SetActive(description.text != String.Empty);

			var rarityColor = GlobalUIColors.GetRarityColor(properties.Rarity);
			TextLocalizer.SetOriginalText(rarityLabel, Localization.Format("{0}: {1}", Localization.Key("card_rarity"), Localization.Colored(rarityColor, CalrofenLocalizations.GetRarity(properties.Rarity))));

			var hitPeriod = properties.AttackSpeedInSeconds;
			SetCardProperty(hitSpeedElement, Localization.Key("attack_time"), Localization.Float(hitPeriod, 1));
		}

		private void SetCardProperty(CardPropertyPresenter presenter, Localization.RawString cardName, Localization.RawString value)
		{
			presenter.Init(cardName, value);
		}

		private void OnCurrenciesChanced()
		{
			UpdateUpgradeButton();
		}

		private void UpdateUseButton()
		{
			// Only the card's current level, the first visible presenter, can be used.
			useButton.interactable = _showingIndex == _invisibleLevels && CanUseCard();
		}

		private void UpdateUpgradeButton()
		{
			if (Card.ReachedMaxLevel)
			{
				TextLocalizer.SetOriginalText(upgradeValueLabel, Localization.ToUpper(Localization.Key("production.capacity")), true, false);
				upgradeIconsRoot.SetActive(false);
			}
			else
			{
				TextLocalizer.SetOriginalText(upgradeValueLabel, Localization.Integer(Card.UpgradeCostCoins), true, false);
				upgradeIconsRoot.SetActive(true);
			}

			// Upgrading is offered only from the current level. If an upgrade is possible but
			// coins fall short, the button is disabled and the red variant is shown; both stay off
			// while another level is shown.
			var showingLevelIsUsable = _showingIndex == _invisibleLevels && Card.CanLevelUp();
			var playerCanAffordIt = RootController.Instance.Player.Coins >= Card.UpgradeCostCoins;
			upgradeButton.interactable = showingLevelIsUsable && playerCanAffordIt;
			redUpgradeButton.SetActive(!playerCanAffordIt && showingLevelIsUsable);
		}

		#endregion

		#region Presenters

		private void InstantiatePresenters(int amount)
		{
			for (var i = 0; i < amount; i++)
			{
				var presenter = Instantiate(cardAtLevelPrefab);
				presenter.transform.SetParent(cardsScrollViewContent, false);
				presenter.TraitIcons.InstantiateIcons();
				_cardAtLevelPresenters.Add(presenter);
			}
		}

		#region Events

		/// <summary>
		/// Return callback from the upgrade view; it assumes a presenter exists at _showingIndex +
		/// 1. Example: opened at level 3 with index 0 and no hidden levels, Card.Level becomes 4
		/// and _invisibleLevels becomes 1. ShowStatsForIndex(0) then clamps to 1, the level-4
		/// presenter, and makes it the snap target.
		/// </summary>
		private void OnViewShowingAfterUpgrade(ViewController viewController)
		{
			var player = RootController.Instance.Player;
			player.SpendCoins(Card.UpgradeCostCoins);
			Card.LevelUp();
			player.AddXP(Card.Properties.GetXPGainAtLevel(Card.Level));

			var brighterPresenter = _cardAtLevelPresenters[_showingIndex + 1];
			brighterPresenter.SetColored(true);
			var darkerPresenter = _cardAtLevelPresenters[_showingIndex];
			darkerPresenter.SetColored(false);

			_invisibleLevels++;
			darkerPresenter.FadeOut(1f, null);
			ShowStatsForIndex(_showingIndex);
			// Keeps intermediate scroll positions from overriding the glide to the new index.
			_autoScrolling = true;
		}

		#endregion

		#region Input

		public void OnUseClicked()
		{
			_showTabBarOnHide = false;

			var cardCollectionView = (BaseCardCollectionViewController)NavigationController.Instance.Show(ViewType.CardCollection);
			cardCollectionView.UseCard(Card);
		}

		public void OnCompareClicked()
		{
			_showTabBarOnHide = false;

			var cardCompareView = NavigationController.Instance.Show(ViewType.CardCompare) as CardCompareViewController;
			if (cardCompareView != null)
			{
				cardCompareView.Init(Card, true);
			}
		}

		public void OnUpgradeClicked()
		{
			if (!Card.CanLevelUp())
			{
				return;
			}
			var canAfford = RootController.Instance.Player.Coins >= Card.UpgradeCostCoins;

			if (canAfford)
			{
				_showTabBarOnHide = false;
				var cardUpgradeView = (CardUpgradeView)NavigationController.Instance.Show(ViewType.CardUpgrade);
				cardUpgradeView.ShowCard(Card);
				cardUpgradeView.SetReturnView(Type, false, true, OnViewShowingAfterUpgrade);
			}
			else
			{
				// Not enough coins: an alert with the required amount is shown instead of the
				// upgrade view.
				IXBERO.AlertSystem.AlertController.Instance.Show<BuyMoreCoinsAlert>(alert => alert.SetData(Card.UpgradeCostCoins), null);
			}
		}

		public void OnCloseClicked()
		{
			NavigationController.Instance.Show(NavigationController.LastPagerTab);
		}

		/// <summary>
		/// Called with the scroll rect's normalized position. Each presenter's offset from the
		/// center sets its rotation: with the default widths, an offset of 0.375 gives (0.375 -
		/// 0.25) / 0.25 = 0.5, so 90 degrees, and offsets of 0.5 or more give a full 180, signed by
		/// side. Inactive pooled presenters are rotated too.
		/// </summary>
		public void OnScrollChanged(Vector2 scrollvec)
		{
			var scroll = scrollvec.x * (_activePresenter - 1);

			for (var index = 0; index < _cardAtLevelPresenters.Count; index++)
			{
				var relativeToCenter = index - scroll;
				var rotation = Mathf.Clamp01((Mathf.Abs(relativeToCenter) - cardIdleWidth) / cardRotationWidth);
				var realRotation = Mathf.Clamp(rotation * 180f * Mathf.Sign(relativeToCenter), -180f, 180f);
				_cardAtLevelPresenters[index].SetRotation(realRotation);
			}

			if (!_autoScrolling)
			{
				// Rounds to the nearest presenter so that the stats follow a manual drag.
				var discreteScroll = Mathf.RoundToInt(scroll);
				ShowStatsForIndex(discreteScroll);
			}
		}

		public void OnBeginDrag(BaseEventData data)
		{
			_dragging = true;
			// Stops snapping and any glide, so only the pointer moves the row until OnEndDrag.
			_scrollStickingAwake = false;
			_autoScrolling = false;
		}

		public void OnDrag(BaseEventData baseData)
		{
			var data = baseData as PointerEventData;
			if (data == null)
			{
				return;
			}
			// Divides the pixel delta by the content width times the canvas scale to get a
			// fraction of the content, and negates it so that dragging right moves toward lower
			// indices. Example: 100 px on 2000-unit content at scale 1 changes the position by
			// -0.05.
			var drag = data.delta.x / (cardsScrollViewContent.rect.width * canvas.scaleFactor);
			cardsScrollView.horizontalNormalizedPosition += -drag * scrollSensitivity;
		}

		public void OnEndDrag(BaseEventData baseData)
		{
			var data = baseData as PointerEventData;
			if (data == null)
			{
				return;
			}
			_dragging = false;
			// Resumes snapping to the index that OnScrollChanged picked during the drag.
			_scrollStickingAwake = true;
		}

		/// <summary>
		/// The bound equals the number of presenters filled, since each upgrade raises Card.Level
		/// and _invisibleLevels together. For example, level 3 of 5 allows indices up to 2.
		/// </summary>
		public void ScrollLeft()
		{
			var index = _showingIndex + 1;
			if (index >= Card.MaxLevel - Card.Level + 1 + _invisibleLevels)
			{
				return;
			}
			// Cleared here and set again by ShowStatsForIndex when the target changes.
			_scrollStickingAwake = false;
			_autoScrolling = true;
			ShowStatsForIndex(index);
		}

		public void ScrollRight()
		{
			var index = _showingIndex - 1;
			// Levels faded out after upgrades cannot be scrolled back to.
			if (index < _invisibleLevels)
			{
				return;
			}
			_scrollStickingAwake = false;
			_autoScrolling = true;
			ShowStatsForIndex(index);
		}

		#endregion

		#endregion
	}
}
