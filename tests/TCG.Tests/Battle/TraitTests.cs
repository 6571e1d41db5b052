using System;
using System.Collections.Generic;
using TCG.Controller;
using TCG.Effects;
using TCG.Model;
using TCG.SceneLoading;
using TCG.Tests.UIFoundation;
using UnityEngine;
using Xunit;

namespace TCG.Tests.Battle
{
    /// <summary>
    /// Cards from the bundled balance properties at level 1 meet on the table; the AI is switched
    /// off and the opponent's cards are played through the controller as the AI would. Times are
    /// battle seconds after both sides played at once, chosen between the hits they tell apart.
    /// </summary>
    public class TraitTests : GameTest
    {
        private BattleScene<BattleControllerCheckpoint> _scene;

        private BattleControllerCheckpoint Controller { get { return _scene.Controller; } }

        private void StartBattle(float energyStart, string[] playerDeck, string[] opponentDeck)
        {
            RootController.Create(BundledProperties);
            _scene = new BattleScene<BattleControllerCheckpoint>();
            var player = BattlePlayer.CreateFromDeck(PlayerCard.GetCardListFrom(new List<string>(playerDeck), null), 100f, true);
            var opponent = BattlePlayer.CreateFromDeck(PlayerCard.GetCardListFrom(new List<string>(opponentDeck), null), 100f, false);
            Controller.Reset();
            Controller.EnergyStart = energyStart;
            Controller.SetupBattle(new BattleSceneData(player, opponent, RootController.Instance.CampaignController.Territories[0].Checkpoints[0]));
            _scene.Ai.SetEnabled(false);
            Controller.OnTimerPassed();
        }

        private void PlayerPlays(string card, int slot)
        {
            _scene.DragHandCardToSlot(Array.FindIndex(Controller.Player.Hand, c => c != null && c.Name == card), slot);
        }

        private void OpponentPlays(string card, int slot)
        {
            Assert.True(Controller.OpponentPlaysCard(Array.FindIndex(Controller.Opponent.Hand, c => c != null && c.Name == card), slot));
        }

        private static void RunTo(BattleControllerBase controller, float seconds)
        {
            EngineLoop.RunUntil(() => controller.SecondsElapsedInBattle >= seconds, seconds + 1f);
        }

        [Fact]
        public void ShieldStrikeBackAndStunWorkAgainstTheAttacker()
        {
            StartBattle(10f, new[] { "Spearman", "Squire", "Sorceress", "Militia" }, new[] { "Militia", "Scout", "Brute" });
            PlayerPlays("Spearman", 0);
            PlayerPlays("Squire", 1);
            PlayerPlays("Sorceress", 2);
            OpponentPlays("Militia", 0);
            OpponentPlays("Scout", 1);
            OpponentPlays("Brute", 2);
            var militia = Controller.Opponent.Table[0];
            var squire = Controller.Player.Table[1];
            var sorceress = Controller.Player.Table[2];

            RunTo(Controller, 3.9f);
            // The militia's hit (2.0 s) is struck back at once, besides the spearman's own (2.5 s).
            Assert.Equal(25f - 2 * 12f, militia.CurrentHealth);
            Assert.False(Controller.Player.Table[0].HasStrikeBackLeft);
            // The scout's first hit (1.5 s) is shielded, its second (3.0 s) lands.
            Assert.Equal(45f - 8f, squire.CurrentHealth);

            // The brute, stunned for 2 s by the sorceress's hit at 3.0 s, strikes again at 7.5 s
            // instead of 5.5 s.
            RunTo(Controller, 6.5f);
            Assert.Equal(55f - 16f, sorceress.CurrentHealth);
            RunTo(Controller, 7.8f);
            Assert.Equal(55f - 2 * 16f, sorceress.CurrentHealth);
        }

