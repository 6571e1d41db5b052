/*
 * One card pack and what it holds. Its contents are drawn from its pack properties: card copies of
 * each rarity from the cards unlocked up to its battleground (or a scripted pack's fixed cards),
 * coins and diamonds within their ranges. Apply credits them to the player. The statics pick a
 * pack kind at random by weight and save or restore a drawn pack.
 */
using System.Collections.Generic;
using StorageHelpers;
using TCG.Controller;
using TCG.Model;
using TCG.Properties;
using UnityEngine;

namespace TCG.CardPacks
{
	public class CardPack
	{
		private const string TypeKey = "Type";
		private const string AssociatedBattlegroundKey = "AssociatedBattleground";
		private const string HighestUnlockedBattlegroundKey = "HighestUnlockedBattleground";
		private const string FoundInKey = "FoundIn";
		private const string EffectsKey = "Effects";
		private const string EffectTypeKey = "EffectType";
		private const string AmountKey = "Amount";
		private const string NameKey = "Name";
		private const string IsNewKey = "IsNew";

		public static readonly ICollection<CardPackType> WinnablePacksRegular = new[] { CardPackType.Wooden, CardPackType.Bronze, CardPackType.Silver, CardPackType.Gold };
		public static readonly ICollection<CardPackType> WinnablePacksBoss = new[] { CardPackType.Silver, CardPackType.Gold, CardPackType.Platinum, CardPackType.Magical };
		public static readonly ICollection<CardPackType> TutorialPacks = new[] { CardPackType.Tutorial1, CardPackType.Tutorial2 };

		private bool _applied;

		public CardPack(CardPackType type, int associatedBattlegroundNumber, bool drawContents, int highestUnlockedBattlegroundNumber, CardFoundSource foundIn)
			: this(new CardPackProperties(type), associatedBattlegroundNumber, drawContents, highestUnlockedBattlegroundNumber, foundIn)
		{
		}

		/// <summary>
		/// A battleground of -1 stands for the highest territory the player has unlocked.
		/// </summary>
		public CardPack(CardPackProperties properties, int associatedBattlegroundNumber)
			: this(properties, associatedBattlegroundNumber, true, -1, CardFoundSource.Undefined)
		{
		}

		public CardPack(CardPackProperties properties, int associatedBattlegroundNumber, bool drawContents, int highestUnlockedBattlegroundNumber, CardFoundSource foundIn)
		{
			Properties = properties;
			// The highest battleground is resolved first because the associated one falls back to
			// it: with both given as -1 and territory 3 as the highest unlocked, both become 3.
			HighestUnlockedBattlegroundNumber = highestUnlockedBattlegroundNumber < 0 ? HighestUnlockedBattleground() : highestUnlockedBattlegroundNumber;
			AssociatedBattlegroundNumber = associatedBattlegroundNumber < 0 ? HighestUnlockedBattlegroundNumber : associatedBattlegroundNumber;
			FoundIn = foundIn;
			// Without drawing, the pack starts empty; Deserialize relies on this and sets the
			// stored effects afterwards.
			Effects = drawContents ? DrawEffects() : new CardPackEffect[0];
		}

		public CardPackProperties Properties { get; private set; }
		public int AssociatedBattlegroundNumber { get; private set; }
		public int HighestUnlockedBattlegroundNumber { get; private set; }
		public CardFoundSource FoundIn { get; private set; }
		public CardPackEffect[] Effects { get; private set; }

		/// <summary>
		/// Credits every effect to the player, once.
		/// </summary>
		public void Apply()
		{
			// A second call only logs, so no effect is credited twice.
			if (_applied)
			{
				Debug.LogErrorFormat("The {0} pack was already applied.", Properties.PackType);
				return;
			}

			// The flag is set before crediting, so nothing inside the loop can apply the pack
			// again.
			_applied = true;
			var player = RootController.Instance.Player;
			foreach (var effect in Effects)
			{
				effect.Apply(player, FoundIn);
			}
		}

