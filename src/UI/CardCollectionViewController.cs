/*
 * Fills a scrolling card screen with three groups: the active battle deck in eight fixed slots,
 * owned cards that are not in the deck, sorted by OwnedCardComparer, and unowned cards split into
 * one section per unlock territory. Showing the screen starts a coroutine walk over the player's
 * newly added cards, but only once the deck, new-cards and upgrade tutorials are done. The walk
 * goes in rarity order. Each step subscribes to the scroll helper's finished event, centers the
 * card, waits for that event and then waits for the presenter's new-card animation. A click
 * catcher stays active for the whole walk. Card menus and card availability depend on ownership
 * and on the highest unlocked campaign territory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TCG.Controller;
using TCG.Model;
using TCG.Properties;
using TCG.Tutorial;
using IXBERO.Localization;
using TCG.Utilities;
using UnityEngine;
using UnityEngine.UI;
using TCG.ExtensionMethods;

namespace TCG.UI
{
  public class CardCollectionViewController : BaseCardCollectionViewController
  {
    /// <summary>
    /// Raised after the base class starts using a card and the deck selection buttons are disabled;
    /// UpdatePresentersAfterSwitch and CancelSwitch turn those buttons back on.
    /// </summary>
    public event Action StartedUsingCardEvent;

    [SerializeField]
    private CardCollectionSection[] battlegroundSections;

    [SerializeField]
    private DeckSelectionController deckSelectionController;

    [SerializeField]
    private GameObject clickCatcher;
    /// <summary>
    /// Handle of the running ShowNewCards walk, kept so StopShowingNewCards can stop it; null when
    /// no walk is running.
    /// </summary>
    private	IEnumerator _showingNewCardsRoutine;
    /// <summary>
    /// Handle of the current per-card step. ShowNewCard sets it to null when it finishes, and
    /// ShowNewCards waits for that null before the next card, so nulling it in
    /// OnShowNewCardsClicked also moves the walk on.
    /// </summary>
    private IEnumerator _newCardAnimationRoutine;

    /// <summary>
    /// Set by _onScrollFinished when the scroll to the current new card ends; ShowNewCard clears it
    /// before scrolling and waits until it is set.
    /// </summary>
    private bool _iterateNewCards;
    /// <summary>
    /// Created once per walk in ShowNewCards; the same delegate instance is added and removed, so
    /// each -= finds the handler that was added.
    /// </summary>
    private Action _onScrollFinished;

    public override ViewController.ViewType Type
    {
      get { return ViewController.ViewType.CardCollection; }
    }

    public SortCriterium SelectedProperty
    {
      get { return SortOrderController.CurrentSortOrder; }
    }

    public ScrollToPosition ScrollToPosition
    {
      get { return scrollToPosition; }
    }

    public ScrollRect ScrollRect
    {
      get { return cardsList; }
    }

    public SortOrderController SortOrderController
    {
      get { return sortOrderController; }
    }

    public DeckSelectionController DeckSelectionController
    {
      get { return deckSelectionController; }
    }

    protected override BattleDeck BattleDeck
    {
      get { return Player.ActiveBattleDeck; }
    }

    protected override void Start()
    {
      base.Start();
      UpdateSectionTexts();
      SetInteractionAllowedPredicate(null, null, null);
    }

    protected override void OnShown()
    {
      base.OnShown();

      var tutorial = RootController.Instance.TutorialController;

      // The upgrade tutorial is not required when no card is upgradable. If the walk does not run,
      // the new cards are only marked seen.
      if (tutorial.HasFinishedTutorial("DeckViewTutorial") &&
          tutorial.HasFinishedTutorial("NewCardsInDeckTutorial") &&
          (tutorial.HasFinishedTutorial("UpgradeCardsTutorial") ||
           Player.GetUpgradableCards().Count == 0))
      {
        StartShowingNewCards();
      }
      else
      {
        Player.SetNewlyAddedCardsSeen();
      }
    }

    public override void UseCard(PlayerCard card)
    {
      base.UseCard(card);

      DeckSelectionController.SetButtonsEnabled(false);
      StartedUsingCardEvent.Fire();
    }

    public override void UpdatePresentersAfterSwitch()
    {
      base.UpdatePresentersAfterSwitch();
      DeckSelectionController.SetButtonsEnabled(true);
    }

    public override void TurnOffPreview()
    {
      base.TurnOffPreview();
      SetSectionsVisible(true);
    }

    protected override void OpenCardMenu(BaseCollectionCardPresenter presenter)
    {
      _lastSelectedCardPresenter = presenter;
      _selectedCardPresenter = presenter;
      // Level-up and info share one menu slot: the info flag is passed when the card cannot level
      // up, the level-up flag when it can, each only if the info predicate allows it (a null
      // predicate allows it). Use also needs the card to be owned and more than eight found cards,
      // one more than the deck's eight slots.
      bool canLevelUp = presenter.Card.CanLevelUp();
      bool canInfo = _infoButtonShownPredicate == null || _infoButtonShownPredicate(presenter.Card);
      bool canUse = PlayerOwnsCard(presenter.Card) &&
                    RootController.Instance.Player.FoundCardCollection.Count > 8 &&
                    (_useButtonShownPredicate == null || _useButtonShownPredicate(presenter.Card));
      ((CollectionCardPresenter)_selectedCardPresenter).OpenMenu(canUse, !canLevelUp && canInfo, canLevelUp && canInfo);
    }

    protected override void TurnOnPreviewFromDeck()
    {
      base.TurnOnPreviewFromDeck();
      deckSelectionController.gameObject.SetActive(false);
      SetSectionsVisible(false);
    }

    protected override void ForceResetView()
    {
      base.ForceResetView();
      StopShowingNewCards();
    }

    protected override void CancelSwitch()
    {
      base.CancelSwitch();
      DeckSelectionController.SetButtonsEnabled(true);
    }

    protected override void InitCard(PlayerCard card, BaseCollectionCardPresenter cardPresenter)
    {
      if (card != null && cardPresenter != null)
      {
        cardPresenter.Init(this);
        cardPresenter.SetCard(card);
        // Three flags: owned, unlock territory already reached, and unlock territory at most one
        // past the highest unlocked territory.
        cardPresenter.SetAvailable(PlayerOwnsCard(card), CanCardBeFound(card.Properties), CanCardBeFoundInNextTerritory(card.Properties));
        cardPresenter.ToggleDpsIcon(SelectedProperty == SortCriterium.DamagePerSecond);
        cardPresenter.CloseMenu();
      }
    }

    protected override void EnsureBattleDeckPresenters()
    {
      // Presenters are built only once. Indices 0–3 go to the top row and 4–7 to the bottom row,
      // giving the eight deck slots.
      if (_battleDeckPresenters.Count == 0)
      {
        for (int i = 0; i < 8; i++)
        {
          var cardPresenter = Instantiate(cardPrefab.gameObject);
          cardPresenter.transform.SetParent((i < 4 ? topBattleDeckRow : bottomBattleDeckRow), false);
          _battleDeckPresenters.Add(cardPresenter.GetComponent<CollectionCardPresenter>());
        }
      }
    }

    protected override void ShowCardCollection(bool show)
    {
      base.ShowCardCollection(show);
      deckSelectionController.gameObject.SetActive(show);
    }

    protected override void FillCardCollection()
    {
      // The deck slots are refilled only while _deckSortingIsDirty is false.
      if (!_deckSortingIsDirty)
      {
        FillDeck();
      }
      // Every pooled presenter is returned before the sections are refilled; presenters still in
      // Available at the end are hidden.
      _collectionPresenters.ReturnAll(null);
      var ownedCards = new List<PlayerCard>(Player.FoundCardCollection);
      var ownedButNotInDeckCards = new List<PlayerCard>(Player.FoundUnchosenCardCollectionInActiveDeck);
      ownedButNotInDeckCards.Sort(OwnedCardComparer);
      FillList(ownedButNotInDeckCards.ConvertAll(x => x.Name), collectionSection);

      var campaignProperties = new CampaignProperties();
      var allCards = CardProperties.AllCardProperties;
      List<List<CardProperties>> battlegroundCardsNotOwned = new List<List<CardProperties>>();
      // A mismatch is only logged. The fill loop below stops at the shorter of the two counts, so
      // extra territories get no section and extra sections get no FillList call.
      if (campaignProperties.TerritoryCount != battlegroundSections.Length)
      {
        Debug.LogErrorFormat("The number of territories ({0}) doesn't match the number of linked battleground parents ({1}).",
            campaignProperties.TerritoryCount, battlegroundSections.Length);
      }
      for (int i = 0; i < campaignProperties.TerritoryCount; i++)
      {
        battlegroundCardsNotOwned.Add(new List<CardProperties>());
      }

      for (int i = 0; i < allCards.Count; i++)
      {
        var card = allCards[i];

        // Owned cards are matched by Name against BaseKey; matches are skipped because they
        // already show in the deck or the collection section.
        var found = ownedCards.Exists(x => x.Name == card.BaseKey);

        if (found == false)
        {
          // UnlockTerritory is 1-based, so territory 1 maps to list 0. With 5 territories, a value
          // of 6 gives index 5, which is not below 5, so the card is logged and left out.
          if (card.UnlockTerritory - 1 < battlegroundCardsNotOwned.Count)
          {
            battlegroundCardsNotOwned[card.UnlockTerritory - 1].Add(card);
          }
          else
          {
            Debug.LogErrorFormat("'{0}' has an UnlockTerritory property of {1}, which is larged than the number of territories ({2}).",
              card.BaseKey, card.UnlockTerritory, campaignProperties.TerritoryCount);
          }
        }
      }

      for (int i = 0; i < battlegroundCardsNotOwned.Count && i < battlegroundSections.Length; i++)
      {
        battlegroundCardsNotOwned[i].Sort(DefaultCardComparer);
        FillList(battlegroundCardsNotOwned[i].ConvertAll(x => x.BaseKey), battlegroundSections[i]);
      }

      foreach (var entry in _collectionPresenters.Available)
      {
        entry.gameObject.SetActive(false);
      }
    }

    protected override bool CardCanBeClicked(BaseCollectionCardPresenter clickedCard)
    {
      // An unowned card can still be clicked once its unlock territory has been reached.
      return PlayerOwnsCard(clickedCard.Card)
             || CanCardBeFound(clickedCard.Card.Properties);
    }

    public void OnShowNewCardsClicked()
    {
      // Skips the current card. Stopping its step and nulling the handle lets the ShowNewCards
      // loop start the next card on its next frame.
      if (_newCardAnimationRoutine != null)
      {
        StopCoroutine(_newCardAnimationRoutine);
      }
      ScrollToPosition.ScrollAnimationFinishedEvent -= _onScrollFinished;
      _newCardAnimationRoutine = null;
    }

    public Vector3 GetCardPosition(PlayerCard card)
    {
      var rect = GetCardPresenterRect(card);
      // Top-left corner of the presenter rect, built from xMin and yMax.
      var pos = new Vector3(rect.xMin, rect.yMax, 0);
      return pos;
    }

    public RectTransform GetCardSize(PlayerCard card)
    {
      var presenter = GetPresenter(card);
      if (presenter != null)
      {
        return presenter.GetComponent<RectTransform>();
      }

      // When the card has no presenter, the prefab's RectTransform is returned instead; it gives
      // the card's size but not its position.
      return cardPrefab.GetComponent<RectTransform>();
    }

    public void ScrollToCard(PlayerCard card)
    {
      base.ScrollToCard(card);
    }

    public void ScrollToCardCentered(PlayerCard card)
    {
      ScrollRect.enabled = true;
      var worldRect = GetCardPresenterRect(card);
      ScrollToPosition.ScrollToCenterRect(worldRect);
    }

    public void ScrollToDeck(float durationSeconds = -1)
    {
      ScrollRect.enabled = true;
      ScrollToPosition.CancelScrollRoutine();
      // Vector2.up is normalized position (0, 1), the top of the content. A negative duration uses
      // the helper's default duration.
      ScrollToPosition.ScrollTo(Vector2.up, durationSeconds);
    }



    private int CardRarityComparer(PlayerCard lhs, PlayerCard rhs)
    {
      // Subtracting enum values sorts by ascending rarity value, so lower values come first.
      return (int)lhs.Rarity - (int)rhs.Rarity;
    }

    private void StartShowingNewCards()
    {
      // Any earlier walk is stopped first. The cards are marked seen as soon as the walk starts,
      // not when it ends.
      StopShowingNewCards();
      StartCoroutine(_showingNewCardsRoutine = ShowNewCards(Player.NewlyAddedCards));
      Player.SetNewlyAddedCardsSeen();
    }

    private void StopShowingNewCards()
    {
      if (_showingNewCardsRoutine != null)
      {
        StopCoroutine(_showingNewCardsRoutine);
      }
      // Hiding the click catcher and unsubscribing here covers both the normal end of the walk and
      // a forced reset.
      clickCatcher.SetActive(false);

      ScrollToPosition.ScrollAnimationFinishedEvent -= _onScrollFinished;
      _showingNewCardsRoutine = null;
    }

    private IEnumerator ShowNewCards(IList<PlayerCard> newCards)
    {
      clickCatcher.SetActive(true);
      ((List<PlayerCard>)newCards).Sort(CardRarityComparer);
      _onScrollFinished = () => { _iterateNewCards = true; };
      for (int i = 0; i < newCards.Count; i++)
      {
        StartCoroutine(_newCardAnimationRoutine = ShowNewCard(newCards[i]));
        // Polls once per frame until ShowNewCard or OnShowNewCardsClicked clears the handle.
        while(_newCardAnimationRoutine != null)
        {
          yield return null;
        }
      }
      StopShowingNewCards();
    }

    private IEnumerator ShowNewCard(PlayerCard card )
    {
      _iterateNewCards = false;
      // Subscribed before scrolling starts: with a zero duration, the scroll coroutine raises its
      // finished event inside StartCoroutine, before the next line runs.
      ScrollToPosition.ScrollAnimationFinishedEvent += _onScrollFinished;
      ScrollToCardCentered(card);

      while(_iterateNewCards == false)
      {
        yield return null;
      }
      ScrollToPosition.ScrollAnimationFinishedEvent -= _onScrollFinished;

      // If the card has no presenter, the animation is skipped and the step ends at once.
      var presenter = GetPresenter(card) as CollectionCardPresenter;
      if (presenter != null)
      {
        presenter.PlayNewCardAnimation();
        while (presenter.IsPlayingNewCardAnimation)
        {
          yield return null;
        }
      }
      _newCardAnimationRoutine = null;
    }

    private void SetSectionsVisible(bool visible)
    {
      for (int i = 0, count = battlegroundSections.Length; i < count; i++)
      {
        battlegroundSections[i].SetActive(visible);
      }
    }

    private void UpdateSectionTexts()
    {
      collectionSection.SetTitle(Localization.Key("card_collection"));

      for (int i = 0; i < battlegroundSections.Length; i++)
      {
        // Section i gets the name of battleground i + 1, which matches the 1-based UnlockTerritory
        // used to fill it.
        battlegroundSections[i].SetTitle(CalrofenLocalizations.GetBattlegroundName(i + 1));
      }
    }

    private bool CanCardBeFound(CardProperties cardProperties)
    {
      var campaignController = RootController.Instance.CampaignController;
      var highestUnlockedTerritory = campaignController.GetHighestUnlockedTerritory();
      // Example: if the highest unlocked territory is 3, cards with UnlockTerritory 1 to 3 can be
      // found, and CanCardBeFoundInNextTerritory also accepts 4.
      return cardProperties.UnlockTerritory <= highestUnlockedTerritory.Number;
    }

    private bool CanCardBeFoundInNextTerritory(CardProperties cardProperties)
    {
      var campaignController = RootController.Instance.CampaignController;
      var highestUnlockedTerritory = campaignController.GetHighestUnlockedTerritory();
      return cardProperties.UnlockTerritory <= highestUnlockedTerritory.Number + 1;
    }
  }
}