        [Fact]
        public void HealMendsAHitNeighbourOnceForEachDirection()
        {
            StartBattle(10f, new[] { "Militia", "Acolyte" }, new[] { "Militia" });
            PlayerPlays("Militia", 0);
            PlayerPlays("Acolyte", 1);
            OpponentPlays("Militia", 0);
            var militia = Controller.Player.Table[0];

            // The hit of 7 at 2.0 s is healed by 8 (up to the militia's 25), the one at 3.5 s not.
            RunTo(Controller, 2.2f);
            Assert.Equal(25f, militia.CurrentHealth);
            RunTo(Controller, 3.9f);
            Assert.Equal(25f - 7f, militia.CurrentHealth);
        }

        [Fact]
        public void PoisonTicksRampageOverflowsAndReviveHealsThePlayer()
        {
            StartBattle(10f, new[] { "Alchemist", "Brute", "Monk", "Militia" }, new[] { "Militia", "Militia", "Militia" });
            SceneKit.Set(_scene.Presenter, "rampageSwooshColor", Color.red);
            _scene.Presenter.transform.Find("Battle").position = new Vector3(0f, 5f, 0f);
            Controller.Player.CurrentHealth = 50f;
            PlayerPlays("Alchemist", 0);
            PlayerPlays("Brute", 1);
            PlayerPlays("Monk", 2);
            OpponentPlays("Militia", 0);
            OpponentPlays("Militia", 1);
            OpponentPlays("Militia", 2);
            var poisoned = Controller.Opponent.Table[0];

            EngineLoop.Step();
            Assert.Equal(60f, Controller.Player.CurrentHealth);

            // Hits of 6 at 2.5 s and 4.5 s, poison ticks of 3 at 3, 4 and 5 s.
            RunTo(Controller, 5.3f);
            Assert.Equal(25f - 2 * 6f - 3 * 3f, poisoned.CurrentHealth);
            RunTo(Controller, 6.2f);
            Assert.Equal(25f - 2 * 6f - 3 * 3f, poisoned.CurrentHealth);

            // The brute's second hit (5.5 s) kills its militia with 9 health left; the other 7
            // go on to the opponent.
            Assert.Null(Controller.Opponent.Table[1]);
            Assert.Equal(100f - 7f, Controller.Opponent.CurrentHealth);
            // Its swoosh hits the opponent's damage position, which lies in the battle root's space.
            var rampage = Array.Find(UnityEngine.Object.FindObjectsOfType<AttackEffectPresenter>(),
                effect => effect.transform.Find("SwooshSprite").GetComponent<SpriteRenderer>().color == Color.red);
            Assert.Equal(new Vector3(0f, 5f, 0f), rampage.transform.Find("Hit").position);
        }

        [Fact]
        public void DrainEnergizeAmbushFastAttackAndTheEnergyACardNeeds()
        {
            StartBattle(5f, new[] { "Slinger", "Bard", "Archer", "Militia" }, new[] { "Scout", "Militia" });
            PlayerPlays("Slinger", 0);
            PlayerPlays("Bard", 1);
            Assert.True(Controller.Player.CurrentEnergy < 1f);

            // Not enough energy: the archer stays in the hand.
            PlayerPlays("Archer", 2);
            Assert.Null(Controller.Player.Table[2]);
            Assert.Contains(Controller.Player.Hand, c => c != null && c.Name == "Archer");

            OpponentPlays("Scout", 0);
            EngineLoop.Step();
            Assert.Equal(5f - 2f - 1f, Controller.Opponent.CurrentEnergy, 1);
            Assert.False(Controller.Opponent.Table[0].HasAmbushLeft);

            // Energized, the player gains twice the 0.5 energy per second.
            float energy = Controller.Player.CurrentEnergy;
            RunTo(Controller, 2f);
            Assert.Equal(energy + 2f * 0.5f * (2f - 1f / 30f), Controller.Player.CurrentEnergy, 1);

            PlayerPlays("Archer", 2);
            Assert.Equal("Archer", Controller.Player.Table[2].OriginalCard.Name);
            int archerHits = 0;
            Controller.OnAttacksProcessedEvent += attacks => archerHits += attacks.FindAll(a => a.AttackingCard.OriginalCard.Name == "Archer").Count;
            // Deployed after 1.5 s, the archer hits every second.
            RunTo(Controller, 2f + 5.4f);
            Assert.Equal(4, archerHits);
        }
    }
}
