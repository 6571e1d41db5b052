/*
 * Carries the player, the opponent built from another player's deck and that online player into
 * a tournament battle.
 */
using TCG.Model;

namespace TCG.SceneLoading
{
    public class TournamentBattleSceneData : ISceneData
    {
        public TournamentBattleSceneData(BattlePlayer player, BattlePlayer opponent, OnlinePlayer onlineOpponent)
        {
            Player = player;
            Opponent = opponent;
            OnlineOpponent = onlineOpponent;
        }

        public BattlePlayer Player { get; private set; }
        public BattlePlayer Opponent { get; private set; }
        public OnlinePlayer OnlineOpponent { get; private set; }
    }
}
