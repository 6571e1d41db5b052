/*
 * Runs an endurance-mode battle. It records which of the player's cards reach the table and, only
 * on a win, marks those cards as used in the EnduranceController, so they stay spent for the rest
 * of the run. Results are reported to both tracking systems, and a win moves the tier forward
 * through EnduranceController.BattleWon. Restarting builds a fresh battle from the endurance deck
 * against a newly picked bot and reloads the battle scene.
 */
using System.Collections.Generic;
using TCG.Model;
using TCG.SceneLoading;
using TCG.Track;
using TCG.GameSparks;
using UnityEngine;

namespace TCG.Controller
{
    public class BattleControllerEndurance : BattleControllerRegular
    {
        /// <summary>
        /// Base keys of the cards played this battle; it is a set, so a card played twice is
        /// recorded once. It is cleared on reset, give-up and restart, so only the final attempt
        /// counts.
        /// </summary>
        private HashSet<string> _playerCardsPlayed = new HashSet<string>();

        public void Start()
        {
            // Unsubscribed in OnDestroy so a destroyed controller stops collecting cards.
            OnPlayerCardPlayedEvent += OnPlayerPlayedCard;
        }

        public void OnDestroy()
        {
            OnPlayerCardPlayedEvent -= OnPlayerPlayedCard;
        }

        public void SetupBattle(EnduranceBattleSceneData sceneData)
        {
            SetupBattleWithPlayers(sceneData.Player, sceneData.Opponent);
        }

        public override void Reset()
        {
            base.Reset();

            _playerCardsPlayed.Clear();
        }

        public override void PlayerGivesUp()
        {
            base.PlayerGivesUp();

            _playerCardsPlayed.Clear();
        }

        public override void PlayerRestarts()
        {
            base.PlayerRestarts();

            _playerCardsPlayed.Clear();

            EnduranceController enduranceController = RootController.Instance.EnduranceController;

            // The player starts at full max health with the run's endurance deck. RestartBattle
            // picks a random bot again, so the opponent may differ.
            var playerData = BattlePlayer.CreateFromDeck(enduranceController.EnduranceBattleDeck,
                RootController.Instance.Player.MaxHealth, true);
            var opponentData = enduranceController.RestartBattle();

            var sceneData = new EnduranceBattleSceneData(playerData, opponentData);

            SceneLoading.RegularLoader.LoadScene("BattleView", sceneData);
        }

        protected override void ApplyBattleResults()
        {
            EnduranceController enduranceController = RootController.Instance.EnduranceController;

            if (_result.PlayerWon)
            {
                // A loss marks nothing, so cards played in a lost battle stay available.
                foreach (var playerCard in _playerCardsPlayed)
                {
                    enduranceController.SetCardUsed(playerCard);
                }
                RootController.Instance.GameSparksControllerGame.Tracking.Track(GameSparksTrackingEvents.EnduranceBattleWon);
                Tracking.Instance.TrackEvent(
                    new EventBuilder(EventIDs.EnduranceBattleWon).FormatAction(
                        enduranceController.CurrentDifficulty, enduranceController.CurrentTierIndex));
                
                // Captured before BattleWon, so it describes the pack slots as they were before
                // this win's reward is handed out.
                _result.DidHaveUnusedSlot = !RootController.Instance.CardPackController.AllSlotsFull;
                
                enduranceController.BattleWon();
            }
            else
            {
                RootController.Instance.GameSparksControllerGame.Tracking.Track(GameSparksTrackingEvents.EnduranceBattleLost);
                Tracking.Instance.TrackEvent(
                    new EventBuilder(EventIDs.EnduranceBattleLost).FormatAction(
                        enduranceController.CurrentDifficulty, enduranceController.CurrentTierNumber));
            }
        }

        protected override void FillBattleResult()
        {
        }

        private void OnPlayerPlayedCard(int tableIndex)
        {
            // Reads the card at the table index it was just placed into.
            _playerCardsPlayed.Add(Player.Table[tableIndex].Properties.BaseKey);
        }
    }
}
