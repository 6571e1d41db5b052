/*
 * The checkpoint battle popup of the world map. SetData shows the battleground's name, the
 * checkpoint's place in it, the opponent's level and, while the checkpoint holds its goody (the
 * only way a checkpoint pays coins), the coin reward; the previous and next buttons raise events
 * that the map turns into another checkpoint, and the fight button loads the battle scene with the
 * player's deck against this checkpoint's opponent.
 */
using System;
using IXBERO.AlertSystem;
using IXBERO.Localization;
using TCG.Controller;
using TCG.Model;
using TCG.SceneLoading;
using TCG.Utilities;
using TMPro;
using UnityEngine;

namespace TCG.UI.WorldMap
{
    public class CheckpointAlert : Alert
    {
        public event Action NextClickedEvent;
        public event Action PreviousClickedEvent;

        [SerializeField] private TextMeshProUGUI territoryNameLabel;
        [SerializeField] private TextMeshProUGUI checkpointLabel;
        [SerializeField] private TextMeshProUGUI opponentLevelLabel;
        [SerializeField] private TextMeshProUGUI coinRewardLabel;
        [SerializeField] private GameObject bossMarker;

        public CheckpointData Checkpoint { get; private set; }

        public BattlePlayer Opponent { get; private set; }

        public void SetData(CheckpointData checkpoint, BattlePlayer opponent, Localization.RawString territoryName)
        {
            Checkpoint = checkpoint;
            Opponent = opponent;

            var properties = checkpoint.Properties;
            var territory = checkpoint.GetTerritory();
            TextLocalizer.SetOriginalText(territoryNameLabel, territoryName);
            TextLocalizer.SetOriginalText(checkpointLabel,
                Localization.Format("{0}/{1}", Localization.Integer(checkpoint.CheckpointIndex + 1), Localization.Integer(territory.Checkpoints.Count)));
            TextLocalizer.SetOriginalText(opponentLevelLabel, Localization.Integer(properties.OpponentXPLevel));
            TextLocalizer.SetOriginalText(coinRewardLabel, Localization.Integer(properties.CoinRewardAmount));
            coinRewardLabel.gameObject.SetActive(checkpoint.HasGoody);
            bossMarker.SetActive(checkpoint.IsBossCheckpoint());
        }

        public void OnFightClicked()
        {
            var player = BattlePlayer.CreatePlayerBattlePlayer(RootController.Instance.Player);
            ISceneData sceneData = new BattleSceneData(player, Opponent, Checkpoint);
            Hide();
            RegularLoader.LoadScene("BattleView", sceneData);
        }

        public void OnNextClicked()
        {
            NextClickedEvent.Fire();
        }

        public void OnPreviousClicked()
        {
            PreviousClickedEvent.Fire();
        }

        public void OnCloseClicked()
        {
            Hide();
        }
    }
}
