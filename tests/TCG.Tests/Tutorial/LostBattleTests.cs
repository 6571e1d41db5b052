/*
 * Plays a lost campaign battle to its end and checks which tutorial follows. A session is started
 * through ScreenKit with the previous battlegrounds tutorial key, and the loading, battle and
 * world map scenes are registered. A battle is then loaded against the second territory's current
 * checkpoint. The player gives up and presses continue on the defeat screen, and the test waits
 * for the previous battlegrounds tutorial to become current.
 */
using TCG.Controller;
using TCG.EndOfBattle;
using TCG.Model;
using TCG.SceneLoading;
using TCG.Tests.Battle;
using TCG.Tests.Screens;
using TCG.Tutorial;
using TCG.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace TCG.Tests.Tutorial
{
    public class LostBattleTests : ScreenTest
    {
        [Fact]
        public void LosingInTheSecondTerritoryAndGoingOnStartsThePreviousBattlegroundsTutorial()
        {
            var root = ScreenKit.StartSessionAfterTutorials(TutorialController.PreviousBattlegroundsTutorialKey);
            TutorialScenes.MakeTutorialPresenter(GameObject.Find("Initializers").transform);
            TutorialScenes.LoadingScreens();
            // Stays null until the BattleView content runs during the load, so the wait below
            // checks it before reading Controller.
            BattleScene<BattleControllerCheckpoint> battle = null;
            TutorialScenes.BattleView<BattleControllerCheckpoint>(scene => battle = scene);
            SceneManager.SceneContent["WorldMap"] = () =>
            {
                TutorialScenes.Make<WorldMapSceneEntryPoint>("EntryPoint");
                TutorialScenes.Alerts(typeof(CardInfoAlert));
            };

            // Index 1 is the second territory; its checkpoint sets both the opponent and the scene
            // data.
            var checkpoint = root.CampaignController.Territories[1].CurrentCheckpointData;
            var player = BattlePlayer.CreatePlayerBattlePlayer(root.Player);
            RegularLoader.LoadScene("BattleView", new BattleSceneData(player, BattlePlayer.CreateOpponentForCheckpoint(checkpoint), checkpoint));
            Assert.True(EngineLoop.RunUntil(() => battle != null && battle.Controller.IsStarted, 20f));
            battle.Controller.PlayerGivesUp();
            Assert.True(battle.RunToResult(10f));

            battle.EndOfBattle.GetComponentInChildren<DefeatScreenPresenter>().OnContinueButtonClicked();
            Assert.True(EngineLoop.RunUntil(() => root.TutorialController.CurrentTutorial is PreviousBattlegroundsTutorial, 10f));
            AssertNoExceptionLogged();
        }
    }
}
