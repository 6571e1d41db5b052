/*
 * Drives the card info screen, its upgrade view and the card compare view in a scene that
 * ScreenKit assembles, checking upgrades against coins, overscroll, snapping and the swap button.
 * The constructor builds every object inside an inactive Main root, registers the alert
 * controller, and only then activates Main and steps one frame. Each test then shows a view
 * through the navigation controller, runs the engine loop so the view settles, calls handlers or
 * clicks buttons, and asserts. Most tests end with AssertNoExceptionLogged, which fails on
 * anything the engine logged as thrown.
 */
using TCG.Model;
using TCG.Tests.UIFoundation;
using TCG.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace TCG.Tests.Screens
{
    public class CardInfoTests : ScreenTest
    {
        private readonly Player _player;
        private readonly NavigationController _navigation;
        private readonly CardInfoViewController _info;
        private readonly CardUpgradeView _upgradeView;
        private readonly CardCompareViewController _compare;
        private readonly BuyMoreCoinsAlert _buyMoreCoins;
        /// <summary>
        /// Both upgrade buttons call the same OnUpgradeClicked handler; the tests expect only the
        /// red one to respond when coins are short.
        /// </summary>
        private readonly Button _upgradeButton;
        private readonly Button _redUpgradeButton;
        private readonly Button _confirmButton;

        public CardInfoTests()
        {
            _player = ScreenKit.StartSession().Player;

            var main = SceneKit.Inactive("Main");
            ScreenKit.Audio(main);
            var prefabs = SceneKit.Child(main, "Prefabs");
            // Kept inactive, so the card-at-level template built under it stays a template and
            // never becomes a live object.
            prefabs.SetActive(false);

            var views = SceneKit.Child(main, "Views");
            _info = ScreenKit.CardInfo(views, prefabs, out _upgradeView);
            // Build already gives the compare view a presenter child for this field; Set replaces
            // it with the info view's template, so both views copy the same prefab.
            _compare = ScreenKit.Build<CardCompareViewController>(views, "CardCompare").Set("cardAtLevelPrefab", SceneKit.Get<CardAtLevelPresenter>(_info, "cardAtLevelPrefab"));
            // The navigation controller lists only these three views, so Show can reach only them.
            _navigation = ScreenKit.Navigation(views, _info, _upgradeView, _compare);
            _upgradeButton = ScreenKit.Bind(_info, "upgradeButton", _info.OnUpgradeClicked);
            _redUpgradeButton = ScreenKit.Bind(_info, "redUpgradeButton", _info.OnUpgradeClicked);
            _confirmButton = ScreenKit.Button(_upgradeView.gameObject, "Confirm", _upgradeView.OnConfirmClicked);

            var alerts = SceneKit.Inactive("Alerts");
            _buyMoreCoins = ScreenKit.Alert<BuyMoreCoinsAlert>(alerts);
            ScreenKit.Alerts(alerts, _buyMoreCoins);
            // Main is activated only after every field and the alerts are wired, so the views
            // start fully connected.
            main.SetActive(true);
            EngineLoop.Step();
        }

        private void ShowInfo(PlayerCard card)
        {
            ((CardInfoViewController)_navigation.Show(ViewController.ViewType.CardInfo)).Init(card);
            EngineLoop.Run(1f);
        }

        [Fact]
        public void UpgradingSpendsTheCoinsAndRaisesTheLevel_WithoutTheCoinsTheBuyMoreCoinsAlertShows()
        {
            // Enough copies for the next level and the coins for it.
            var card = _player.FoundCardCollection[0];
            // Adds only the missing progress. For example, a requirement of 10 with 3 held adds 7.
            card.AddProgress(card.RequiredProgressForNextLevel - card.Progress);
            int cost = card.UpgradeCostCoins;
            _player.AddCoins(cost);
            // Taken after AddCoins, so the expected balance after the upgrade is this value minus
            // cost.
            long coins = _player.Coins;
            ShowInfo(card);

            ScreenKit.Click(_upgradeButton);
            Assert.Same(_upgradeView, _navigation.CurrentView);
            Assert.Equal(card, _upgradeView.Card);
            ScreenKit.Click(_confirmButton);
            Assert.Same(_info, _navigation.CurrentView);
            Assert.Equal(2, card.Level);
            Assert.Equal(coins - cost, _player.Coins);

            // Without the coins for the next upgrade only the red button is there, and it asks
            // the player to buy coins.
            card.AddProgress(card.RequiredProgressForNextLevel - card.Progress);
            // Spends the whole balance, leaving zero.
            _player.SpendCoins(_player.Coins);
            // Gives the view a second to refresh its buttons for the new balance.
            EngineLoop.Run(1f);
            Assert.False(_upgradeButton.interactable);
            // A click on a button that isn't interactable does nothing; the assertions below show
            // the view stays on card info.
            ScreenKit.Click(_upgradeButton);
            ScreenKit.Click(_redUpgradeButton);
            // The alert appears asynchronously, so the test polls for up to 5 seconds.
            Assert.True(EngineLoop.RunUntil(() => _buyMoreCoins.isActiveAndEnabled, 5f));
            Assert.Equal(card.UpgradeCostCoins, _buyMoreCoins.RequiredCoins);
            Assert.Equal(2, card.Level);
            Assert.Same(_info, _navigation.CurrentView);
            AssertNoExceptionLogged();
        }

        [Fact]
        public void ARowScrolledPastItsEndShowsTheMaximumLevel()
        {
            var card = _player.FoundCardCollection[0];
            ShowInfo(card);

            // The scroll view reports an overscroll past the last card.
            _info.OnScrollChanged(new Vector2(1.2f, 0f));
            Assert.Equal(card.MaxLevel, _info.ShowingLevel);
            Assert.True(_info.CurrentPresenter.gameObject.activeSelf);
            AssertNoExceptionLogged();
        }

        [Fact]
        public void ACardRowLetGoBetweenTwoCardsSnapsBackToTheShownOne()
        {
            var card = _player.FoundCardCollection[0];
            ShowInfo(card);
            AssertSnapsBack(_info, _info.OnBeginDrag, _info.OnEndDrag);

            ((CardCompareViewController)_navigation.Show(ViewController.ViewType.CardCompare)).Init(card, false);
            EngineLoop.Run(1f);
            AssertSnapsBack(_compare, _compare.OnBeginDrag, _compare.OnEndDrag);
        }

        [Fact]
        public void TheSwapButtonComparesTheSwappedCards_AScrollBeforeTheCardIsSetIsIgnored()
        {
            var compare = (CardCompareViewController)_navigation.Show(ViewController.ViewType.CardCompare);
            // The scroll view reports its position before the view is given its card.
            compare.OnScrollChanged(Vector2.zero);
            var card = _player.FoundCardCollection[0];
            compare.Init(card, true);
            EngineLoop.Run(1f);
            var compareStats = SceneKit.Get<CardStatsPresenter>(compare, "compareStats");
            // Reads the private card field of the comparison stats to learn which card the view
            // picked to compare.
            var other = SceneKit.Get<PlayerCard>(compareStats, "_card");
            Assert.NotSame(card, other);

            // The carousel card becomes the chosen one, and another card is compared with it.
            compare.OnSwitchClicked();
            EngineLoop.Run(1f);
            Assert.Same(other, SceneKit.Get<PlayerCard>(SceneKit.Get<CardStatsPresenter>(compare, "cardStats"), "_card"));
            Assert.NotSame(other, SceneKit.Get<PlayerCard>(compareStats, "_card"));
            AssertNoExceptionLogged();
        }

        private static void AssertSnapsBack(ViewController view, System.Action<BaseEventData> beginDrag, System.Action<BaseEventData> endDrag)
        {
            var scroll = SceneKit.Get<ScrollRect>(view, "cardsScrollView");
            // The row's layout makes it as wide as its cards.
            scroll.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, scroll.viewport.rect.width * 5);
            beginDrag(new PointerEventData(null));
            scroll.horizontalNormalizedPosition = 0.1f;
            // Checks that the scroll rect kept the position, to three decimals, before the drag
            // ends.
            Assert.Equal(0.1f, scroll.horizontalNormalizedPosition, 3);
            endDrag(new PointerEventData(null));
            EngineLoop.Run(2f);
            // After two seconds of settling, the row must be back within 0.01 of the first card.
            Assert.InRange(scroll.horizontalNormalizedPosition, -0.01f, 0.01f);
        }
    }
}
