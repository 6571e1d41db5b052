/*
 * Checks that a card pack whose unlock timer runs out while its unlock alert is showing still
 * holds the only unlocking place, and that it opens from the alert's open-now button. Two pack
 * promises are added and the first starts unlocking. The campaign view, the pack view and the
 * alert controller are then built inactive, switched on, and driven with EngineLoop frames.
 */
using System.Collections.Generic;
using System.Threading;
using IXBERO.AlertSystem;
using TCG.CardPacks;
using TCG.Tests.UIFoundation;
using TCG.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TCG.Tests.Screens
{
    public class ReadyPackTests : ScreenTest
    {
        [Fact]
        public void APackThatBecomesReadyUnderItsUnlockAlertOpensFromOpenNowAndStillBlocksStartingAnother()
        {
            var root = ScreenKit.StartSession();
            // Sets the Wooden pack's opening time to 1 second through the overridden properties,
            // so the real-time wait below outlasts it.
            root.PropertiesManager.GetOverriddenProperties("quanotro").ReplaceProperties(
                new Dictionary<string, string> { { "cardPack_Wooden.openingTimeSeconds", "1" } });
            var packs = root.CardPackController;
            packs.AddCardPackPromise(CardPackType.Wooden, 1);
            packs.AddCardPackPromise(CardPackType.Bronze, 1);
            packs.StartUnlocking(0);

            var main = SceneKit.Inactive("Main");
            var prefabs = SceneKit.Child(main, "Prefabs");
            // Kept inactive, so the prefab templates under it get no Awake or Update of their own.
            prefabs.SetActive(false);
            Button continueButton;
            var navigation = ScreenKit.CampaignAndPackViews(main, prefabs, out continueButton);
            var packView = navigation.GetViewOfType<CardPackView>();
            var alerts = SceneKit.Inactive("Alerts");
            var alert = ScreenKit.Alert<OpenPackAlert>(alerts);
            var openNow = ScreenKit.Bind(alert, "openNowButton", alert.OnOpenNowClicked);
            var startUnlocking = SceneKit.Get<Button>(alert, "startUnlockingButton");
            ScreenKit.Alerts(alerts, alert, ScreenKit.Alert<GenericAlert>(alerts));
            main.SetActive(true);
            EngineLoop.Step();
            navigation.Show(ViewController.ViewType.Campaign);
            EngineLoop.Run(1f);

            // The timer runs out while the unlock alert is up: the ready pack still holds the one
            // unlocking place, and open-now opens it.
            navigation.GetViewOfType<CampaignViewController>().CardPackController.GetSlotPresenter(0).OnSlotClicked();
            Assert.True(EngineLoop.RunUntil(() => alert.Status == AlertStatus.Shown, 5f));
            // Waits 1100 ms of real time, past the 1-second opening time, then runs frames so the
            // shown alert can update.
            Thread.Sleep(1100);
            EngineLoop.Run(1.5f);
            Assert.False(startUnlocking.gameObject.activeSelf);
            Assert.False(packs.StartUnlocking(1));
            ScreenKit.Click(openNow);
            Assert.True(EngineLoop.RunUntil(() => navigation.CurrentView == packView, 5f));
            Assert.Equal(CardPackType.Wooden, packView.Pack.Properties.PackType);
            // Opening the pack removes its promise, so slot 0 is empty afterwards.
            Assert.Null(packs.GetPromise(0));
            AssertNoExceptionLogged();
        }
    }
}
