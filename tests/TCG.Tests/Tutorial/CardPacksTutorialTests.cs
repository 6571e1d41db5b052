using IXBERO.AlertSystem;
using IXBERO.UI;
using TCG.CardPacks;
using TCG.Controller;
using TCG.SceneLoading;
using TCG.Tutorial;
using TCG.UI;
using UnityEngine;
using Xunit;

namespace TCG.Tests.Tutorial
{
    public class CardPacksTutorialTests : TutorialTest
    {
        /// <summary>
        /// unlockedBefore: the player had started unlocking the pack in an earlier visit that
        /// left the tutorial unfinished.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TheCardPackTutorialStartsWithTheCampaignViewAndOnceFinishedIsNotShownAgain(bool unlockedBefore)
        {
            Start(BundledProperties);
            FinishBattleTutorials();
            var packs = RootController.Instance.CardPackController;
            packs.AddCardPackPromise(CardPackType.Tutorial2, 1);
            if (unlockedBefore)
            {
                packs.StartUnlocking(0);
            }
            WaitForLoad(() => RegularLoader.LoadScene("Main", null));
            var navigation = NavigationController.Instance;
            var campaign = navigation.GetViewOfType<CampaignViewController>();

            navigation.Show(ViewController.ViewType.Campaign);
            Assert.True(EngineLoop.RunUntil(() => Tutorials.CurrentTutorial is CardPacksTutorial, 5f));

            // After its texts, the tutorial waits for the player to unlock the pack, then to open
            // it at once for diamonds.
            Assert.True(PlayUntil(() => !ClickOverlayUp, 10f));
            var openAlert = AlertController.Instance.GetAlert<OpenPackAlert>();
            if (!unlockedBefore)
            {
                campaign.CardPackController.GetSlotPresenter(0).OnSlotClicked();
                Assert.True(EngineLoop.RunUntil(() => openAlert.Status == AlertStatus.Shown, 5f));
                openAlert.OnStartUnlockingClicked();
                Assert.True(EngineLoop.RunUntil(() => openAlert.Status == AlertStatus.Hidden, 5f));
            }
            Assert.True(packs.IsUnlockingSomeSlot);
            campaign.CardPackController.GetSlotPresenter(0).OnSlotClicked();
            Assert.True(EngineLoop.RunUntil(() => openAlert.Status == AlertStatus.Shown, 5f));
            openAlert.OnOpenNowClicked();

            // The pack opens in its own view; when the player comes back the tutorial ends with
            // two more texts.
            var packView = navigation.GetViewOfType<CardPackView>();
            Assert.True(EngineLoop.RunUntil(() => packView.ViewStatus == ViewStatus.Shown && campaign.ViewStatus == ViewStatus.Hidden, 5f));
            Assert.Null(packs.GetPromise(0));
            packView.OnContinueClicked();
            Assert.True(EngineLoop.RunUntil(() => navigation.CurrentView == campaign, 5f));
            Assert.True(PlayUntil(() => Tutorials.CurrentTutorial == null, 10f));
            Assert.True(Tutorials.HasFinishedTutorial(TutorialController.CardPacksTutorialKey));

            // With a pack in a slot again, showing the campaign view starts nothing, in this
            // session or the next.
            packs.AddCardPackPromise(CardPackType.Tutorial2, 1);
            navigation.Show(ViewController.ViewType.CardPack);
            EngineLoop.Run(1f);
            navigation.Show(ViewController.ViewType.Campaign);
            EngineLoop.Run(1f);
            Assert.Null(Tutorials.CurrentTutorial);
            RootController.Instance.SaveAll();
            EngineLoop.Reset();
            RootController.Delete();
            RootController.Create(BundledProperties);
            Assert.False(Tutorials.ShouldStartCardPacksTutorial());
            // The store and card collection badges it raised wait for those views.
            Assert.True(Tutorials.ShouldShowStoreBadge && Tutorials.ShouldShowCardCollectionBadge);
        }
    }
}
