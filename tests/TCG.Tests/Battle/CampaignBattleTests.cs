/*
 * Plays whole campaign checkpoint battles through the engine loop and checks what they leave
 * behind. StartCheckpointBattle builds a battle scene and prepares its checkpoint controller. Each
 * test then waits out the countdown, and either plays or gives up, reading the controller's events
 * and end state. The first test deletes and recreates the root controller to check the saved
 * outcome. The second follows the defeat screen's retry into a recorded BattleView load.
 */
using System.Collections.Generic;
using TCG.Battle.Card;
using TCG.CardPacks;
using TCG.Controller;
using TCG.EndOfBattle;
using TCG.Model;
using TCG.SceneLoading;
using TCG.Tests.Screens;
using UnityEngine;
using Xunit;

namespace TCG.Tests.Battle
{
    public class CampaignBattleTests : GameTest
    {
        /// <summary>
        /// What BattleSceneEntryPoint does for campaign scene data: select (reset) the checkpoint
        /// controller, set it up from the data, then start the countdown.
        /// </summary>
        private static BattleScene<BattleControllerCheckpoint> StartCheckpointBattle(CheckpointData checkpoint)
        {
            var scene = new BattleScene<BattleControllerCheckpoint>();
            var player = BattlePlayer.CreatePlayerBattlePlayer(RootController.Instance.Player);
            var opponent = BattlePlayer.CreateOpponentForCheckpoint(checkpoint);
            // Reset comes before SetupBattle so the new players and checkpoint are applied to a
            // cleared controller. StartBattleAfterCountdown is called last, which is why the tests
            // first wait for IsStarted.
            scene.Controller.Reset();
            scene.Controller.SetupBattle(new BattleSceneData(player, opponent, checkpoint));
            scene.Controller.StartBattleAfterCountdown();
            return scene;
        }

        [Fact]
        public void CampaignBattleIsPlayedToItsEndAndItsResultIsAppliedAndSaved()
        {
            RootController.Create(BundledProperties);
            // A fixed seed makes the random draws in the battle repeat from run to run.
            UnityEngine.Random.InitState(3);
            var root = RootController.Instance;
            // The player's cards are levelled to 4 because every later assert expects this battle
            // to be won.
            PlayerCard.LevelupCards(root.Player.FoundCardCollection, 4);
            var checkpoint = root.CampaignController.Territories[0].CurrentCheckpointData;
            // The goody is what makes the win pay coins, and coinsBefore is the baseline for that
            // check.
            checkpoint.EnableGoody();
            long coinsBefore = root.Player.Coins;

            var scene = StartCheckpointBattle(checkpoint);
            var controller = scene.Controller;
            // These counters are fed by the controller's events. They show that both sides played
            // and attacks were processed, and they count how often the end event fired.
            int playerPlays = 0, opponentPlays = 0, attacks = 0, ends = 0;
            controller.OnPlayerCardPlayedEvent += slot => playerPlays++;
            controller.OnOpponentCardPlayedEvent += slot => opponentPlays++;
            controller.OnAttacksProcessedEvent += processed => attacks += processed.Count;
            controller.OnBattleDidEndEvent += () => ends++;

            // The countdown runs before the battle starts and the player may play.
            Assert.True(EngineLoop.RunUntil(() => controller.IsStarted, 6f));
            // Each engine step tries to play a card the player can afford and stops once the
            // battle ends. The limit is the battle's length plus one second of slack.
            Assert.True(EngineLoop.RunUntil(() =>
            {
                scene.PlayAffordableCard();
                return controller.IsEnded;
            }, controller.BattleDurationInSeconds + 1f));

            Assert.True(playerPlays > 0 && opponentPlays > 0 && attacks > 0);
            // The end event must have fired exactly once, so the end handling ran a single time.
            Assert.Equal(1, ends);

            // The won battle: a promise of the tutorial pack, the goody coins, one more win for the
            // checkpoint and the next checkpoint current, shown on the victory screen.
            var promise = root.CardPackController.GetPromise(0);
            Assert.Equal(CardPackType.Tutorial2, promise.Type);
            Assert.True(root.Player.Coins > coinsBefore);
            Assert.Equal(1, checkpoint.TimesWon);
            // After a win, the territory's current checkpoint moves from index 0 to index 1.
            Assert.Same(root.CampaignController.Territories[0].Checkpoints[1], root.CampaignController.Territories[0].CurrentCheckpointData);
            // RunToResult steps the loop for up to 10 seconds until the end-of-battle result is
            // shown.
            Assert.True(scene.RunToResult(10f));
            Assert.True(scene.EndOfBattle.transform.Find("Victory").gameObject.activeSelf);

            long coins = root.Player.Coins;
            // Recreating the root controller builds a fresh player and campaign. The equal values
            // below therefore show that the coins, the pack promise and the checkpoint progress
            // persisted.
            RootController.Delete();
            RootController.Create(BundledProperties);
            root = RootController.Instance;
            Assert.Equal(coins, root.Player.Coins);
            Assert.Equal(CardPackType.Tutorial2, root.CardPackController.GetPromise(0).Type);
            // The won checkpoint is looked up again by index, because the checkpoint object held
            // from before belongs to the deleted root.
            Assert.Equal(1, root.CampaignController.Territories[0].Checkpoints[0].TimesWon);
            Assert.Equal(1, root.CampaignController.Territories[0].Progress);
        }

