/*
 * Boots the game through the tutorial test harness and checks where the start goes. A new player
 * goes to the welcome loading screen and the battle tutorial. A player with the battle tutorials
 * finished and saved goes to Main. A game past its lock date or needing an update goes to the
 * locked view. Restart tears down the engine loop, the root controller and the scene list, so a
 * second start in the same test runs from scratch.
 */
using TCG.Controller;
using TCG.SceneLoading;
using TCG.Tutorial;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace TCG.Tests.Tutorial
{
    public class StartTests : TutorialTest
    {
        /// <summary>
        /// Set by the recorder in LockedGameView; the as cast leaves it null when the loader passes
        /// data of another type.
        /// </summary>
        private LockedGameSceneData _lockData;

        protected override void BuildScenes()
        {
            base.BuildScenes();
            SceneManager.SceneContent["LockedGameView"] = () => TutorialScenes.Record(data => _lockData = data as LockedGameSceneData);
        }

        /// <summary>
        /// Clears LoadedScenes, so the second start's assertions see only its own scenes.
        /// </summary>
        private void Restart(string properties)
        {
            EngineLoop.Reset();
            RootController.Delete();
            LoadedScenes.Clear();
            Start(properties);
        }

        [Fact]
        public void ANewPlayerGoesToTheBattleTutorialAndWithItFinishedToMain()
        {
            Start(BundledProperties);
            Assert.Equal(new[] { "CalrofenWelcomeLoadingScreen", "BattleView" }, LoadedScenes);
            Assert.True(EngineLoop.RunUntil(() => Battle.Controller.IsStarted, 5f));
            Assert.IsType<BattleTutorial_01>(Tutorials.CurrentTutorial);
            Assert.Same(Battle.Controller, Tutorials.BattleController);

            // With the three battle tutorials ended finished and saved, the next start goes to Main.
            FinishBattleTutorials();
            RootController.Instance.SaveAll();
            Restart(BundledProperties);
            Assert.Equal(new[] { "CalrofenSplashLoadingScreen", "Main" }, LoadedScenes);
            Assert.False(Tutorials.ShouldStartBattleTutorial());
        }

        [Fact]
        public void APassedLockDateOrARequiredUpdateSendsTheStartToTheLockedView()
        {
            Start(BundledProperties.Replace("game.versionLockDates =", "game.versionLockDates = " + VersionUpdateController.GameVersion + "@2020-01-01T00:00:00Z"));
            Assert.Equal(new[] { "CalrofenSplashLoadingScreen", "LockedGameView" }, LoadedScenes);
            Assert.Equal(LockReason.BetaEnded, _lockData.Reason);

            Restart(BundledProperties + "\ngame.requiredVersion = 99.0.0\n");
            Assert.Equal(new[] { "CalrofenSplashLoadingScreen", "LockedGameView" }, LoadedScenes);
            Assert.Equal(LockReason.NewVersionAvailable, _lockData.Reason);
        }
    }
}
