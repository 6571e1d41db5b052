/*
 * Plays the scripted battle tutorials to their ends. The first is won, recorded as finished, and
 * hands over to the second through a loading screen. Losing the third shows an alert. Its first
 * button replays the battle, and its second goes to Main with the tutorial pack applied and set to
 * open at once.
 */
using IXBERO.AlertSystem;
using TCG.CardPacks;
using TCG.Controller;
using TCG.SceneLoading;
using TCG.Tutorial;
using UnityEngine;
using Xunit;

namespace TCG.Tests.Tutorial
{
    public class BattleTutorialTests : TutorialTest
    {
        [Fact]
        public void TheFirstBattleTutorialPlayedToItsEndLeadsToTheNextOne()
        {
            // A fixed seed keeps the scripted battle's outcome the same on each run.
            UnityEngine.Random.InitState(1);
            Start(BundledProperties);
            var first = Tutorials.CurrentTutorial;
            Assert.IsType<BattleTutorial_01>(first);

            Assert.True(PlayUntil(() => Battle.Controller.IsEnded));
            Assert.True(Battle.Controller.PlayerWon);
            // PlayUntil runs inside WaitForLoad, so the next battle scene has loaded before the
            // checks below.
            WaitForLoad(() => PlayUntil(() => Tutorials.CurrentTutorial != first, 5f));
            // Scenes in load order: the welcome screen and first battle, then a loading screen
            // into the second battle.
            Assert.Equal(new[] { "CalrofenWelcomeLoadingScreen", "BattleView", "LoadingScreen", "BattleView" }, LoadedScenes);
            Assert.True(Tutorials.HasFinishedTutorial(TutorialController.BattleTutorial_01Key));
            Assert.IsType<BattleTutorial_02>(Tutorials.CurrentTutorial);
        }

        [Fact]
        public void TheLastBattleTutorialLostIsReplayedOrGivesTheTutorialPackAndGoesToMain()
        {
            StartThirdBattleTutorial();

            // The player lets the opponent's cards through and loses; the tutorial offers a replay.
            var lost = AlertController.Instance.GetAlert<GenericAlert>();
            Assert.True(PlayUntil(() => lost.Status == AlertStatus.Shown));
            Assert.False(Battle.Controller.PlayerWon);
            // The first button replays: the current tutorial is still the third battle tutorial.
            WaitForLoad(() => lost.OnFirstButtonClicked());
            Assert.IsType<BattleTutorial_03>(Tutorials.CurrentTutorial);

            // Lost again, the player goes on: the tutorial pack is applied and Main opens it.
            lost = AlertController.Instance.GetAlert<GenericAlert>();
            Assert.True(PlayUntil(() => lost.Status == AlertStatus.Shown));
            WaitForLoad(() => lost.OnSecondButtonClicked());
            Assert.Equal("Main", LoadedScenes[LoadedScenes.Count - 1]);
            Assert.False(Tutorials.ShouldStartBattleTutorial());
            var data = (EndOfBattleSceneData)MainData;
            Assert.True(data.ImmediatelyOpenPack);
            Assert.Equal(CardPackType.Tutorial1, data.BattleResult.RewardType);
            // Only card effects are checked; the pack's other effects are skipped. Each card
            // granted must now be in the collection.
            foreach (CardPackEffect effect in data.BattleResult.InstantiatedReward.Effects)
            {
                var card = effect as CardEffect;
                if (card != null)
                {
                    Assert.Contains(RootController.Instance.Player.FoundCardCollection, found => found.Name == card.Name);
                }
            }
        }
    }
}