        [Fact]
        public void GivingUpLosesOnceAndTheDefeatScreensRetryReloadsTheSameCheckpoint()
        {
            RootController.Create(BundledProperties);
            var root = RootController.Instance;
            var checkpoint = root.CampaignController.Territories[0].CurrentCheckpointData;
            var scene = StartCheckpointBattle(checkpoint);
            var controller = scene.Controller;
            var log = new List<string>();
            // Every log message is collected so the tracking lines for the give-up and the restart
            // can be searched for.
            Application.logMessageReceived += (message, stack, type) => log.Add(message);
            Assert.True(EngineLoop.RunUntil(() => controller.IsStarted, 6f));
            // One second of battle time passes after the start before the player gives up.
            EngineLoop.Run(1f);

            // Giving up ends the battle without any engine step, which is why IsEnded is asserted
            // right after.
            controller.PlayerGivesUp();

            Assert.True(controller.IsEnded);
            Assert.Equal(1, checkpoint.TimesLost);
            Assert.Equal(0, checkpoint.TimesWon);
            Assert.Contains(log, line => line.StartsWith("[Tracking] ArenaGiveUp"));
            // Passing true includes inactive objects, because the defeat screen is still hidden
            // until RunToResult runs.
            var defeat = scene.EndOfBattle.GetComponentInChildren<DefeatScreenPresenter>(true);
            Assert.True(scene.RunToResult(3f));
            Assert.True(defeat.gameObject.activeSelf);

            // The loading screen's loader (as that scene holds one) carries the new battle's data
            // to the battle scene's entry point.
            var battleView = ScreenKit.RecordLoadOf("BattleView");
            // Retry starts a recorded load of BattleView. The loaded data becomes visible only
            // after further engine steps.
            defeat.OnRetryButtonClicked();

            Assert.Contains(log, line => line.StartsWith("[Tracking] ArenaRestart"));
            // The retry does not count another loss on the checkpoint.
            Assert.Equal(1, checkpoint.TimesLost);
            Assert.True(EngineLoop.RunUntil(() => battleView.Data != null, 10f));
            var battleData = Assert.IsType<BattleSceneData>(battleView.Data);
            Assert.Same(checkpoint, battleData.Checkpoint);
            // The retry builds a new BattlePlayer instead of reusing the one from the ended
            // battle.
            Assert.NotSame(controller.Player, battleData.Player);
        }
    }
}
