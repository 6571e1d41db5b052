/*
 * Drives the card collection screen, built in code from the inactive main scene, to move cards
 * into the active battle deck. ShowCollection wires the collection, deck selection, card info,
 * navigation and tab bar, then gives the player one card outside the deck. UseCardOn performs the
 * tap sequence: card, use, then the deck slot to replace. It runs frames so the preview's use
 * animation event can end using mode. The tests then check the player's deck order, the second
 * deck, and that the tab bar comes back after a use started from card info.
 */
using System.Collections.Generic;
using System.Linq;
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
        /// <summary>
        /// These are set by ShowCollection and shared by the helpers and the tests, so
        /// ShowCollection must run first in each test.
        /// </summary>
        private Player _player;
        private CardCollectionViewController _collection;
        private PreviewCard _preview;
        private DeckSelectionController _deckSelection;
        private CardInfoViewController _info;
        private NavigationController _navigation;
        private TabBarController _tabBar;

        /// <summary>
        /// The main scene's card collection view, with card info and the tab bar, shown for a player
        /// with a ninth card, so that cards can be used.
        /// </summary>
        private PlayerCard ShowCollection()
        {
            _player = ScreenKit.StartSession().Player;
            var main = SceneKit.Inactive("Main");
            ScreenKit.Audio(main);
            var prefabs = SceneKit.Child(main, "Prefabs");
            prefabs.SetActive(false);
            var views = SceneKit.Child(main, "Views");
            _collection = ScreenKit.CollectionView<CardCollectionViewController>(views, prefabs, out _preview);
            _deckSelection = ScreenKit.Build<DeckSelectionController>(_collection.gameObject, "Decks");
            // Deck selection is wired into the collection view through its field named
            // deckSelectionController, and the animator through previewAnimator.
            _collection.Set("deckSelectionController", _deckSelection);
            // The preview's use clip calls it back as it ends.
            _collection.Set("previewAnimator", _preview.gameObject.AddComponent<Animator>());
            _preview.gameObject.AddComponent<AnimatorClipEvents>().Add("Use", "OnUseAnimationFinish", 0, 0.5f);
            CardUpgradeView upgradeView;
            _info = ScreenKit.CardInfo(views, prefabs, out upgradeView);
            _navigation = ScreenKit.Navigation(views, _collection, _info, upgradeView);
            _tabBar = ScreenKit.TabBar(main, _navigation);
            // The scene is activated only after every reference is wired, and one step lets its
            // components start.
            main.SetActive(true);
            EngineLoop.Step();

            // Choosing the first card name the player does not own gives a card outside the
            // eight-card deck.
            var newCard = _player.AddCard(TCG.Properties.CardProperties.AllCardNames.First(n => _player.GetCardByName(n) == null), 1, CardFoundSource.Campaign);
            _navigation.Show(ViewController.ViewType.CardCollection);
            EngineLoop.Run(1f);
            return newCard;
        }

        /// <summary>
        /// Tap the card, "use", then tap the deck card it replaces; the preview's use animation
        /// ends the switch.
        /// </summary>
        private CollectionCardPresenter UseCardOn(PlayerCard card, PlayerCard deckCard)
        {
            var presenters = Object.FindObjectsOfType<CollectionCardPresenter>();
            // Single also requires exactly one presenter per card and throws if there are none or
            // several.
            var presenter = presenters.Single(p => p.Card == card);
            presenter.OnCardClicked();
            Assert.True(SceneKit.Get<GameObject>(presenter, "useButton").activeSelf);
            presenter.OnUseClicked();
            // Using mode lasts from the use tap through the slot tap. It ends only after a second
            // of frames has let the use animation reach its event.
            Assert.True(_collection.IsUsingCard);
            var deckSlot = presenters.Single(p => p.Card == deckCard);
            deckSlot.OnCardClicked();
            Assert.True(_collection.IsUsingCard);
            EngineLoop.Run(1f);
            Assert.False(_collection.IsUsingCard);
            return deckSlot;
        }

        [Fact]
        public void SwappingACardIntoTheDeckChangesTheActiveDeck_TheDeckButtonsSwitchDecks()
        {
            var newCard = ShowCollection();
            var deckB = ScreenKit.Bind(_deckSelection, "DeckBButton", _deckSelection.OnButtonBClicked);
            var replaced = _player.ActiveBattleDeck[2];
            var deckSlot = UseCardOn(newCard, replaced);

            Assert.Equal(newCard, _player.ActiveBattleDeck[2]);
            Assert.DoesNotContain(replaced, _player.ActiveBattleDeck);
            Assert.Equal(newCard, deckSlot.Card);
            // The replaced card goes back to the collection, where an active presenter shows it.
            Assert.Contains(replaced, Object.FindObjectsOfType<CollectionCardPresenter>().Where(p => p.gameObject.activeInHierarchy).Select(p => p.Card));

            // The second deck is another deck: the switch above is not in it.
            ScreenKit.Click(deckB);
            // Deck B is index 1, and the swap made before does not show in it: it lacks the new
            // card and still holds the replaced one.
            Assert.Equal(1, _player.ActiveDeckIndex);
            Assert.DoesNotContain(newCard, _player.ActiveBattleDeck);
            Assert.Contains(replaced, _player.ActiveBattleDeck);
            AssertNoExceptionLogged();
        }

        [Fact]
        public void UsingADeckCardOnAnotherDeckSlotSwapsTheTwoPlaces()
        {
            ShowCollection();
            var deck = new List<PlayerCard>(_player.ActiveBattleDeck);
            UseCardOn(deck[0], deck[3]);

            // Using a card already in the deck on another slot swaps the two places. Eight
            // distinct cards show that nothing was duplicated or lost.
            Assert.Equal(deck[3], _player.ActiveBattleDeck[0]);
            Assert.Equal(deck[0], _player.ActiveBattleDeck[3]);
            Assert.Equal(8, _player.ActiveBattleDeck.Distinct().Count());
            AssertNoExceptionLogged();
        }

        [Fact]
        public void AUseFromCardInfoBringsTheTabBarBack_WhenADeckSlotIsChosenOrTheUseIsCancelled()
        {
            var newCard = ShowCollection();
            var campaign = SceneKit.Get<Button>(SceneKit.Get<TabBarButton>(_tabBar, "campaignButton"), "button");
            var replaced = _player.ActiveBattleDeck[2];
            // The same flow runs twice, first choosing a slot and then cancelling. The second pass
            // starts from the first pass's result, with the new card already in slot 2.
            foreach (bool cancel in new[] { false, true })
            {
                ((CardInfoViewController)_navigation.Show(ViewController.ViewType.CardInfo)).Init(newCard);
                EngineLoop.Run(1f);
                // While card info is shown, the campaign tab button is disabled. After either way
                // of ending the use, it must be enabled again and the tab bar fully shown.
                Assert.False(campaign.enabled);
                _info.OnUseClicked();
                EngineLoop.Run(1f);
                Assert.True(_collection.IsUsingCard);
                if (cancel)
                {
                    _preview.OnCancelClicked();
                }
                else
                {
                    Object.FindObjectsOfType<CollectionCardPresenter>().Single(p => p.Card == replaced).OnCardClicked();
                }
                EngineLoop.Run(1f);
                Assert.False(_collection.IsUsingCard);
                Assert.True(campaign.enabled);
                Assert.True(_tabBar.IsFullyShown);
            }
            // The first pass put the card in slot 2, and the cancelled second pass left it there.
            Assert.Equal(newCard, _player.ActiveBattleDeck[2]);
            AssertNoExceptionLogged();
        }
    }
}
