/*
 * Base of the card collection screens: a battle deck in two rows of presenters and a scrolling
 * list of the other cards, built from pooled presenters. A click on a card opens its menu (info,
 * level up, use); "use" enters the preview mode, in which the card to use floats above the deck
 * and a click on a deck card swaps the two in the view's BattleDeck. The preview's use
 * animation ends in TurnOffPreview and UpdatePresentersAfterSwitch, which rebuild the lists; a
 * click anywhere else cancels. Subclasses decide what the lists hold, how a card is initialised and
 * which menu buttons show. Three predicates, set by tutorials, limit which cards can be clicked
 * and where the info and use buttons appear; null allows everything.
 */
using System;
using System.Collections.Generic;
using IXBERO;
using IXBERO.AlertSystem;
using TCG.Controller;
using TCG.ExtensionMethods;
using TCG.Model;
using TCG.Properties;
using TCG.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.UI
{
    public abstract class BaseCardCollectionViewController : ViewController
    {
        private static readonly int UseTriggerHash = Animator.StringToHash("Use");

        /// <summary>
        /// Raised when using a card is cancelled, the counterpart of the subclass's
        /// StartedUsingCardEvent.
        /// </summary>
        public event Action CancelledUsingCardEvent;

        [SerializeField, Header("Lists")] protected ScrollToPosition scrollToPosition;
        [SerializeField] protected ScrollRect cardsList;
        [SerializeField] protected SortOrderController sortOrderController;
        [SerializeField] protected CardCollectionSection collectionSection;
        [SerializeField] protected BaseCollectionCardPresenter cardPrefab;
        [SerializeField] protected Transform topBattleDeckRow;
        [SerializeField] protected Transform bottomBattleDeckRow;

        [SerializeField, Header("Preview")] private GameObject preview;
        [SerializeField] private UIBareCardPresenter previewCard;
        [SerializeField] private Animator previewAnimator;

        protected readonly List<BaseCollectionCardPresenter> _battleDeckPresenters = new List<BaseCollectionCardPresenter>();
        protected Pool<BaseCollectionCardPresenter> _collectionPresenters;

        /// <summary>
        /// While true, FillCardCollection leaves the deck rows as they are.
        /// </summary>
        protected bool _deckSortingIsDirty;

        protected BaseCollectionCardPresenter _lastSelectedCardPresenter;
        protected BaseCollectionCardPresenter _selectedCardPresenter;

        protected Predicate<PlayerCard> _cardClickAllowedPredicate;
        protected Predicate<PlayerCard> _infoButtonShownPredicate;
        protected Predicate<PlayerCard> _useButtonShownPredicate;

        /// <summary>
        /// The card waiting to be swapped into the deck; null outside the preview mode.
        /// </summary>
        private PlayerCard _cardToUse;

        protected TCG.Model.Player Player
        {
            get { return RootController.Instance.Player; }
        }

        protected abstract BattleDeck BattleDeck { get; }

        public bool IsUsingCard
        {
            get { return _cardToUse != null; }
        }

        #region ViewController

        protected override void Awake()
        {
            base.Awake();
            _collectionPresenters = new Pool<BaseCollectionCardPresenter>(CreateCollectionPresenter);
        }

        protected override void Start()
        {
            base.Start();
            if (sortOrderController != null)
            {
                sortOrderController.SortOrderChangedEvent += OnSortOrderChanged;
            }
        }

        protected override void OnDestroy()
        {
            if (sortOrderController != null)
            {
                sortOrderController.SortOrderChangedEvent -= OnSortOrderChanged;
            }
            base.OnDestroy();
        }

        protected override void OnShowing()
        {
            base.OnShowing();
            ForceResetView();
            FillCardCollection();
            Player.DeckChangedEvent += OnDeckChanged;
        }

        protected override void OnHiding()
        {
            base.OnHiding();
            Player.DeckChangedEvent -= OnDeckChanged;
            ForceResetView();
        }

        #endregion

        #region Public API

        public virtual void UseCard(PlayerCard card)
        {
            DeselectCard();
            _cardToUse = card;
            TurnOnPreviewFromDeck();
        }

        public virtual void UpdatePresentersAfterSwitch()
        {
            _cardToUse = null;
            _deckSortingIsDirty = false;
            FillCardCollection();
        }

        public virtual void TurnOffPreview()
        {
            if (preview != null)
            {
                preview.SetActive(false);
            }

            foreach (var presenter in _battleDeckPresenters)
            {
                presenter.ToggleWiggle(false);
            }

            ShowCardCollection(true);

            // A use from card info left the tab bar out; it comes back when the use ends.
            if (TabBarController.IsAvailable)
            {
                TabBarController.Instance.SlideIn();
            }
        }

        public void CardClicked(BaseCollectionCardPresenter presenter)
        {
            var card = presenter.Card;
            if (_cardClickAllowedPredicate != null && !_cardClickAllowedPredicate(card))
            {
                return;
            }

            if (_cardToUse != null)
            {
                // In the preview only deck cards take the card to use; any other click cancels.
                if (_battleDeckPresenters.Contains(presenter))
                {
                    SwitchCardIntoDeck(presenter);
                }
                else
                {
                    CancelUseCard();
                }

                return;
            }

            if (!CardCanBeClicked(presenter))
            {
                return;
            }

            if (_selectedCardPresenter == presenter)
            {
                DeselectCard();
                return;
            }

            DeselectCard();
            OpenCardMenu(presenter);
        }

        /// <summary>
        /// Owned cards open the card info screen; cards not owned yet get the small info popup.
        /// </summary>
        public void OpenCardPopup(BaseCollectionCardPresenter presenter)
        {
            var card = presenter.Card;
            DeselectCard();

            if (PlayerOwnsCard(card))
            {
                var infoView = (CardInfoViewController)NavigationController.Instance.Show(ViewType.CardInfo);
                infoView.Init(card, _useButtonShownPredicate);
            }
            else
            {
                AlertController.Instance.Show<MinimalCardInfoAlert>(alert => alert.Init(card.Properties, card.Level));
            }
        }

        public void CardUseClicked(BaseCollectionCardPresenter presenter)
        {
            UseCard(presenter.Card);
        }

        public void CancelUseCard()
        {
            if (_cardToUse != null)
            {
                CancelSwitch();
            }
        }

        public void DeselectCard()
        {
            if (_selectedCardPresenter != null)
            {
                _selectedCardPresenter.CloseMenu();
                _selectedCardPresenter = null;
            }
        }

        public void ScrollToCard(PlayerCard card)
        {
            cardsList.enabled = true;
            scrollToPosition.ScrollToRect(GetCardPresenterRect(card));
        }

        public void SetInteractionAllowedPredicate(Predicate<PlayerCard> cardClickAllowed, Predicate<PlayerCard> infoButtonShown, Predicate<PlayerCard> useButtonShown)
        {
            _cardClickAllowedPredicate = cardClickAllowed;
            _infoButtonShownPredicate = infoButtonShown;
            _useButtonShownPredicate = useButtonShown;
        }

        #endregion

        #region Subclass hooks

        protected abstract void OpenCardMenu(BaseCollectionCardPresenter presenter);

        protected abstract void InitCard(PlayerCard card, BaseCollectionCardPresenter cardPresenter);

        protected abstract void EnsureBattleDeckPresenters();

        protected abstract void FillCardCollection();

        protected abstract bool CardCanBeClicked(BaseCollectionCardPresenter clickedCard);

        protected virtual void TurnOnPreviewFromDeck()
        {
            ShowCardCollection(false);

            if (preview != null)
            {
                preview.SetActive(true);
                previewCard.SetCard(_cardToUse);
            }

            foreach (var presenter in _battleDeckPresenters)
            {
                presenter.ToggleWiggle(true);
            }

            cardsList.enabled = true;
            scrollToPosition.CancelScrollRoutine();
            scrollToPosition.ScrollTo(Vector2.up);
        }

        protected virtual void ForceResetView()
        {
            DeselectCard();
            if (_cardToUse != null)
            {
                CancelSwitch();
            }
        }

        protected virtual void CancelSwitch()
        {
            _cardToUse = null;
            TurnOffPreview();
            CancelledUsingCardEvent.Fire();
        }

        protected virtual void ShowCardCollection(bool show)
        {
            collectionSection.SetVisible(show);
        }

        #endregion

        #region Filling

        /// <summary>
        /// Puts the deck's cards into the eight deck presenters; slots past the deck's end are
        /// hidden.
        /// </summary>
        protected void FillDeck()
        {
            EnsureBattleDeckPresenters();
            var deck = BattleDeck;
            for (int i = 0; i < _battleDeckPresenters.Count; i++)
            {
                var presenter = _battleDeckPresenters[i];
                var card = i < deck.Count ? deck[i] : null;
                presenter.gameObject.SetActive(card != null);
                InitCard(card, presenter);
            }
        }

        /// <summary>
        /// Adds one pooled presenter per card name to the section, in the given order. Owned
        /// cards show the player's copy; the others a level 1 card.
        /// </summary>
        protected void FillList(List<string> cardNames, CardCollectionSection section)
        {
            foreach (var cardName in cardNames)
            {
                var card = Player.GetCardByName(cardName) ?? new PlayerCard(cardName);
                var presenter = _collectionPresenters.Take();
                presenter.gameObject.SetActive(true);
                section.AddCard(presenter.gameObject);
                presenter.transform.SetAsLastSibling();
                InitCard(card, presenter);
            }

            section.SetVisible(cardNames.Count > 0);
        }

        protected bool PlayerOwnsCard(PlayerCard card)
        {
            return card != null && Player.GetCardByName(card.Name) != null;
        }

        /// <summary>
        /// Orders owned cards by the chosen sort criterium, highest first, and then as
        /// DefaultCardComparer does.
        /// </summary>
        protected int OwnedCardComparer(PlayerCard lhs, PlayerCard rhs)
        {
            var criterium = sortOrderController != null ? sortOrderController.CurrentSortOrder : SortCriterium.Rarity;
            int result = SortOrderController.GetValue(rhs, criterium).CompareTo(SortOrderController.GetValue(lhs, criterium));
            return result != 0 ? result : DefaultCardComparer(lhs.Properties, rhs.Properties);
        }

        /// <summary>
        /// Rarity, then energy cost, both ascending, then the name.
        /// </summary>
        protected int DefaultCardComparer(CardProperties lhs, CardProperties rhs)
        {
            int result = ((int)lhs.Rarity).CompareTo((int)rhs.Rarity);
            if (result == 0)
            {
                result = lhs.EnergyCost.CompareTo(rhs.EnergyCost);
            }

            return result != 0 ? result : string.CompareOrdinal(lhs.BaseKey, rhs.BaseKey);
        }

        protected BaseCollectionCardPresenter GetPresenter(PlayerCard card)
        {
            if (card == null)
            {
                return null;
            }

            foreach (var presenter in _battleDeckPresenters)
            {
                if (presenter.gameObject.activeSelf && presenter.Card != null && presenter.Card.Name == card.Name)
                {
                    return presenter;
                }
            }

            if (_collectionPresenters != null)
            {
                foreach (var presenter in _collectionPresenters.Taken)
                {
                    if (presenter.Card != null && presenter.Card.Name == card.Name)
                    {
                        return presenter;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The card presenter's rectangle in world space, or an empty one when the card has no
        /// presenter.
        /// </summary>
        protected Rect GetCardPresenterRect(PlayerCard card)
        {
            var presenter = GetPresenter(card);
            return presenter != null ? ((RectTransform)presenter.transform).GetWorldRect() : new Rect();
        }

        #endregion

        private BaseCollectionCardPresenter CreateCollectionPresenter()
        {
            var instance = Instantiate(cardPrefab.gameObject);
            instance.transform.SetParent(collectionSection.transform, false);
            return instance.GetComponent<BaseCollectionCardPresenter>();
        }

        private void SwitchCardIntoDeck(BaseCollectionCardPresenter deckPresenter)
        {
            var cardToUse = _cardToUse;
            Player.SwapCardInDeck(BattleDeck, cardToUse, deckPresenter.Card);
            InitCard(cardToUse, deckPresenter);

            // The preview's use animation ends in PreviewCard.OnUseAnimationFinish; without an
            // animator the switch finishes at once.
            if (previewAnimator != null && previewAnimator.isActiveAndEnabled)
            {
                previewAnimator.SetTrigger(UseTriggerHash);
            }
            else
            {
                TurnOffPreview();
                UpdatePresentersAfterSwitch();
            }
        }

        private void OnDeckChanged()
        {
            if (_cardToUse == null)
            {
                FillCardCollection();
            }
        }

        private void OnSortOrderChanged()
        {
            DeselectCard();
            FillCardCollection();
        }
    }
}
