/*
 * Carries the player and opponent built for an endurance battle into the loaded battle scene.
 */
using TCG.Model;

namespace TCG.SceneLoading
{
    public class EnduranceBattleSceneData : ISceneData
    {
        public EnduranceBattleSceneData(BattlePlayer player, BattlePlayer opponent)
        {
            Player = player;
            Opponent = opponent;
        }

        public BattlePlayer Opponent { get; private set; }
        public BattlePlayer Player { get; private set; }
    }
}
