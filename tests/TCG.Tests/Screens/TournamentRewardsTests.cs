/*
 * Checks the tournament rewards alert and the trail scaler on small scenes built in code. The
 * first test queues pending rewards and wires a Main scene with audio, a pack view, the tournament
 * view, navigation and the alert with its two flying tweeners. It then shows the tournament view,
 * claims the rewards, taps through the opened pack and compares coins, diamonds and card progress
 * with values read before the claim. The second test scales a canvas, turns the trail scaler off
 * and on again, and reads back the trail widths.
 */
using System.Collections.Generic;
using System.Linq;
using TCG.CardPacks;
using TCG.Model;
using TCG.Tests.UIFoundation;
using TCG.UI;
using Tweening;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TCG.Tests.Screens
{
    public class TournamentRewardsTests : ScreenTest
    {
        [Fact]
        public void TheRewardsAlertClaimsThePendingRewardsIntoCoinsDiamondsPacksAndCards()
        {
            var root = ScreenKit.StartSession();
            var player = root.Player;
            var rewards = root.GameSparksControllerGame.TournamentController.RewardsController;
            var card = player.FoundCardCollection[0];
            // Two card rewards name the same card with amounts 2 and 1, so its progress must rise
            // by 3 in all; the bronze pack adds whatever its own effects hold.
            rewards.AddTournamentRewards(new List<Reward>
            {
                new CoinReward(300), new DiamondReward(20), new CardPackReward(CardPackType.Bronze, CardFoundSource.Tournament),
                new CardReward(card.Name, CardFoundSource.Tournament, 2), new CardReward(card.Name, CardFoundSource.Tournament, 1)
            });
            // Balances are read after queueing but before any claim, so the asserts below compare
            // plain differences.
            long coins = player.Coins, diamonds = player.Diamonds, progress = card.Progress;

            var main = SceneKit.Inactive("Main");
            ScreenKit.Audio(main);
            var prefabs = SceneKit.Child(main, "Prefabs");
            prefabs.SetActive(false);
            var views = SceneKit.Child(main, "Views");
            Button continuePack;
            var packView = ScreenKit.PackView(views, prefabs, out continuePack);
            var tournament = ScreenKit.Build<TournamentViewController>(views, "Tournament");
            var navigation = ScreenKit.Navigation(views, tournament, packView);
            var alerts = SceneKit.Inactive("Alerts");
            var alert = ScreenKit.Alert<TournamentRewardsAlert>(alerts)
                .Set("flyingCoinTweener", ScreenKit.Build<TransformToTargetTweenerTrack>(main, "CoinFly"))
                .Set("flyingDiamondTweener", ScreenKit.Build<TransformToTargetTweenerTrack>(main, "DiamondFly").Set("duration", 4f));
            var continueRewards = ScreenKit.Button(alert.gameObject, "Continue", alert.OnContinueClicked);
            ScreenKit.Alerts(alerts, alert);
            main.SetActive(true);
            EngineLoop.Step();

            // Showing the tournament brings up the owed rewards.
            navigation.Show(ViewController.ViewType.Tournament);
            Assert.True(EngineLoop.RunUntil(() => alert.isActiveAndEnabled, 5f));
            // One row for the pack and one per card reward.
            Assert.Equal(3, SceneKit.Get<Transform>(alert, "container").childCount);

            ScreenKit.Click(continueRewards);
            // The packs wait for the diamonds' own (longer) flight.
            EngineLoop.Run(3f);
            Assert.Null(packView.Pack);
            Assert.True(EngineLoop.RunUntil(() => packView.Pack != null, 10f));
            // The pack's own coins and diamonds come with it.
            var pack = packView.Pack;
            Assert.Equal(CardPackType.Bronze, pack.Properties.PackType);
            // Worked example: 1000 coins before, 300 from the reward and 50 from the pack's coin
            // effects give 1350.
            Assert.Equal(coins + 300 + pack.Effects.OfType<CoinEffect>().Sum(e => e.Amount), player.Coins);
            Assert.Equal(diamonds + 20 + pack.Effects.OfType<DiamondEffect>().Sum(e => e.Amount), player.Diamonds);

            // The player taps through the pack and continues.
            for (int i = 0; i <= pack.Effects.Length; i++)
            {
                packView.OnScreenClicked();
            }
            EngineLoop.Run(2f);
            ScreenKit.Click(continuePack);

            // The alert is expected to close within 10 seconds of continuing past the pack.
            Assert.True(EngineLoop.RunUntil(() => !alert.isActiveAndEnabled, 10f));
            Assert.Equal(progress + 3 + pack.Effects.OfType<CardEffect>().Where(e => e.Name == card.Name).Sum(e => e.Amount), card.Progress);
            // Nothing may stay pending once the claim has finished.
            Assert.False(rewards.HasPendingRewards);
            AssertNoExceptionLogged();
        }

        [Fact]
        public void FlyingTrailsKeepTheirWidthToTheCanvasScaleAfterBeingReenabled()
        {
            var scene = SceneKit.Inactive("Main");
            var scaler = ScreenKit.Add<CanvasScaler>(scene, "Canvas");
            var trail = ScreenKit.Add<TrailRenderer>(scene, "Trail");
            trail.startWidth = trail.endWidth = 2f;
            var trails = ScreenKit.Add<TrailScaler>(scene, "Trails").Set("canvasScaler", scaler)
                .Set("trailCam", ScreenKit.Add<Camera>(scene, "TrailCam")).Set("trailRenderers", new[] { trail });
            scaler.transform.localScale = Vector3.one * 0.5f;
            scene.SetActive(true);
            EngineLoop.Step();
            // Width 2 at scale 0.5 gives 1.
            Assert.Equal(1f, trail.startWidth, 3);

            trails.gameObject.SetActive(false);
            trails.gameObject.SetActive(true);
            // The scale changes only after the scaler is enabled again, so it must keep reacting
            // after being re-enabled.
            scaler.transform.localScale = Vector3.one * 0.25f;
            EngineLoop.Step();
            // 2 × 0.25 = 0.5: the width comes from the configured 2, not from the already scaled
            // 1, which would give 0.25.
            Assert.Equal(0.5f, trail.startWidth, 3);
        }
    }
}