		/// <summary>
		/// Draws one of the given kinds with the chance of its weight; with no weights all are
		/// equally likely.
		/// </summary>
		public static CardPackType GetWeightedRandomPackType(IEnumerable<CardPackType> packTypes)
		{
			var types = new List<CardPackType>(packTypes);
			if (types.Count == 0)
			{
				Debug.LogError("No card pack types to choose from.");
				return CardPackType.Wooden;
			}

			// Negative weights count as zero. A zero-weight kind is never picked unless every
			// weight is zero.
			var weights = types.ConvertAll(type => Mathf.Max(0f, new CardPackProperties(type).Weight));
			float total = 0f;
			weights.ForEach(weight => total += weight);
			if (total <= 0f)
			{
				// When every weight is zero, each kind has the same chance.
				return types[UnityEngine.Random.Range(0, types.Count)];
			}

			// The pick is walked down the weights until it drops below zero. With weights 3 and 1
			// (total 4), a pick of 2.5 goes to -0.5 and takes the first kind; 3.2 goes to 0.2 and
			// then -0.8 and takes the second.
			float pick = UnityEngine.Random.Range(0f, total);
			for (int i = 0; i < types.Count; i++)
			{
				pick -= weights[i];
				if (pick < 0f)
				{
					return types[i];
				}
			}
			// Reached when the pick equals the total, which the float Random.Range allows, since
			// it includes its maximum.
			return types[types.Count - 1];
		}

		/// <summary>
		/// Tutorial packs belong to the first battleground; any other pack to the given one, kept
		/// within the campaign's territories.
		/// </summary>
		public static int DetermineFromBattleground(CardPackType packType, int battlegroundNumber)
		{
			if (TutorialPacks.Contains(packType))
			{
				return 1;
			}
			int territoryCount = new CampaignProperties().TerritoryCount;
			// For example, with 5 territories, battleground 7 becomes 5 and 0 becomes 1; a
			// territory count below 1 still allows battleground 1.
			return Mathf.Clamp(battlegroundNumber, 1, Mathf.Max(1, territoryCount));
		}

		public static Dictionary<string, object> Serialize(CardPack pack)
		{
			var storage = new Dictionary<string, object>();
			// The type is stored by name and read back by enum parsing, while FoundIn is stored as
			// its number.
			DictionaryField.Set(storage, TypeKey, pack.Properties.PackType.ToString());
			DictionaryField.Set(storage, AssociatedBattlegroundKey, pack.AssociatedBattlegroundNumber);
			DictionaryField.Set(storage, HighestUnlockedBattlegroundKey, pack.HighestUnlockedBattlegroundNumber);
			DictionaryField.Set(storage, FoundInKey, (int)pack.FoundIn);

			var effects = new List<object>();
			foreach (var effect in pack.Effects)
			{
				var data = new Dictionary<string, object>();
				DictionaryField.Set(data, EffectTypeKey, effect.Type.ToString());
				DictionaryField.Set(data, AmountKey, effect.Amount);
				// Only card effects carry a name and the new flag; coin and diamond effects keep
				// just their amount.
				var card = effect as CardEffect;
				if (card != null)
				{
					DictionaryField.Set(data, NameKey, card.Name);
					DictionaryField.Set(data, IsNewKey, card.IsNew);
				}
				effects.Add(data);
			}
			DictionaryField.Set(storage, EffectsKey, effects);
			return storage;
		}

		public static CardPack Deserialize(Dictionary<string, object> storage)
		{
			CardPackType type;
			// A pack whose type cannot be parsed is dropped, and callers get null.
			if (!Parser.EnumParse(DictionaryField.Get(storage, string.Empty, TypeKey), out type))
			{
				Debug.LogError("A stored card pack has an unknown type.");
				return null;
			}

			// The pack is rebuilt without drawing so the stored contents are kept rather than
			// drawn again. Missing battleground values read as 1.
			var pack = new CardPack(type,
				DictionaryField.Get(storage, 1, AssociatedBattlegroundKey),
				false,
				DictionaryField.Get(storage, 1, HighestUnlockedBattlegroundKey),
				(CardFoundSource)DictionaryField.Get(storage, 0, FoundInKey));

			var effects = new List<CardPackEffect>();
			object stored;
			// A missing or wrongly typed effects entry leaves the pack with no effects, and
			// entries that are not dictionaries are skipped.
			if (storage.TryGetValue(EffectsKey, out stored) && stored is List<object>)
			{
				foreach (var entry in (List<object>)stored)
				{
					var data = entry as Dictionary<string, object>;
					if (data == null)
					{
						continue;
					}

					EffectTypes effectType;
					Parser.EnumParse(DictionaryField.Get(data, string.Empty, EffectTypeKey), out effectType);
					int amount = DictionaryField.Get(data, 0, AmountKey);
					switch (effectType)
					{
						case EffectTypes.Card:
							effects.Add(new CardEffect(DictionaryField.Get(data, string.Empty, NameKey), amount, DictionaryField.Get(data, false, IsNewKey)));
							break;
						case EffectTypes.Coins:
							effects.Add(new CoinEffect(amount));
							break;
						case EffectTypes.Diamonds:
							effects.Add(new DiamondEffect(amount));
							break;
					}
				}
			}
			// Replaces the empty array the constructor set up.
			pack.Effects = effects.ToArray();
			return pack;
		}

