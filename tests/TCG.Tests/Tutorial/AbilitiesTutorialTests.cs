/*
 * Plays the first campaign battle after the battle tutorials and checks the abilities tutorial. It
 * takes over from the first official battle tutorial and pauses the battle. It explains traits
 * that appear on the player's hand or the opponent's table, and the battle resumes when it ends.
 * Its record of shown traits survives a save and a fresh root.
 */
using System;
using System.Collections.Generic;
using TCG.Controller;
using TCG.Model;
using TCG.Properties;
using TCG.SceneLoading;
using TCG.Tests.Battle;
using TCG.Tests.UIFoundation;
using TCG.Tutorial;
using TMPro;
using UnityEngine;
using Xunit;

namespace TCG.Tests.Tutorial
{
    public class AbilitiesTutorialTests : TutorialTest
    {
        [Fact]
        public void AnUnseenTraitPausesTheBattleIsExplainedAndRemembered()
        {
            // A fixed seed keeps the dealt hand and table, and so the traits explained, the same
            // on each run.
            UnityEngine.Random.InitState(4);
            Start(BundledProperties);
            FinishBattleTutorials();

            // The first campaign battle: the first official battle tutorial hands over to the
            // abilities tutorial when the battle starts.
            BattleScene<BattleControllerCheckpoint> battle = null;
            // Registers a callback that captures the battle scene when BattleView loads.
            TutorialScenes.BattleView<BattleControllerCheckpoint>(scene => battle = scene);
            var checkpoint = RootController.Instance.CampaignController.Territories[0].CurrentCheckpointData;
            var data = new BattleSceneData(BattlePlayer.CreatePlayerBattlePlayer(RootController.Instance.Player), BattlePlayer.CreateOpponentForCheckpoint(checkpoint), checkpoint);
            WaitForLoad(() => RegularLoader.LoadScene("BattleView", data));
            Assert.IsType<FirstOfficialBattleTutorial>(Tutorials.CurrentTutorial);
            var abilities = Tutorials.AbilitiesTutorial;

            Assert.True(PlayUntil(() => Tutorials.CurrentTutorial == abilities));
            Assert.True(battle.Controller.IsPaused);
            var cards = new List<PlayerCard>(battle.Controller.Player.Hand);
            // The cards visible at the pause are the hand plus the originals of the opponent's
            // table cards. Empty table slots are added as null and skipped by the checks below.
            Array.ForEach(battle.Controller.Opponent.Table, card => cards.Add(card == null ? null : card.OriginalCard));

            // The explanation texts follow one another in the tutorial's text box.
            var label = SceneKit.Get<TextMeshProUGUI>(SceneKit.Get<TutorialTextPresenter>(TutorialPresenter.Instance, "text"), "text");
            var texts = new List<string>();
            Assert.True(PlayUntil(() =>
            {
                // A text is recorded only when it differs from the last one, so a text held over
                // several frames appears once.
                if (texts.Count == 0 || texts[texts.Count - 1] != label.text)
                {
                    texts.Add(label.text);
                }
                return Tutorials.CurrentTutorial == null;
            }));
            Assert.False(battle.Controller.IsPaused);
            var shown = new List<CardProperties.Trait>();
            // Each enum value is checked. Every trait marked as shown must be on a visible card,
            // and its translated explanation must be among the texts.
            foreach (CardProperties.Trait trait in Enum.GetValues(typeof(CardProperties.Trait)))
            {
                if (abilities.HasShownTrait(trait))
                {
                    shown.Add(trait);
                    Assert.Contains(cards, card => card != null && card.HasTrait(trait));
                    Assert.Contains(CalrofenLocalizations.GetTraitExplanation(trait).Translate(), texts);
                }
            }
            // At least one trait must have been explained for the rest of the test to mean
            // anything.
            Assert.NotEmpty(shown);

            // A later session still knows the explained traits.
            RootController.Instance.SaveAll();
            // The engine loop is reset before the root is deleted and recreated, so nothing from
            // the old session keeps running.
            EngineLoop.Reset();
            RootController.Delete();
            RootController.Create(BundledProperties);
            Assert.All(shown, trait => Assert.True(Tutorials.AbilitiesTutorial.HasShownTrait(trait)));
        }
    }
}
