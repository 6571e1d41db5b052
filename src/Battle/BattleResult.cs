/*
 * Plain data describing how a battle ended, the rewards and trophy changes it produced and both
 * online players, passed to end-of-battle screens through the scene data.
 */
using System.Collections.Generic;
using TCG.CardPacks;
using TCG.Model;

namespace TCG.Battle
{
	public class BattleResult
	{
		public enum ResultType
		{
			PlayerWon,
			OpponentWon,
			Tie
		}

		public ResultType Result { get; set; }

		/// <summary>
		/// Derived from Result alone; a tie and an opponent win both give false.
		/// </summary>
		public bool PlayerWon { get { return Result == ResultType.PlayerWon; } }

		public CheckpointData Checkpoint { get; set; }

		public CardPackType RewardType { get; set; }

		public CardPack InstantiatedReward { get; set; }

		/// <summary>
		/// Whether or not the player won a battle and still had an unused slot.
		/// </summary>
		public bool DidHaveUnusedSlot { get; set; }

		public long TrophiesBefore { get; set; }

		public long TrophiesAfter { get; set; }

		/// <summary>
		/// Flag indicating if the battle was won by time-out instead of HP balance.
		/// </summary>
		public bool BattleTimedOut { get; set; }

		public int PreviousLeague { get; set; }

		public int GoodyCoins { get; set; }
		
		public OnlinePlayer OnlinePlayer { get; set; }
		
		public OnlinePlayer OnlineOpponent { get; set; }

		public List<Reward> TournamentPossibleRewards { get; set; }
	}
}
