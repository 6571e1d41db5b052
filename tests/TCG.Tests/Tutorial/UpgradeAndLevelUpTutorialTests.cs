/*
 * Drives the upgrade and level-up tutorials inside a hand-built Main scene. EnterMain creates the
 * root controller with the named tutorials marked finished and readies the first found card, plus
 * enough coins, for one upgrade. It can also set the player's XP just short of the discount level.
 * It then loads Main, whose objects BuildMain makes and stores in the fields. UpgradeTheCard
 * clicks through the collection, card info and upgrade views in the order they open, and the tests
 * play the tutorials with PlayUntil and check where they end.
 */
using System.Collections.Generic;
using System.Linq;
using IXBERO.AlertSystem;
using TCG.Controller;
using TCG.Model;
using TCG.SceneLoading;
using TCG.Tests.Screens;
using TCG.Tests.UIFoundation;
using TCG.Tutorial;
using TCG.UI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace TCG.Tests.Tutorial
{
    /// <summary>
    /// The card collection, card info and upgrade views of "Main", entered through the loader with
    /// the given tutorials finished, and a card ready to upgrade.
    /// </summary>
    public class UpgradeAndLevelUpTutorialTests : TutorialTest
    {
        /// <summary>
        /// Set by BuildMain each time Main loads, so these are valid only after EnterMain has
        /// waited for that load.
        /// </summary>
        private CardCollectionViewController _collection;
        private CardInfoViewController _info;
        private CardUpgradeView _upgradeView;
        private LevelupAlert _levelupAlert;
        /// <summary>
        /// The first card of the found collection, which EnterMain readies for one upgrade.
        /// </summary>
        private PlayerCard _card;

        /// <summary>
        /// toDiscountLevel: the player's experience is set so that the upgrade reaches the level
        /// from which the card pack discount tutorial may start.
        /// </summary>
        private void EnterMain(bool toDiscountLevel, params string[] finishedTutorials)
        {
            // The saved state holds only the finished tutorial keys, so every other tutorial
            // counts as unfinished.
            RootController.Create(BundledProperties, new Dictionary<string, object>
            {
                { "TutorialController", new Dictionary<string, object> { { "FinishedTutorials", new List<string>(finishedTutorials) } } }
            });
            var initializers = new GameObject("Initializers");
            initializers.AddComponent<DontDestroyOnLoad>();
            initializers.AddComponent<TCG.Track.Tracking>();
            TutorialScenes.MakeTutorialPresenter(initializers.transform);
            TutorialScenes.LoadingScreens();
            // Main is registered as a method, so its objects are rebuilt on each load and the
            // fields reassigned.
            SceneManager.SceneContent["Main"] = BuildMain;

            var player = RootController.Instance.Player;
            _card = player.FoundCardCollection[0];
            // Adds exactly the missing progress: at 3 of 10 it adds 7, bringing the card to the
            // requirement for its next level.
            _card.AddProgress(_card.RequiredProgressForNextLevel - _card.Progress);
            // Adds the upgrade's cost on top of the player's coins, so the confirm can be paid
            // for.
            player.AddCoins(_card.UpgradeCostCoins);
            if (toDiscountLevel)
            {
                int level = new TCG.Properties.ABTestProperties().CardPackDiscountPlayerLevel;
                // From zero XP, this leaves the player short of the discount level by exactly the
                // XP the card's next level gives. If the level needs 500 and the upgrade gives 40,
                // then 460 is added and the upgrade lands on 500. The second test checks that the
                // level is one below before upgrading.
                player.AddXP(new TCG.Properties.PlayerProperties().GetXPNeededForLevel(level) - _card.Properties.GetXPGainAtLevel(_card.Level + 1));
            }
            WaitForLoad(() => RegularLoader.LoadScene("Main", null));
        }

        private void BuildMain()
        {
            var main = SceneKit.Inactive("Main");
            ScreenKit.Audio(main);
            var prefabs = SceneKit.Child(main, "Prefabs");
            prefabs.SetActive(false);

            var views = SceneKit.Child(main, "Views");
            PreviewCard preview;
            _collection = ScreenKit.CollectionView<CardCollectionViewController>(views, prefabs, out preview).Set("isPagerTab", true)
                .Set("deckSelectionController", ScreenKit.Build<DeckSelectionController>(views, "Decks"));
            // The list's layout makes it taller than its viewport.
            var list = _collection.ScrollRect;
            list.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, list.viewport.rect.height * 5);
            _info = ScreenKit.CardInfo(views, prefabs, out _upgradeView);
            // Its open transition plays while it is given its card.
            var transition = _info.gameObject.AddComponent<IXBERO.AlertSystem.Animation.UIAnimation>().Set("duration", 0.3f);
            transition.enabled = false;
            _info.Set("openTransition", transition);
            Button continueButton;
            // Every view the clicks pass through sits in one navigation controller, the pack view
            // included.
            var navigation = ScreenKit.Navigation(views, _collection, _info, _upgradeView, ScreenKit.PackView(views, prefabs, out continueButton));
            ScreenKit.TabBar(main, navigation);
            var feed = ScreenKit.Build<FeedView>(main, "Feed");
            SceneKit.Get<TCG.UI.Social.FeedAdapter>(feed, "adapter").Set("list", ScreenKit.RecyclingList<VerticalRecyclingList>(feed.gameObject, "List", ScreenKit.Add<TextMeshProUGUI>(prefabs, "FeedRow").gameObject));
            main.AddComponent<MainSceneEntryPoint>().Set("friendsFeed", feed).Set("defaultView", ViewController.ViewType.CardCollection);
            main.SetActive(true);

            var alerts = SceneKit.Inactive("Alerts");
            _levelupAlert = ScreenKit.Alert<LevelupAlert>(alerts);
            ScreenKit.Alerts(alerts, _levelupAlert, ScreenKit.Alert<BuyMoreCoinsAlert>(alerts), ScreenKit.Alert<MinimalCardInfoAlert>(alerts));
        }

        /// <summary>
        /// The player taps the card, its level-up button, the upgrade button and confirms.
        /// </summary>
        private void UpgradeTheCard()
        {
            // The presenter that shows the prepared card and is active in the hierarchy; First
            // throws if there is none, failing the test.
            var presenter = Object.FindObjectsOfType<CollectionCardPresenter>().First(p => p.Card == _card && p.gameObject.activeInHierarchy);
            presenter.OnCardClicked();
            presenter.OnLevelUpClicked();
            // Each view is awaited until fully shown before its button is clicked, so the clicks
            // follow the order in which the views open.
            Assert.True(EngineLoop.RunUntil(() => _info.ViewStatus == IXBERO.UI.ViewStatus.Shown, 5f));
            _info.OnUpgradeClicked();
            Assert.True(EngineLoop.RunUntil(() => _upgradeView.ViewStatus == IXBERO.UI.ViewStatus.Shown, 5f));
            _upgradeView.OnConfirmClicked();
            // One more second of frames lets the confirmed upgrade take effect before the caller
            // checks it.
            EngineLoop.Run(1f);
        }

        [Fact]
        public void TheUpgradeTutorialLeadsThroughTheUpgradeViewToItsEnd()
        {
            EnterMain(false, TutorialController.DeckViewTutorialKey, TutorialController.TraitIconTutorialKey);
            Assert.IsType<UpgradeCardsTutorial>(Tutorials.CurrentTutorial);

            // Its first text, then the pointer at the card, which locks the list.
            Assert.True(PlayUntil(() => !_collection.ScrollRect.enabled, 20f));
            UpgradeTheCard();
            Assert.IsType<UpgradeCardsTutorial>(Tutorials.CurrentTutorial);
            // Closing the info view returns to the collection, where the tutorial goes on.
            _info.OnCloseClicked();

            // Back in the collection its closing texts run to the end.
            Assert.True(PlayUntil(() => Tutorials.CurrentTutorial == null, 30f));
            Assert.True(Tutorials.HasFinishedTutorial(TutorialController.UpgradeCardsTutorialKey));
            Assert.Equal(2, _card.Level);
        }

        [Fact]
        public void AnUpgradeThatRaisesTheLevelShowsTheAlert_AndAtTheDiscountLevelBothTutorialsStart()
        {
            EnterMain(true, TutorialController.DeckViewTutorialKey, TutorialController.UpgradeCardsTutorialKey, TutorialController.TraitIconTutorialKey);
            int level = new TCG.Properties.ABTestProperties().CardPackDiscountPlayerLevel;
            // EnterMain's XP puts the player one level below the discount level before the
            // upgrade.
            Assert.Equal(level - 1, RootController.Instance.Player.Level);

            UpgradeTheCard();
            Assert.Equal(level, RootController.Instance.Player.Level);
            Assert.True(EngineLoop.RunUntil(() => _levelupAlert.Status == AlertStatus.Shown, 5f));
            Assert.Equal("Level " + level + " reached!", SceneKit.Get<TextMeshProUGUI>(_levelupAlert, "levelReachedText").text);
            Assert.IsType<PlayerLevelUpTutorial>(Tutorials.CurrentTutorial);

            // Its two texts, then the player continues and the discount tutorial follows.
            Assert.True(PlayUntil(() => Tutorials.CurrentTutorial == null, 30f));
            _levelupAlert.OnContinuePressed();
            Assert.True(EngineLoop.RunUntil(() => Tutorials.CurrentTutorial is CardPackDiscountTutorial, 5f));
        }
    }
}
