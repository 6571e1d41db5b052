/*
 * Reads endurance-mode balance values through keys built from 1-based level, tier and bot numbers,
 * with a default for every missing key. Difficulty levels have card-count unlock thresholds, each
 * level has tiers, and each tier has bots, reset costs and pack rewards. Bot lookups first check
 * the tier and bot indices against the configured counts, and when an index is out of range they
 * log an error and return an empty or zero value.
 */
using System;
using System.Collections.Generic;
using TCG.CardPacks;
using UnityEngine;

namespace TCG.Properties
{
	[BalancePropertyClass("endurance", true)]
	public class EnduranceModeProperties : BaseProperties
	{
		private const string BaseKeyKey = "endurance";
		private const string UnlockLevelKey = "unlockLevel";
		private const string DurationInHoursKey = "durationInHours";
		private const string LevelCountKey = "levelCount";
		private const string RerollCostDiamondsKey = "rerollCostDiamonds";

		public EnduranceModeProperties() : base(BaseKeyKey){}

		/// <summary>
		/// Builds a fresh instance on each call and returns the highest difficulty index whose card
		/// threshold is met; e.g. with three levels needing 0, 20 and 50 cards, 30 unlocked cards
		/// give index 1. A level without a threshold needs 0 cards, and with no levels at all the
		/// answer is 0.
		/// </summary>
		public static int GetDifficultyForCollectionProgress(int cardsUnlockedCount)
		{
			var properties = new EnduranceModeProperties();
			var levelCount = properties.LevelCount;
			for (var level = levelCount - 1; level >= 0; level--)
			{
				if (properties.IsAvailable(level, cardsUnlockedCount))
				{
					return level;
				}
			}
			return 0;
		}

		[BalanceProperty(RerollCostDiamondsKey)]
		public int RerollCostDiamonds => GetProperty(RerollCostDiamondsKey, 0);

		[BalanceProperty(LevelCountKey)]
		public int LevelCount => GetProperty(LevelCountKey, 0);

		[BalanceProperty(DurationInHoursKey, ParseType = typeof(float))]
		public TimeSpan DurationInHours => TimeSpan.FromHours(GetProperty(DurationInHoursKey, 12f));

		[BalanceProperty(UnlockLevelKey)]
		public int EnduranceUnlockLevel => GetProperty(UnlockLevelKey, 1);

		/// <summary>
		/// Compares the given player level with the unlock level, which defaults to 1.
		/// </summary>
		public bool IsUnlocked(int level) => EnduranceUnlockLevel <= level;

		public int TierCount(int difficultyIndex)
		{
			var key = GetKeyForLevel(difficultyIndex, "tierCount");
			return GetProperty(key, 1);
		}

		public bool IsAvailable(int difficultyIndex, int cardsUnlockedCount)
		{
			var key = GetKeyForLevel(difficultyIndex, "cardsRequiredForUnlock");
			return cardsUnlockedCount >= GetProperty(key, 0);
		}

		public int GetResetCostDiamonds(int difficultyIndex, int tierIndex)
		{
			var key = GetKeyForTier(difficultyIndex, tierIndex, "resetCostDiamonds");
			return GetProperty(key, 0);
		}

		public int GetBotCountFor(int difficultyIndex, int tierIndex)
		{
			// Only the tier index is range-checked; difficultyIndex is used as given.
			var tierCount = TierCount(difficultyIndex);
			if (tierIndex >= tierCount)
			{
				Debug.LogErrorFormat("Trying to get bot count for non-existing tier {0}. The maximum tier has index {1}.", tierIndex, tierCount);
				return 0;
			}
			if (tierIndex < 0)
			{
				Debug.LogErrorFormat("Index out of range ({0}).", tierIndex);
				return 0;
			}
			
			return GetBotCountForInternal(difficultyIndex, tierIndex);
		}

		public List<KeyValuePair<string, int>> GetBotCards(int difficultyIndex, int tierIndex, int botIndex)
		{
			
			// Any failed check returns an empty list rather than null.
			if (!ValidateBotLookup(difficultyIndex, tierIndex, botIndex))
			{
				return new List<KeyValuePair<string, int>>();
			}
			
			var key = GetKeyForBot(difficultyIndex, tierIndex, botIndex, "cards");
			return GetPropertyStringIntPairs(key, new List<KeyValuePair<string, int>>());
		}

		public int GetBotLevel(int difficultyIndex, int tierIndex, int botIndex)
		{
			if (!ValidateBotLookup(difficultyIndex, tierIndex, botIndex))
			{
				return 0;
			}
			var key = GetKeyForBot(difficultyIndex, tierIndex, botIndex, "level");
			return GetProperty(key, 0);
		}

