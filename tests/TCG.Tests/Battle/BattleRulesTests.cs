using System;
using System.Collections.Generic;
using TCG.Controller;
using TCG.Model;
using TCG.SceneLoading;
using UnityEngine;
using Xunit;

namespace TCG.Tests.Battle
{
    public class BattleRulesTests : GameTest
    {
        [Fact]
        public void TimeRunningOutInTheFrameOfALethalHitEndsTheBattleAndPaysItOnce()
        {
            RootController.Create(BundledProperties);
            var root = RootController.Instance;
            root.PropertiesManager.GetOverriddenProperties("quanotro").ReplaceProperties(
                new Dictionary<string, string> { { "battle.battleDurationSeconds", "2" } });
            var checkpoint = root.CampaignController.Territories[0].Checkpoints[0];
            var scene = new BattleScene<BattleControllerCheckpoint>();
            var controller = scene.Controller;
            var player = BattlePlayer.CreateFromDeck(PlayerCard.GetCardListFrom(new List<string> { "Militia" }, null), 100f, true);
            // The militia (deployed after 1.5 s) hits the empty column's player for 7 at 2 s.
            var opponent = BattlePlayer.CreateFromDeck(new List<PlayerCard>(), 7f, false);
            controller.Reset();
            controller.SetupBattle(new BattleSceneData(player, opponent, checkpoint));
            scene.Ai.SetEnabled(false);
            controller.OnTimerPassed();
            int ends = 0;
            controller.OnBattleDidEndEvent += () => ends++;
            scene.DragHandCardToSlot(0, 0);

            // Frames of 0.5 s: the hit and the end of time both fall on the frame at 2 s.
            EngineLoop.Run(2f, 0.5f);
            Assert.True(controller.IsEnded);
            EngineLoop.Run(0.5f);

            Assert.Equal(1, ends);
            Assert.Equal(1, checkpoint.TimesWon);
            Assert.Single(root.CardPackController.GetOccupiedSlots());
        }

        [Fact]
        public void DrawingIntoAHandWithGapsShowsEachCardOnce()
        {
            RootController.Create(BundledProperties);
            // The battle tutorials draw into chosen slots, then refill the hand.
            var player = BattlePlayer.CreateFromDeck(PlayerCard.GetCardListFrom(new List<string> { "Squire", "Archer" }, null), 100f, true);
            player.DrawCardUnsorted(2);
            player.DrawCards();

            Assert.Equal(new[] { "Archer", "Squire", null, null }, Array.ConvertAll(player.Hand, card => card == null ? null : card.Name));
        }
    }
}
