/*
 * Rewards promised to the player (tournament leagues): coins, diamonds, a card pack or copies of
 * one card. A list of mixed rewards is saved as a list of dictionaries, each naming its type.
 * The list extensions sum or pick out the rewards of one kind.
 */
using System.Collections.Generic;
using StorageHelpers;
using TCG.CardPacks;
using TCG.Properties;
using UnityEngine;

namespace TCG.Model
{
	/// <summary>
	/// Saved rewards round-trip through DeserializeRewardsList and SerializeRewardsList.
	/// Serializing writes each reward's RewardType name under the type key, plus the fields its
	/// subclass carries: coins and diamonds an amount, a card pack its pack type and source, and a
	/// card its name, amount and source. Deserializing parses that name back and rebuilds the
	/// matching subclass, reading only the fields that kind uses. The extension methods scan a list
	/// once, either summing coin or diamond amounts or collecting card and card pack rewards in
	/// list order.
	/// </summary>
	public enum RewardType
	{
		CardPack,
		Card,
		Coins,
		Diamonds
	}

	public abstract class Reward
	{
		private const string TypeKey = "Type";
		private const string AmountKey = "Amount";
		private const string PackTypeKey = "PackType";
		private const string CardKey = "Card";
		private const string SourceKey = "Source";

		public abstract RewardType RewardType { get; }

		public static List<Reward> DeserializeRewardsList(Dictionary<string, object> storage, string key)
		{
			var rewards = new List<Reward>();
			object stored;
			// A missing key, or a value that is not a List<object>, gives an empty list rather
			// than an error.
			if (!storage.TryGetValue(key, out stored) || !(stored is List<object>))
			{
				return rewards;
			}

			foreach (var entry in (List<object>)stored)
			{
				var data = entry as Dictionary<string, object>;
				// Entries that are not dictionaries are skipped without a log, unlike an
				// unparsable type below.
				if (data == null)
				{
					continue;
				}

				RewardType type;
				if (!Parser.EnumParse(DictionaryField.Get(data, string.Empty, TypeKey), out type))
				{
					Debug.LogError("A stored reward has an unknown type.");
					continue;
				}

				// Amount and source are read for every entry, whatever its kind, and only the
				// kinds that use them pass them on.
				int amount = DictionaryField.Get(data, 0, AmountKey);
				// The source is saved as its int value, so the cast restores the same
				// CardFoundSource member only while the enum keeps its numbering.
				var source = (CardFoundSource)DictionaryField.Get(data, 0, SourceKey);
				switch (type)
				{
					case RewardType.Coins:
						rewards.Add(new CoinReward(amount));
						break;
					case RewardType.Diamonds:
						rewards.Add(new DiamondReward(amount));
						break;
					case RewardType.CardPack:
						CardPackType packType;
						// A pack reward whose stored pack type does not parse is dropped without a
						// log.
						if (Parser.EnumParse(DictionaryField.Get(data, string.Empty, PackTypeKey), out packType))
						{
							rewards.Add(new CardPackReward(packType, source));
						}
						break;
					case RewardType.Card:
						rewards.Add(new CardReward(DictionaryField.Get(data, string.Empty, CardKey), source, amount));
						break;
				}
			}
			return rewards;
		}

		public static List<object> SerializeRewardsList(List<Reward> rewards)
		{
			var list = new List<object>();
			foreach (var reward in rewards)
			{
				var data = new Dictionary<string, object>();
				// The type is written with ToString, so it is the enum member's name that the
				// reader must parse back.
				DictionaryField.Set(data, TypeKey, reward.RewardType.ToString());
				var cardPack = reward as CardPackReward;
				var card = reward as CardReward;
				// A Reward subclass matching none of these branches is still saved, carrying only
				// its type.
				if (reward is CoinReward)
				{
					DictionaryField.Set(data, AmountKey, ((CoinReward)reward).Amount);
				}
				else if (reward is DiamondReward)
				{
					DictionaryField.Set(data, AmountKey, ((DiamondReward)reward).Amount);
				}
				else if (cardPack != null)
				{
					DictionaryField.Set(data, PackTypeKey, cardPack.PackType.ToString());
					DictionaryField.Set(data, SourceKey, (int)cardPack.Source);
				}
				else if (card != null)
				{
					DictionaryField.Set(data, CardKey, card.Name);
					DictionaryField.Set(data, AmountKey, card.Amount);
					DictionaryField.Set(data, SourceKey, (int)card.Source);
				}
				list.Add(data);
			}
			return list;
		}
	}

	public class CoinReward : Reward
	{
		public CoinReward(int amount)
		{
			Amount = amount;
		}

		public int Amount { get; private set; }
		public override RewardType RewardType { get { return RewardType.Coins; } }
	}

	public class DiamondReward : Reward
	{
		public DiamondReward(int amount)
		{
			Amount = amount;
		}

		public int Amount { get; private set; }
		public override RewardType RewardType { get { return RewardType.Diamonds; } }
	}

	public class CardPackReward : Reward
	{
		public CardPackReward(CardPackType packType, CardFoundSource source)
		{
			PackType = packType;
			Source = source;
		}

		public CardPackType PackType { get; private set; }
		public CardFoundSource Source { get; private set; }
		public override RewardType RewardType { get { return RewardType.CardPack; } }
	}

	public class CardReward : Reward
	{
		public CardReward(string name, CardFoundSource source, int amount)
		{
			Name = name;
			Source = source;
			Amount = amount;
		}

		public string Name { get; private set; }
		public CardFoundSource Source { get; private set; }
		public int Amount { get; private set; }
		/// <summary>
		/// A new CardProperties is built from Name on every read.
		/// </summary>
		public CardProperties Card { get { return new CardProperties(Name); } }
		public override RewardType RewardType { get { return RewardType.Card; } }
	}

	public static class RewardListExtensions
	{
		public static int TotalCoinReward(this List<Reward> rewards)
		{
			// Rewards of other kinds, and null entries, are passed over, so coins 50, diamonds 3,
			// coins 20 give 70, and an empty list gives 0.
			int total = 0;
			foreach (var reward in rewards)
			{
				if (reward is CoinReward)
				{
					total += ((CoinReward)reward).Amount;
				}
			}
			return total;
		}

		public static int TotalDiamondReward(this List<Reward> rewards)
		{
			int total = 0;
			foreach (var reward in rewards)
			{
				if (reward is DiamondReward)
				{
					total += ((DiamondReward)reward).Amount;
				}
			}
			return total;
		}

		public static List<CardReward> CardRewards(this List<Reward> rewards)
		{
			return OfType<CardReward>(rewards);
		}

		public static List<CardPackReward> CardPackRewards(this List<Reward> rewards)
		{
			return OfType<CardPackReward>(rewards);
		}

		/// <summary>
		/// The as cast yields null for other kinds and for null entries, so only rewards of type T
		/// are kept, in their original order.
		/// </summary>
		private static List<T> OfType<T>(List<Reward> rewards) where T : Reward
		{
			var result = new List<T>();
			foreach (var reward in rewards)
			{
				var typed = reward as T;
				if (typed != null)
				{
					result.Add(typed);
				}
			}
			return result;
		}
	}
}