		internal static int HighestUnlockedBattleground()
		{
			// With no root or campaign controller in place, packs count territory 1 as the highest
			// unlocked.
			if (RootController.Instance == null || RootController.Instance.CampaignController == null)
			{
				return 1;
			}
			return RootController.Instance.CampaignController.GetHighestUnlockedTerritory().Number;
		}

		private CardPackEffect[] DrawEffects()
		{
			var effects = new List<CardPackEffect>();
			var copies = new Dictionary<string, int>();
			var order = new List<string>();

			// A pack with fixed cards skips the rarity draw entirely; a card listed twice gives
			// one effect with two copies.
			var fixedCards = Properties.FixedCards;
			if (fixedCards != null && fixedCards.Count > 0)
			{
				fixedCards.ForEach(card => AddCopy(copies, order, card));
			}
			else
			{
				int legendary = Properties.LegendaryCards;
				int epic = Properties.EpicCards;
				int rare = Properties.RareCards;
				// Commons fill what is left. With CardCount 5, no legendary, 1 epic and 1 rare,
				// that gives 3 commons; if the other rarities exceed CardCount, there are no
				// commons and the pack holds more than CardCount cards.
				int common = Mathf.Max(0, Properties.CardCount - legendary - epic - rare);
				DrawCards(CardProperties.CardRarity.Legendary, legendary, copies, order);
				DrawCards(CardProperties.CardRarity.Epic, epic, copies, order);
				DrawCards(CardProperties.CardRarity.Rare, rare, copies, order);
				DrawCards(CardProperties.CardRarity.Common, common, copies, order);
			}

			// The new flag here reflects the collection at draw time; CardEffect.Apply sets it
			// again when the pack is credited.
			var player = RootController.Instance != null ? RootController.Instance.Player : null;
			foreach (var name in order)
			{
				// Without a player, every card is marked as not new.
				bool isNew = player != null && player.GetCardByName(name) == null;
				effects.Add(new CardEffect(name, copies[name], isNew));
			}

			// The integer Random.Range excludes its maximum, so the +1 lets MaxCoins itself be
			// drawn; a draw of zero or less adds no coin effect.
			int coins = UnityEngine.Random.Range(Properties.MinCoins, Properties.MaxCoins + 1);
			if (coins > 0)
			{
				effects.Add(new CoinEffect(coins));
			}

			// The same inclusive draw as for coins; a draw of zero or less adds no diamond effect.
			int diamonds = UnityEngine.Random.Range(Properties.MinDiamonds, Properties.MaxDiamonds + 1);
			if (diamonds > 0)
			{
				effects.Add(new DiamondEffect(diamonds));
			}

			return effects.ToArray();
		}

		/// <summary>
		/// Draws copies of cards of one rarity unlocked up to the pack's highest battleground. When
		/// no card of that rarity is unlocked yet, all cards of that rarity are eligible.
		/// </summary>
		private void DrawCards(CardProperties.CardRarity rarity, int count, Dictionary<string, int> copies, List<string> order)
		{
			if (count <= 0)
			{
				return;
			}

			var ofRarity = new List<CardProperties>();
			var unlocked = new List<CardProperties>();
			foreach (var card in CardProperties.AllCardProperties)
			{
				if (card.Rarity != rarity)
				{
					continue;
				}
				ofRarity.Add(card);
				// A card counts as unlocked when its unlock territory is at or below the pack's
				// highest battleground, not its associated one.
				if (card.UnlockTerritory <= HighestUnlockedBattlegroundNumber)
				{
					unlocked.Add(card);
				}
			}

			// Falling back to all cards of the rarity keeps early packs from coming up short.
			var pool = unlocked.Count > 0 ? unlocked : ofRarity;
			if (pool.Count == 0)
			{
				Debug.LogWarningFormat("No {0} cards for the {1} pack.", rarity, Properties.PackType);
				return;
			}

			// Draws are with replacement, so one card can come up several times and merge into a
			// single effect.
			for (int i = 0; i < count; i++)
			{
				AddCopy(copies, order, pool[UnityEngine.Random.Range(0, pool.Count)].BaseKey);
			}
		}

		/// <summary>
		/// Counts the copies per card and records each card once, in first-drawn order, so effects
		/// list legendary draws before epic, rare and common ones.
		/// </summary>
		private static void AddCopy(Dictionary<string, int> copies, List<string> order, string name)
		{
			if (copies.ContainsKey(name))
			{
				copies[name]++;
			}
			else
			{
				copies[name] = 1;
				order.Add(name);
			}
		}
	}
}
