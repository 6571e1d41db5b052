/*
 * Runs the bottom tab bar as a scene singleton. Awake builds two-way maps between views and
 * TabBarButtons, so a click is turned into NavigationController.Show, and the pager position is
 * turned back into the highlighted button. SlideOut and SlideIn drive animator triggers and keep
 * two flags. One flag changes at once, and IsFullyShown changes only after the show animation
 * delay. Badge state is computed in Start and OnEnable, then recomputed from game events
 * subscribed in Start and removed in OnDestroy. The pager subscription follows enable and disable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IXBERO.Localization;
using IXBERO.UI;
using TCG.CardPacks;
using TCG.Controller;
using TCG.ExtensionMethods;
using TCG.IAP;
using TCG.Model;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.UI
{
    public sealed class TabBarController : UIBehaviourSingleton<TabBarController>
    {
        [SerializeField]
        NavigationController navigationController;
        [SerializeField]
        List<TabBarButton> tabButtons;
        [SerializeField]
        TabBarButton tournamentButton;
        [SerializeField]
        TabBarButton cardsButton;
        [SerializeField]
        TabBarButton storeButton;
        [SerializeField]
        TabBarButton campaignButton;
        [SerializeField]
        HorizontalOrVerticalLayoutGroup buttons;
        [SerializeField]
        CanvasGroup canvasGroup;
        [SerializeField]
        Animator animator;

        /// <summary>
        /// Seconds waited after the SlideIn trigger before IsFullyShown turns true and
        /// OnDidShowEvent fires.
        /// </summary>
        const float ShowAnimationDuration = 0.25f;

        TabBarButton _activeButton;
        Dictionary<ViewController.ViewType, TabBarButton> _viewToButton;
        Dictionary<TabBarButton, ViewController.ViewType> _buttonToView;
        /// <summary>
        /// Both flags start true, so the bar counts as visible until SlideOut is first called.
        /// </summary>
        bool _barIsShowingOrSlidingIn = true;
        bool _barIsFullyShown = true;

        public event Action OnWillHideEvent;
        void FireOnWillHideEvent()
        {
            if (OnWillHideEvent != null)
            {
                OnWillHideEvent();
            }
        }

        public event Action OnDidShowEvent;
        void FireOnDidShowEvent()
        {
            if (OnDidShowEvent != null)
            {
                OnDidShowEvent();
            }
        }

        /// <summary>
        /// True only after a SlideIn delay has elapsed or before any SlideOut.
        /// CardPackDiscountTutorial checks it before drawing the store badge and pointer.
        /// </summary>
        public bool IsFullyShown
        {
            get { return _barIsFullyShown; }
        }

        public CanvasGroup CanvasGroup
        {
            get { return canvasGroup; }
        }

        protected override void Awake()
        {
            base.Awake();

            _viewToButton = new Dictionary<ViewController.ViewType, TabBarButton>();

            // Buttons are keyed by their Type. If two buttons share a Type, the later one
            // overwrites the earlier.
            foreach (var button in tabButtons)
            {
                _viewToButton[button.Type] = button;
            }

            _buttonToView = new Dictionary<TabBarButton, ViewController.ViewType>();
            // The reverse map is built from the deduplicated map, so every button passed to
            // OnButtonClicked must have a unique Type or its lookup throws KeyNotFoundException.
            foreach (var viewType in _viewToButton.Keys)
            {
                _buttonToView[_viewToButton[viewType]] = viewType;
            }
        }

        protected override void Start()
        {
            base.Start();

            // Badges are computed once before subscribing, so they are correct even if no change
            // event ever fires.
            OnPlayerCardsChanged();
            UpdateTournamentBadge();
            UpdateCampaignBadge();

            UIBehaviourSingleton<NavigationController>.Instance.ViewShownEvent += OnViewShown;

            RootController.Instance.Player.CardsChangedEvent += OnPlayerCardsChanged;
            RootController.Instance.Player.LevelChangedEvent += OnPlayerLevelChanged;
            RootController.Instance.ShopController.CardShopItemsChangedEvent += OnShopCardsChanged;
            RootController.Instance.ShopController.CardsSeenByPlayerChangedEvent += OnCardsSeenByPlayerChanged;
            RootController.Instance.CardPackController.FreePackAvailableChangedEvent += OnFreePackAvailableChanged;
            RootController.Instance.CardPackController.VictoryPackAvailableChangedEvent += OnVictoryPackAvailableChanged;
            RootController.Instance.GameSparksControllerGame.TournamentController.TournamentSeenByPlayerChanged += UpdateTournamentBadge;
            RootController.Instance.GameSparksControllerGame.TournamentController.RewardsController.PendingRewardsChangedEvent += UpdateTournamentBadge;
            RootController.Instance.EnduranceController.EnduranceSeenByPlayerChanged += UpdateCampaignBadge;
        }

        protected override void OnDestroy()
        {
            RootController.Instance.Player.CardsChangedEvent -= OnPlayerCardsChanged;
            RootController.Instance.Player.LevelChangedEvent -= OnPlayerLevelChanged;
            RootController.Instance.ShopController.CardShopItemsChangedEvent -= OnShopCardsChanged;
            RootController.Instance.ShopController.CardsSeenByPlayerChangedEvent -= OnCardsSeenByPlayerChanged;
            RootController.Instance.CardPackController.FreePackAvailableChangedEvent -= OnFreePackAvailableChanged;
            RootController.Instance.CardPackController.VictoryPackAvailableChangedEvent -= OnVictoryPackAvailableChanged;
            RootController.Instance.GameSparksControllerGame.TournamentController.TournamentSeenByPlayerChanged -= UpdateTournamentBadge;
            RootController.Instance.GameSparksControllerGame.TournamentController.RewardsController.PendingRewardsChangedEvent -= UpdateTournamentBadge;
            RootController.Instance.EnduranceController.EnduranceSeenByPlayerChanged -= UpdateCampaignBadge;

            // NavigationController may already be destroyed during teardown, so its unsubscription
            // is guarded by IsAvailable.
            if (UIBehaviourSingleton<NavigationController>.IsAvailable)
            {
                UIBehaviourSingleton<NavigationController>.Instance.ViewShownEvent -= OnViewShown;
            }

            base.OnDestroy();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // The pager handler is tied to the enabled lifetime, and the shop badge is recomputed
            // on every enable.
            navigationController.PagerPositionChangedEvent += OnPagerPositionChanged;
            UpdateShopButtonBadge();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            navigationController.PagerPositionChangedEvent -= OnPagerPositionChanged;
        }

        public void OnButtonClicked(TabBarButton button)
        {
            navigationController.Show(_buttonToView[button]);
        }

        public void ShowView(ViewController.ViewType viewType)
        {
            navigationController.Show(viewType);
        }

        /// <summary>
        /// Repeated calls are no-ops. Both flags clear at once, buttons are disabled, and
        /// OnWillHideEvent fires right after the animation is triggered.
        /// </summary>
        public void SlideOut()
        {
            if (_barIsShowingOrSlidingIn == false)
            {
                return;
            }

            _barIsShowingOrSlidingIn = false;
            _barIsFullyShown = false;
            ToggleNavigationButtons(false);
            animator.SetTrigger("SlideOut");
            FireOnWillHideEvent();
        }

        /// <summary>
        /// Only the showing flag is set now. IsFullyShown and OnDidShowEvent wait for
        /// CoFireShownEventAfterDelay, so listeners act only once the bar is in place.
        /// </summary>
        public void SlideIn()
        {
            if (_barIsShowingOrSlidingIn == true)
            {
                return;
            }
            _barIsShowingOrSlidingIn = true;
            ToggleNavigationButtons(true);
            animator.SetTrigger("SlideIn");
            StartCoroutine(CoFireShownEventAfterDelay(ShowAnimationDuration));
        }

        IEnumerator CoFireShownEventAfterDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            _barIsFullyShown = true;
            FireOnDidShowEvent();
        }

        /// <summary>
        /// The count is the number of found cards that can level up plus the newly added cards. For
        /// example, 3 upgradable cards and 2 new ones show "5". With enabled false, or a count of
        /// 0, the badge is hidden.
        /// </summary>
        public void UpdateCardButtonBadge(bool enabled)
        {
            int count = 0;
            var player = RootController.Instance.Player;
            foreach (var card in player.FoundCardCollection)
            {
                if (card.CanLevelUp())
                {
                    count++;
                }
            }
            count += player.NewlyAddedCards.Count;

            cardsButton.SetBadge(count > 0 && enabled, Localization.Integer(count));
        }

        /// <summary>
        /// The legendary badge takes priority over the plain one. On a legendary day with unseen
        /// legendary cards and a free pack, only the special badge shows. Once those cards are
        /// seen, the free or victory pack turns the plain badge on.
        /// </summary>
        public void UpdateShopButtonBadge()
        {
            ShopController shopController = RootController.Instance.ShopController;
            CardPackRootController cardpackController = RootController.Instance.CardPackController;
            bool showLegendarySpecialBadge = shopController.IsStateInLegendaryDay && !shopController.LegendaryCardsSeenByPlayer;
            bool showStoreBadge = !showLegendarySpecialBadge && (cardpackController.FreePackAvailable || cardpackController.VictoriesPackAvailable);

            storeButton.SetSpecialExclamationBadge(showLegendarySpecialBadge);
            storeButton.SetExclamationBadge(showStoreBadge);
        }

        void ToggleNavigationButtons(bool isActive)
        {
            foreach (var button in tabButtons)
            {
                button.ToggleButton(isActive);
            }
        }

        /// <summary>
        /// The previous button is deactivated before the new one is activated. Passing null clears
        /// the highlight.
        /// </summary>
        void SetButtonActive(TabBarButton button)
        {
            if (_activeButton != null)
            {
                _activeButton.SetButtonActive(false);
            }

            _activeButton = button;

            if (_activeButton != null)
            {
                _activeButton.SetButtonActive(true);
            }
        }

        /// <summary>
        /// Showing the collection view recomputes the card badge, because cards may have changed
        /// while it was hidden.
        /// </summary>
        void OnViewShown(ViewController view)
        {
            if (view.Type == ViewController.ViewType.CardCollection)
            {
                OnPlayerCardsChanged();
            }
        }

        public void UpdateTournamentBadge()
        {
            var controller = RootController.Instance.GameSparksControllerGame.TournamentController;
            // A badge is shown when the tournament is unlocked but not yet seen, or when rewards
            // are pending.
            bool tournamentUnseen = !controller.UnlockedSeenByPlayer && controller.IsUnlocked;
            bool pendingRewards = RootController.Instance.GameSparksControllerGame.TournamentController.RewardsController.HasPendingRewards;
            tournamentButton.SetExclamationBadge(tournamentUnseen || pendingRewards);
        }

        void UpdateCampaignBadge()
        {
            var controller = RootController.Instance.EnduranceController;
            bool enduranceUnseen = !controller.UnlockedSeenByPlayer && controller.IsUnlocked;
            campaignButton.SetExclamationBadge(enduranceUnseen);
        }

        void OnPlayerCardsChanged()
        {
            UpdateCardButtonBadge(true);
        }

        /// <summary>
        /// The position arguments are ignored, and only the most visible view matters. A view with
        /// no mapped button leaves the current highlight unchanged.
        /// </summary>
        void OnPagerPositionChanged(float oldPosition, float newPosition)
        {
            TabBarButton button;
            if (_viewToButton.TryGetValue(navigationController.MostVisibleView.Type, out button))
            {
                SetButtonActive(button);
            }
        }

        void OnShopCardsChanged()
        {
            UpdateShopButtonBadge();
        }

        void OnCardsSeenByPlayerChanged()
        {
            UpdateShopButtonBadge();
        }

        void OnVictoryPackAvailableChanged()
        {
            UpdateShopButtonBadge();
        }

        void OnFreePackAvailableChanged()
        {
            UpdateShopButtonBadge();
        }

        /// <summary>
        /// Both badges read IsUnlocked, so both are recomputed whenever the player level changes.
        /// The level values themselves are unused.
        /// </summary>
        void OnPlayerLevelChanged(int oldLevel, int newLevel)
        {
            UpdateCampaignBadge();
            UpdateTournamentBadge();
        }
    }
}
