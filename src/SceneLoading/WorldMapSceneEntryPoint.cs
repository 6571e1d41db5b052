/*
 * Entry point of the world map scene. It remembers whether the map was reached from a lost
 * battle, and which checkpoint that was, for the tutorials that react to it.
 */
using TCG.Model;

namespace TCG.SceneLoading
{
    public class WorldMapSceneEntryPoint : SceneEntryPoint
    {
        public bool NavigatedFromLostBattle { get; private set; }

        public CheckpointData LostBattleCheckpoint { get; private set; }

        public override void OnSceneLoaded(ISceneData data)
        {
            var endOfBattle = data as EndOfBattleSceneData;
            NavigatedFromLostBattle = endOfBattle != null && endOfBattle.BattleResult != null && !endOfBattle.BattleResult.PlayerWon;
            LostBattleCheckpoint = NavigatedFromLostBattle ? endOfBattle.BattleResult.Checkpoint : null;
        }
    }
}
