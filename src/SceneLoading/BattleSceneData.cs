/*
 * Bundle of the player, the opponent and the checkpoint passed to the battle scene as ISceneData,
 * set only through the constructor.
 */
using TCG.Model;

namespace TCG.SceneLoading
{
	public class BattleSceneData : ISceneData
	{
		public BattleSceneData (BattlePlayer player, BattlePlayer opponent, CheckpointData checkpoint)
		{
			Player = player;
			Opponent = opponent;
			Checkpoint = checkpoint;
		}

		public BattlePlayer Player { get; private set; }
		public BattlePlayer Opponent { get; private set; }
		public CheckpointData Checkpoint  { get; private set; }
	}
}
