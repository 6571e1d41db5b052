/*
 * Battle rules tests built on the bundled balance properties, each setting up a checkpoint battle
 * with the AI switched off and cards played by dragging from the hand. Time moves only through
 * EngineLoop, so a test decides which events share a frame. Two tests override single properties
 * under "quanotro" before the battle is set up. One test drives the card effect component directly
 * with a hand-made prefab list, and one checks the hand after two draws, without a battle.
 */
using System;
using System.Collections.Generic;
using TCG.Battle.Card;
using TCG.Controller;
using TCG.Model;
using TCG.Properties;
using TCG.SceneLoading;
using TCG.Tests.UIFoundation;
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
            // Two seconds of battle make the end of time fall on the same frame as the militia's
            // first hit.
            root.PropertiesManager.GetOverriddenProperties("quanotro").ReplaceProperties(
                new Dictionary<string, string> { { "battle.battleDurationSeconds", "2" } });
            var checkpoint = root.CampaignController.Territories[0].Checkpoints[0];
            var scene = new BattleScene<BattleControllerCheckpoint>();
            var controller = scene.Controller;
            // The opponent starts with 7, exactly the militia's hit, so that hit is lethal.
            var player = BattlePlayer.CreateFromDeck(PlayerCard.GetCardListFrom(new List<string> { "Militia" }, null), 100f, true);
            // The militia (deployed after 1.5 s) hits the empty column's player for 7 at 2 s.
            var opponent = BattlePlayer.CreateFromDeck(new List<PlayerCard>(), 7f, false);
            controller.Reset();
            controller.SetupBattle(new BattleSceneData(player, opponent, checkpoint));
            scene.Ai.SetEnabled(false);
            controller.OnTimerPassed();
            int ends = 0;
            // Subscribed only after setup, so the count covers just the ends that come from the
            // frames run below.
            controller.OnBattleDidEndEvent += () => ends++;
            scene.DragHandCardToSlot(0, 0);

            // Frames of 0.5 s: the hit and the end of time both fall on the frame at 2 s.
            EngineLoop.Run(2f, 0.5f);
            Assert.True(controller.IsEnded);
            // One more frame after the end, to show that neither the end event nor the payout
            // comes again.
            EngineLoop.Run(0.5f);

            // A single end, a single checkpoint win and a single occupied card pack slot mean the
            // battle was paid once.
            Assert.Equal(1, ends);
            Assert.Equal(1, checkpoint.TimesWon);
            Assert.Single(root.CardPackController.GetOccupiedSlots());
        }

        [Fact]
        public void ACardWithoutArtIsLoggedAndStillPlayed()
        {
            RootController.Create(BundledProperties);
            var root = RootController.Instance;
            root.PropertiesManager.GetOverriddenProperties("quanotro").ReplaceProperties(
                new Dictionary<string, string> { { "Militia.spriteIdentifier", "Missing" } });
            var log = new List<string>();
            // Collects every logged message so the missing-art message can be looked up.
            Application.logMessageReceived += (message, stack, type) => log.Add(message);
            var scene = new BattleScene<BattleControllerCheckpoint>();
            var player = BattlePlayer.CreateFromDeck(PlayerCard.GetCardListFrom(new List<string> { "Militia" }, null), 100f, true);
            var opponent = BattlePlayer.CreateFromDeck(new List<PlayerCard>(), 100f, false);
            scene.Controller.Reset();
            scene.Controller.SetupBattle(new BattleSceneData(player, opponent, root.CampaignController.Territories[0].Checkpoints[0]));
            scene.Ai.SetEnabled(false);
            scene.Controller.OnTimerPassed();

            scene.DragHandCardToSlot(0, 0);

            Assert.Contains("Unable to get large texture for 'Missing'", log);
            // The card still reaches table slot 0 under its own name despite the missing sprite.
            Assert.Equal("Militia", scene.Controller.Player.Table[0].OriginalCard.Name);
        }

        [Fact]
        public void ATimedEffectPlaysAgainAfterItsCardWasHidden()
        {
            var card = new GameObject("Card");
            var fx = card.AddComponent<BattleCardFx>();
            var stun = new GameObject("StunEffect");
            stun.AddComponent<ParticleSystem>();
            var prefabs = ScriptableObject.CreateInstance<BattleVFXPrefabs>();
            // The private fields are filled through SceneKit so that a stun shows the StunEffect
            // prefab as a continuous effect.
            SceneKit.Set(prefabs, "continuousEffects", new[] { new BattleVFXPrefabs.TraitEffect { effectForTrait = CardProperties.Trait.Stun, effectPrefab = stun } });
            SceneKit.Set(fx, "vfxPrefabs", prefabs);
            fx.ReceiveStun(5f, false);
            // The one child is the stun effect placed under the card.
            Assert.Equal(1, card.transform.childCount);

            // A killed card's root is hidden, which ends its effects; the next card there is stunned.
            card.SetActive(false);
            EngineLoop.Step();
            card.SetActive(true);
            fx.ReceiveStun(5f, false);

            // Still one child: the effect shows again after hiding, neither missing nor doubled.
            Assert.Equal(1, card.transform.childCount);

            // A non-looping effect ends with its particles, and the next stun shows a new one.
            SceneKit.Set(stun.GetComponent<ParticleSystem>(), "m_Loop", false);
            card.SetActive(false);
            EngineLoop.Step();
            card.SetActive(true);
            fx.ReceiveStun(10f, false);
            // The burst is kept so that its removal can be checked after its particles end.
            GameObject burst = card.transform.GetChild(0).gameObject;
            // Six seconds of frames let the non-looping particles run out.
            EngineLoop.Run(6f);
            fx.ReceiveStun(10f, false);

            // Compared with == rather than Assert.Null, so a destroyed object counts as null.
            Assert.True(burst == null);
            Assert.Equal(1, card.transform.childCount);
        }

        [Fact]
        public void DrawingIntoAHandWithGapsShowsEachCardOnce()
        {
            RootController.Create(BundledProperties);
            // The battle tutorials draw into chosen slots, then refill the hand.
            var player = BattlePlayer.CreateFromDeck(PlayerCard.GetCardListFrom(new List<string> { "Squire", "Archer" }, null), 100f, true);
            player.DrawCardUnsorted(2);
            player.DrawCards();

            // The four-slot hand holds each of the two deck cards once, with the other slots left
            // empty.
            Assert.Equal(new[] { "Archer", "Squire", null, null }, Array.ConvertAll(player.Hand, card => card == null ? null : card.Name));
        }
    }
}
