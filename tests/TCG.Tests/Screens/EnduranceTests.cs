using TCG.SceneLoading;
using TCG.Tests.UIFoundation;
using TCG.UI;
using UnityEngine;
using Xunit;

namespace TCG.Tests.Screens
{
    public class EnduranceTests : ScreenTest
    {
        [Fact]
        public void TheTiersViewListsTheTiersAndItsButtonStartsTheNextEnduranceBattle()
        {
            var root = ScreenKit.StartSession();
            var battleView = ScreenKit.RecordLoadOf("BattleView");
            var scene = SceneKit.Inactive("EnduranceMode");
            var prefabs = SceneKit.Child(scene, "Prefabs");
            prefabs.SetActive(false);
            var tiers = ScreenKit.Build<EnduranceTiersViewController>(scene, "Tiers")
                .Set("tierPrefab", ScreenKit.Build<EnduranceTierPresenter>(prefabs, "Tier"));
            var battleButton = ScreenKit.Bind(tiers, "battleButton", tiers.OnBattleClicked);
            ScreenKit.Navigation(scene, tiers);
            var entryPoint = scene.AddComponent<EnduranceSceneEntryPoint>();
            scene.SetActive(true);
            EngineLoop.Step();

            entryPoint.OnSceneLoaded(null);
            EngineLoop.Run(1f);
            Assert.Equal(IXBERO.UI.ViewStatus.Shown, tiers.ViewStatus);
            var endurance = root.EnduranceController;
            Assert.True(endurance.TierCount > 0);
            Assert.Equal(endurance.TierCount, tiers.Tiers.Count);
            Assert.Equal(root.Player.ActiveBattleDeck, endurance.EnduranceBattleDeck);

            ScreenKit.Click(battleButton);
            Assert.True(EngineLoop.RunUntil(() => battleView.Data != null, 10f));
            var data = Assert.IsType<EnduranceBattleSceneData>(battleView.Data);
            Assert.True(data.Player.IsPlayer);
            Assert.False(data.Opponent.IsPlayer);
            Assert.True(endurance.HasStarted);
            AssertNoExceptionLogged();
        }
    }
}
