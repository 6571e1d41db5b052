/*
 * The endurance run's deck in the collection view: its eight slots and the owned cards not in it.
 * Cards used in the run look unavailable and can't be clicked, so only unused cards are chosen
 * into the deck; a used deck card is replaced by tapping it while another card is being used. The
 * back button returns to the tiers view.
 */
using TCG.Controller;
using TCG.Model;

namespace TCG.UI
{
    public class EnduranceCardCollectionViewController : BaseCardCollectionViewController
    {
        public override ViewType Type
        {
            get { return ViewType.EnduranceCardCollection; }
        }

        protected override BattleDeck BattleDeck
        {
            get { return Endurance.EnduranceBattleDeck; }
        }

        private EnduranceController Endurance
        {
            get { return RootController.Instance.EnduranceController; }
        }

        public void OnBackClicked()
        {
            NavigationController.Instance.Show(ViewType.EnduranceTiers);
        }

        protected override void OpenCardMenu(BaseCollectionCardPresenter presenter)
        {
            _selectedCardPresenter = presenter;
            presenter.OpenMenu(true, false);
        }

        protected override void InitCard(PlayerCard card, BaseCollectionCardPresenter cardPresenter)
        {
            if (card != null)
            {
                cardPresenter.Init(this);
                cardPresenter.SetCard(card);
                cardPresenter.SetAvailable(!Endurance.CardIsUsed(card), true, true);
                cardPresenter.CloseMenu();
            }
        }

        protected override void EnsureBattleDeckPresenters()
        {
            // Four slots in each row.
            while (_battleDeckPresenters.Count < Player.DeckSize)
            {
                var slot = Instantiate(cardPrefab.gameObject);
                slot.transform.SetParent(_battleDeckPresenters.Count < 4 ? topBattleDeckRow : bottomBattleDeckRow, false);
                _battleDeckPresenters.Add(slot.GetComponent<BaseCollectionCardPresenter>());
            }
        }

        protected override void FillCardCollection()
        {
            FillDeck();
            _collectionPresenters.ReturnAll(null);
            var notInDeck = Player.FoundCardCollection.FindAll(card => !BattleDeck.Contains(card));
            notInDeck.Sort(OwnedCardComparer);
            FillList(notInDeck.ConvertAll(card => card.Name), collectionSection);
            foreach (var presenter in _collectionPresenters.Available)
            {
                presenter.gameObject.SetActive(false);
            }
        }

        protected override bool CardCanBeClicked(BaseCollectionCardPresenter clickedCard)
        {
            return !Endurance.CardIsUsed(clickedCard.Card);
        }
    }
}
