/*
 * Drives card pack opening through the main scene's campaign and pack views, built in code. One
 * test opens a locked pack from a campaign slot right away, paying diamonds through the open-pack
 * alert. The other loads the main scene after a won battle with instructions to open the rewarded
 * pack at once. Both tap the pack view once per effect and once more for the summary, wait for the
 * continue button to unlock, and return to the campaign. The first test then checks that the
 * player gained every card and its amount.
 */
using System.Collections.Generic;
using System.Linq;
using IXBERO.AlertSystem;
using TCG.CardPacks;
using TCG.Tests.UIFoundation;
using TCG.UI;
using TCG.SceneLoading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace TCG.Tests.Screens
{
    public class CardPackTests : ScreenTest
    {
        [Fact]
        public void OpeningAPackFromASlotShowsItsCardsOneByOneThenTheSummary_ThePlayerOwnsThem()
        {
            var root = ScreenKit.StartSession();
            var player = root.Player;
            // A bronze pack promise goes in slot 0, and the player receives exactly the diamonds
            // needed to speed it up, so opening at once can be paid for.
            root.CardPackController.AddCardPackPromise(CardPackType.Bronze, 1, 0);
            player.AddDiamonds(root.CardPackController.GetPromise(0).UpSpeedCostDiamonds);

            var main = SceneKit.Inactive("Main");
            ScreenKit.Audio(main);
            var prefabs = SceneKit.Child(main, "Prefabs");
            prefabs.SetActive(false);

            Button continueButton;
            var navigation = ScreenKit.CampaignAndPackViews(main, prefabs, out continueButton);
            var campaign = navigation.GetViewOfType<CampaignViewController>();
            var packView = navigation.GetViewOfType<CardPackView>();
            var summary = SceneKit.Get<PackSummaryPresenter>(packView, "summary");

            var alerts = SceneKit.Inactive("Alerts");
            var openPack = ScreenKit.Alert<OpenPackAlert>(alerts);
            var openNow = ScreenKit.Bind(openPack, "openNowButton", openPack.OnOpenNowClicked);
            ScreenKit.Alerts(alerts, openPack, ScreenKit.Alert<GenericAlert>(alerts), ScreenKit.Alert<EnduranceUnlockedAlert>(alerts));
            main.SetActive(true);
            EngineLoop.Step();
            navigation.Show(ViewController.ViewType.Campaign);
            EngineLoop.Run(1f);

            // The locked pack in the first slot is opened at once for diamonds.
            var shown = new List<CardPackEffect>();
            packView.EffectShownEvent += shown.Add;
            // Card progress is summed as a long before opening. At the end it must have grown by
            // exactly the Amount of every card effect in the pack.
            long copies = player.FoundCardCollection.Sum(c => (long)c.Progress);
            campaign.CardPackController.GetSlotPresenter(0).OnSlotClicked();
            Assert.True(EngineLoop.RunUntil(() => openPack.isActiveAndEnabled, 5f));
            ScreenKit.Click(openNow);
            Assert.True(EngineLoop.RunUntil(() => navigation.CurrentView == packView, 5f));
            var pack = packView.Pack;
            Assert.Equal(CardPackType.Bronze, pack.Properties.PackType);
            // Opening the pack consumes the promise, which leaves slot 0 empty.
            Assert.Null(root.CardPackController.GetPromise(0));

            // Each tap reveals the next reward, and the tap after the last shows the summary.
            for (int i = 0; i < pack.Effects.Length; i++)
            {
                // Each tap immediately raises EffectShownEvent for the next effect, in pack order
                // and with the same instance the pack holds. A second of frames runs between taps.
                packView.OnScreenClicked();
                Assert.Equal(i + 1, shown.Count);
                Assert.Same(pack.Effects[i], shown[i]);
                Assert.False(packView.IsShowingSummary);
                EngineLoop.Run(1f);
            }
            // Once every effect has been shown, one more tap opens the summary, which holds one
            // child per effect.
            packView.OnScreenClicked();
            Assert.True(packView.IsShowingSummary);
            Assert.Equal(pack.Effects.Length, SceneKit.Get<Transform>(summary, "cardSummaryParent").childCount);

            // The continue button unlocks after a moment and leaves for the campaign.
            ScreenKit.Click(continueButton);
            // A continue click right after the summary opens is ignored. After two seconds of
            // frames the button works.
            Assert.True(packView.IsShowingSummary);
            EngineLoop.Run(2f);
            ScreenKit.Click(continueButton);
            Assert.True(EngineLoop.RunUntil(() => navigation.CurrentView == campaign, 5f));
            foreach (var card in pack.Effects.OfType<CardEffect>())
            {
                Assert.NotNull(player.GetCardByName(card.Name));
            }
            Assert.Equal(copies + pack.Effects.OfType<CardEffect>().Sum(e => (long)e.Amount), player.FoundCardCollection.Sum(c => (long)c.Progress));
            AssertNoExceptionLogged();
        }

        [Fact]
        public void AfterAWonBattleTheMainSceneOpensThePackAtOnceAndThenShowsTheTargetView()
        {
            var root = ScreenKit.StartSession();
            CardPackView packView = null;
            Button continueButton = null;
            NavigationController navigation = null;
            // The main scene's content is supplied by this builder when it loads. The builder
            // fills the locals above, so they stay null until the load has run.
            ScreenKit.RecordLoadOf("Main");
            SceneManager.SceneContent["Main"] = () =>
            {
                var main = SceneKit.Inactive("Main");
                ScreenKit.Audio(main);
                var prefabs = SceneKit.Child(main, "Prefabs");
                prefabs.SetActive(false);
                navigation = ScreenKit.CampaignAndPackViews(main, prefabs, out continueButton);
                var campaign = navigation.GetViewOfType<CampaignViewController>();
                packView = navigation.GetViewOfType<CardPackView>();
                var feed = ScreenKit.Build<FeedView>(main, "Feed");
                SceneKit.Get<TCG.UI.Social.FeedAdapter>(feed, "adapter").Set("list", ScreenKit.RecyclingList<VerticalRecyclingList>(feed.gameObject, "List", ScreenKit.Add<TMPro.TextMeshProUGUI>(prefabs, "FeedRow").gameObject));
                // The entry point receives the campaign's pack controller, the feed and Campaign
                // as the default view through its named fields.
                main.AddComponent<MainSceneEntryPoint>().Set("cardPackController", SceneKit.Get<CardPackController>(campaign, "cardPackController")).Set("friendsFeed", feed).Set("defaultView", ViewController.ViewType.Campaign);
                main.SetActive(true);
                var alerts = SceneKit.Inactive("Alerts");
                ScreenKit.Alerts(alerts, ScreenKit.Alert<LevelupAlert>(alerts), ScreenKit.Alert<CardInfoAlert>(alerts), ScreenKit.Alert<GenericAlert>(alerts),
                    ScreenKit.Alert<OpenPackAlert>(alerts), ScreenKit.Alert<EnduranceUnlockedAlert>(alerts), ScreenKit.Alert<LeaderboardTransitionGiftAlert>(alerts));
            };

            // A pack with a card new to the player (a duplicate with coins would start the coins
            // tutorial).
            var newCard = TCG.Properties.CardProperties.AllCardNames.First(n => root.Player.GetCardByName(n) == null);
            // The pack is applied before the load, and the end-of-battle data carries it as the
            // reward, asking for it to open at once.
            var won = CardPackRootController.CreateSingleCardCardPack(newCard, 2, 0, TCG.Model.CardFoundSource.Campaign);
            won.Apply();
            var result = new TCG.Battle.BattleResult { Result = TCG.Battle.BattleResult.ResultType.PlayerWon, InstantiatedReward = won };
            RegularLoader.LoadScene("Main", new EndOfBattleSceneData { BattleResult = result, ImmediatelyOpenPack = true, TargetView = ViewController.ViewType.Campaign });

            // The pack view must show the same pack instance passed as the reward.
            Assert.True(EngineLoop.RunUntil(() => packView != null && packView.Pack == won, 10f));
            Assert.Same(packView, navigation.CurrentView);
            // The loop makes Effects.Length + 1 taps: one per effect and one more for the summary.
            for (int i = 0; i <= won.Effects.Length; i++)
            {
                packView.OnScreenClicked();
            }
            // Two seconds of frames let the continue button unlock before it is clicked.
            EngineLoop.Run(2f);
            ScreenKit.Click(continueButton);
            // After continue, the view shown is the one named by TargetView in the end-of-battle
            // data.
            Assert.True(EngineLoop.RunUntil(() => navigation.CurrentView != null && navigation.CurrentView.Type == ViewController.ViewType.Campaign, 5f));
            AssertNoExceptionLogged();
        }
    }
}
