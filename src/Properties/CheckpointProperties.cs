/*
 * Balance settings for one campaign checkpoint, read from the remote configuration under a key
 * built from its territory and checkpoint indices. Each getter asks the base class for its key
 * with a fallback value. The first-victory reward keys are marked not required, and
 * HasFirstVictoryReward reports whether both are present. CreateFromIdentifier parses an
 * identifier string into two numbers and builds a new instance from them.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace TCG.Properties
{
	[BalancePropertyClass("checkpoint", false)]
	public class CheckpointProperties : BaseProperties
	{
		private const string TerritoryKey = "territory";
		private const string CheckpointKey = "checkpoint";
		private const string OpponentCardsLevelUpAmountKey = "opponentCardsLevelupAmount";
		private const string OpponentLevelUpAmountKey = "opponentLevelupAmount";
		private const string OpponentXpLevelKey = "opponentXpLevel";
		private const string OpponentCardsKey = "opponentCards";
		private const string OpponentCardsLevelsKey = "opponentCardsLevels";
		private const string OpponentEnergyGainPerSecondKey = "opponentEnergyGainPerSecond";
		private const string CoinRewardAmountKey = "coinRewardAmount";
		private const string FirstVictoryRewardCardKey = "firstVictoryRewardCard";
		private const string FirstVictoryRewardCoinsKey = "firstVictoryRewardCoins";
		private const string VictoryPointsKey = "victoryPoints";

		/// <summary>
		/// Indices are zero-based and the key is one-based, e.g. territory 0 and checkpoint 2 give
		/// "campaign_1_3".
		/// </summary>
		public CheckpointProperties(int territory, int checkpoint): base("campaign_" + (territory + 1) + "_" + (checkpoint + 1)) 
		{
		}

		/// <summary>
		/// A fallback of -1 here and in CheckpointNumber marks a value missing from the
		/// configuration.
		/// </summary>
		[BalanceProperty(TerritoryKey)]
		public int TerritoryNumber
		{
			get { return GetProperty(TerritoryKey, -1); }
		}

		[BalanceProperty(CheckpointKey)]
		public int CheckpointNumber
		{
			get { return GetProperty(CheckpointKey, -1); }
		}

		//Amount of card levelups for opponent.
		[BalanceProperty(OpponentCardsLevelUpAmountKey)]
		public int OpponentCardsLevelupAmount
		{
			get { return GetProperty(OpponentCardsLevelUpAmountKey, -1); }	
		}

		//Amount of overall levels for opponent.
		[BalanceProperty(OpponentLevelUpAmountKey)]
		public int OpponentLevelupAmount
		{
			get{ return GetProperty(OpponentLevelUpAmountKey, 0); }	
		}

		//The xp of the opponent
		[BalanceProperty(OpponentXpLevelKey)]
		public int OpponentXPLevel
		{
			get{ return GetProperty(OpponentXpLevelKey, 1); }	
		}

		[BalanceProperty(OpponentCardsKey)]
		public List<string> OpponentCards
		{
			// Returns null when the key is absent, so callers must check before iterating; the
			// same holds for OpponentCardsLevels.
			get { return GetProperty<List<string>>(OpponentCardsKey, null); }
		}

		[BalanceProperty(OpponentCardsLevelsKey)]
		public List<int> OpponentCardsLevels
		{
			get { return GetProperty<List<int>>(OpponentCardsLevelsKey, null); }
		}

		[BalanceProperty(OpponentEnergyGainPerSecondKey)]
		public float OpponentEnergyGainPerSecond
		{
			get { return GetProperty(OpponentEnergyGainPerSecondKey, 0.3f); }
		}

		[BalanceProperty(CoinRewardAmountKey)]
		public int CoinRewardAmount
		{
			get { return GetProperty(CoinRewardAmountKey, 0); }
		}

		/// <summary>
		/// Both keys must exist for a reward to count; a card without coins, or coins without a
		/// card, reports false.
		/// </summary>
		public bool HasFirstVictoryReward
		{
			get
			{
				return HasProperty(FirstVictoryRewardCardKey) && HasProperty(FirstVictoryRewardCoinsKey);
			}
		}

		[BalanceProperty(FirstVictoryRewardCardKey, RequiredKey = false)]
		public string FirstVictoryRewardCard
		{
			// Optional key: falls back to an empty string when unset.
			get { return GetProperty(FirstVictoryRewardCardKey, string.Empty); }
		}

		[BalanceProperty(FirstVictoryRewardCoinsKey, RequiredKey = false)]
		public int FirstVictoryRewardCoins
		{
			get { return GetProperty(FirstVictoryRewardCoinsKey, 0); }
		}

		[BalanceProperty(VictoryPointsKey)]
		public int VictoryPoints
		{
			get { return GetProperty(VictoryPointsKey, 0); }	
		}

		public static CheckpointProperties CreateFromIdentifier(string identifier)
		{
			identifier = identifier.Substring(11);
			// Ordinal search splits on the first underscore, so the territory is the text before
			// it and the checkpoint is everything after it.
			int idx = identifier.IndexOf("_", StringComparison.Ordinal);
			string territoryStr = identifier.Substring(0, idx);
			string checkpointStr = identifier.Substring(idx + 1);

			int territoryNumber = 0;
			int checkpointNumber = 0;
			// A number that fails to parse logs an error and returns null instead of throwing, so
			// callers must handle a null result.
			if (int.TryParse(territoryStr, out territoryNumber) == false) 
			{
				Debug.LogErrorFormat("Can't read territory from '{0}'.", identifier);
				return null;
			}

			if (int.TryParse(checkpointStr, out checkpointNumber) == false) 
			{
				Debug.LogErrorFormat("Can't read checkpoint from '{0}'.", identifier);
				return null;
			}

			return new CheckpointProperties(territoryNumber, checkpointNumber);
		}

	}
}
