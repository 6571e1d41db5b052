using System.Linq;
using TCG.Battle;
using TCG.Model;
using TCG.Tests.UIFoundation;
using TCG.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TCG.Tests.Screens
{
    public class CardCollectionTests : ScreenTest
    {
        [Fact]
        public void SwappingACardIntoTheDeckChangesTheActiveDeck_TheDeckButtonsSwitchDecks()
        {
            var player = ScreenKit.StartSession().Player;
            var main = SceneKit.Inactive("Main");
            ScreenKit.Audio(main);
            var prefabs = SceneKit.Child(main, "Prefabs");
            prefabs.SetActive(false);
            var cardPrefab = ScreenKit.Build<CollectionCardPresenter>(prefabs, "Card");
            cardPrefab.Set("_traitIconController", ScreenKit.Build<TraitIconController>(cardPrefab.gameObject, "Traits"));

            var views = SceneKit.Child(main, "Views");
            var collection = ScreenKit.Add<CardCollectionViewController>(views, "Collection");
            var scroll = ScreenKit.ScrollView(collection.gameObject, "Cards");
            var deckSelection = ScreenKit.Build<DeckSelectionController>(collection.gameObject, "Decks");
            ScreenKit.Wire(collection.Set("scrollToPosition", scroll).Set("cardsList", scroll.GetComponent<ScrollRect>())
                .Set("sortOrderController", ScreenKit.Build<SortOrderController>(collection.gameObject, "Sort"))
                .Set("deckSelectionController", deckSelection)
                .Set("cardPrefab", cardPrefab));
            var preview = SceneKit.Get<GameObject>(collection, "preview").AddComponent<PreviewCard>().Set("collectionView", collection);
            var deckB = ScreenKit.Bind(deckSelection, "DeckBButton", deckSelection.OnButtonBClicked);
            var navigation = ScreenKit.Navigation(views, collection);
            main.SetActive(true);
            EngineLoop.Step();

            // A ninth card, so that cards can be used.
            var newCard = player.AddCard(TCG.Properties.CardProperties.AllCardNames.First(n => player.GetCardByName(n) == null), 1, CardFoundSource.Campaign);
            navigation.Show(ViewController.ViewType.CardCollection);
            EngineLoop.Run(1f);

            var presenters = Object.FindObjectsOfType<CollectionCardPresenter>();
            var newCardPresenter = presenters.Single(p => p.Card == newCard);
            var replaced = player.ActiveBattleDeck[2];
            var deckSlot = presenters.Single(p => p.Card == replaced);

            // Tap the new card, "use", then tap the deck card it replaces; the preview's use
            // animation ends the switch.
            newCardPresenter.OnCardClicked();
            newCardPresenter.OnUseClicked();
            Assert.True(collection.IsUsingCard);
            deckSlot.OnCardClicked();
            preview.OnUseAnimationFinish();

            Assert.Equal(newCard, player.ActiveBattleDeck[2]);
            Assert.DoesNotContain(replaced, player.ActiveBattleDeck);
            Assert.Equal(newCard, deckSlot.Card);
            Assert.False(collection.IsUsingCard);
            Assert.Contains(replaced, Object.FindObjectsOfType<CollectionCardPresenter>().Where(p => p.gameObject.activeInHierarchy).Select(p => p.Card));

            // The second deck is another deck: the switch above is not in it.
            ScreenKit.Click(deckB);
            Assert.Equal(1, player.ActiveDeckIndex);
            Assert.DoesNotContain(newCard, player.ActiveBattleDeck);
            Assert.Contains(replaced, player.ActiveBattleDeck);
            AssertNoExceptionLogged();
        }
    }
}