		public CardPackType[] GetPackRewardsForTier(int difficultyIndex, int tierIndex)
		{
			var key = GetKeyForTier(difficultyIndex, tierIndex, "reward");
			var packTypeNames = GetProperty(key, new List<string>());
			var packTypeCount = packTypeNames.Count;
			var packTypes = new CardPackType[packTypeCount];
			for (var i = 0; i < packTypeCount; ++i)
			{
				// Names match the enum ignoring case, and Enum.Parse throws on a name that is not
				// a member; the tier index is not checked here.
				packTypes[i] = (CardPackType) Enum.Parse(typeof(CardPackType), packTypeNames[i], true);
			}
			return packTypes;
		}

		private bool ValidateBotLookup(int difficultyIndex, int tierIndex, int botIndex)
		{
			if (!ValidateTierLookup(difficultyIndex, tierIndex))
			{
				return false;
			}
			
			if (botIndex < 0)
			{
				Debug.LogErrorFormat("Trying to get non-existing bot {0} for tier {1}. The minimum bot has index 0.", botIndex, tierIndex);
				return false;
			}
			// Reads the count directly, since GetBotCountFor would repeat the tier checks just
			// done.
			var botCount = GetBotCountForInternal(difficultyIndex, tierIndex);
			if (botIndex >= botCount)
			{
				Debug.LogErrorFormat("Trying to get non-existing bot {0} for tier {1}. The bot count is {2}.", botIndex, tierIndex, botCount);
				return false;
			}
			return true;
		}

		private bool ValidateTierLookup(int difficultyIndex, int tierIndex)
		{
			var tierCount = TierCount(difficultyIndex);
			if (tierIndex >= tierCount)
			{
				Debug.LogErrorFormat("Trying to get non-existing tier {0}. The tier count is {1}.", tierIndex, tierCount);
				return false;
			}
			if (tierIndex < 0)
			{
				Debug.LogErrorFormat("Trying to get non-existing tier {0}. The minimum tier has index 0.", tierIndex);
				return false;
			}
			return true;
		}

		private int GetBotCountForInternal(int difficultyIndex, int tierIndex)
		{
			var key = GetKeyForTier(difficultyIndex, tierIndex, "botCount");
			return GetProperty(key, 0);
		}

		/// <summary>
		/// Each entry has the form "name:count", e.g. "goblin:2" gives ("goblin", 2).
		/// </summary>
		private List<KeyValuePair<string, int>> GetPropertyStringIntPairs(string key, List<KeyValuePair<string, int>> defaultValue)
		{
			var entries = GetProperty(key, new List<string>());
			var length = entries.Count;
			var result = new List<KeyValuePair<string, int>>(length);
			for (int i = 0, n = entries.Count; i < n; i++)
			{
				// RemoveEmptyEntries drops empty pieces, so "a::2" still splits into two parts,
				// while ":2" gives one part and fails.
				var parts = entries[i].Split(new[]{':'}, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length != 2)
				{
					Debug.LogErrorFormat("Found an invalid string/int pair: {0} at key {1}.", entries[i], key);
					// A single bad entry discards the whole list, not just that entry.
					return defaultValue;
				}
				var ruleKey = parts[0];
				int ruleValue;
				if (!int.TryParse(parts[1], out ruleValue))
				{
					Debug.LogErrorFormat("Found an invalid string/int pair: {0} at key {1}. The rhs value is not an int.", entries[i], key);
					return defaultValue;
				}
				result.Add(new KeyValuePair<string, int>(ruleKey, ruleValue));
			}

			return result;
		}

		private string GetKeyForTier(int difficultyIndex, int tierIndex, string suffix)
		{
			// Numbers in keys are 1-based: difficultyIndex 0 and tierIndex 2 with "botCount" give
			// "level1.tier3.botCount".
			return $"level{(difficultyIndex+1)}.tier{(tierIndex+1)}.{suffix}";
		}
		
		private string GetKeyForLevel(int difficultyIndex, string suffix)
		{
			return $"level{(difficultyIndex+1)}.{suffix}";
		}
		
		private string GetKeyForBot(int difficultyLevel, int tierIndex, int botIndex, string suffix)
		{
			// E.g. indices 1, 0 and 3 with "cards" give "level2.tier1.bot4.cards".
			return $"level{(difficultyLevel+1)}.tier{(tierIndex+1)}.bot{(botIndex+1)}.{suffix}";
		}
	}
}
