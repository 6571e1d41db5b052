/*
 * Checks the world map's path from tapping a territory to loading the battle. The test builds one
 * territory presenter per campaign territory, all pointing at one map director, plus the territory
 * UI with its card list and battle button, and a checkpoint alert with a fight button. Tapping the
 * first territory selects it and fills the card list, the battle button raises the alert for that
 * territory's current checkpoint, and fight passes the checkpoint, the alert's opponent and the
 * player to the BattleView load.
 */
using TCG.Controller;
using TCG.Effects;
using TCG.SceneLoading;
using TCG.Tests.UIFoundation;
using TCG.UI;
using TCG.UI.WorldMap;
using UnityEngine;
using Xunit;

namespace TCG.Tests.Screens
{
    public class WorldMapTests : ScreenTest
    {
        [Fact]
        public void TheCheckpointFightButtonLoadsTheBattleWithThatCheckpoint()
        {
            var root = ScreenKit.StartSession();
            // Loads of BattleView are recorded so the test can read the scene data that was
            // passed.
            var battleView = ScreenKit.RecordLoadOf("BattleView");

            var map = SceneKit.Inactive("WorldMap");
            var prefabs = SceneKit.Child(map, "Prefabs");
            prefabs.SetActive(false);
            var rewardCard = ScreenKit.Build<RewardCardPresenter>(prefabs, "RewardCard");

            var director = map.AddComponent<MapViewDirector>();
            var territories = new TerritoryPresenter[root.CampaignController.Territories.Count];
            for (int i = 0; i < territories.Length; i++)
            {
                // Each presenter's index matches its position in the campaign's territory list.
                territories[i] = ScreenKit.Build<TerritoryPresenter>(map, "Territory" + i).Set("index", i).Set("director", director);
            }
            var mapPresenter = ScreenKit.Build<MapPresenter>(map, "Map").Set("territories", territories);
            var territoryUi = ScreenKit.Add<CanvasGroupFader>(map, "TerritoryUI");
            territoryUi.gameObject.AddComponent<CanvasGroup>();
            var cards = ScreenKit.Build<CardsInTerritoryPresenter>(territoryUi.gameObject, "Cards").Set("cardPrefab", rewardCard);
            ScreenKit.Wire(director.Set("mapPresenter", mapPresenter).Set("territoryUi", territoryUi).Set("cardsInTerritory", cards));
            var battleButton = ScreenKit.Button(territoryUi.gameObject, "Battle", director.OnBattleButtonClicked);

            var alerts = SceneKit.Inactive("Alerts");
            var alert = ScreenKit.Alert<CheckpointAlert>(alerts);
            var fightButton = ScreenKit.Button(alert.gameObject, "Fight", alert.OnFightClicked);
            ScreenKit.Alerts(alerts, alert);

            map.SetActive(true);
            EngineLoop.Step();
            // -1 marks that no territory is selected before any tap.
            Assert.Equal(-1, director.CurrentTerritoryIndex);

            // The player taps the first battleground, then its battle button.
            territories[0].OnClicked();
            Assert.Equal(0, director.CurrentTerritoryIndex);
            // Selecting a territory fills the card list from the reward card prefab.
            Assert.True(cards.transform.childCount > 0);
            ScreenKit.Click(battleButton);
            Assert.True(EngineLoop.RunUntil(() => alert.isActiveAndEnabled, 5f));
            var checkpoint = root.CampaignController.Territories[0].CurrentCheckpointData;
            // The alert holds the very checkpoint object of the selected territory.
            Assert.Same(checkpoint, alert.Checkpoint);
            // No coins are shown: the checkpoint holds no goody, the only way it pays coins.
            Assert.False(SceneKit.Get<TMPro.TextMeshProUGUI>(alert, "coinRewardLabel").gameObject.activeSelf);

            ScreenKit.Click(fightButton);
            Assert.True(EngineLoop.RunUntil(() => battleView.Data != null, 10f));
            var data = Assert.IsType<BattleSceneData>(battleView.Data);
            Assert.Same(checkpoint, data.Checkpoint);
            // The battle is loaded against the same opponent object the alert held.
            Assert.Same(alert.Opponent, data.Opponent);
            Assert.True(data.Player.IsPlayer);
            AssertNoExceptionLogged();
        }
    }
}
