/*
 * Balance settings of one kind of card pack, under the block "cardPack_<Type>": how long its
 * promise takes to unlock, what speeding it up costs, the card copies it holds (with the rare,
 * epic and legendary copies among them), its coin and diamond ranges, its weight when a pack kind
 * is drawn at random, its price in the shop, and, for scripted packs, the fixed cards it gives.
 * A block names only what its pack has; a key left out counts as none (speeding up as 6
 * diamonds an hour).
 */
using System;
using System.Collections.Generic;
using TCG.CardPacks;

namespace TCG.Properties
{
	[BalancePropertyClass("cardPack", true)]
	public class CardPackProperties : BaseProperties
	{
		private const string OpeningTimeSecondsKey = "openingTimeSeconds";
		private const string SpeedUpDiamondsPerHourKey = "speedUpDiamondsPerHour";
		private const string CardsKey = "cards";
		private const string RareCardsKey = "rareCards";
		private const string EpicCardsKey = "epicCards";
		private const string LegendaryCardsKey = "legendaryCards";
		private const string MinCoinsKey = "minCoins";
		private const string MaxCoinsKey = "maxCoins";
		private const string MinDiamondsKey = "minDiamonds";
		private const string MaxDiamondsKey = "maxDiamonds";
		private const string WeightKey = "weight";
		private const string DiamondCostKey = "diamondCost";
		private const string FixedCardsKey = "fixedCards";

		public CardPackProperties(CardPackType packType) : base("cardPack_" + packType)
		{
			PackType = packType;
		}

		public CardPackType PackType { get; private set; }

		[BalanceProperty(OpeningTimeSecondsKey, RequiredKey = false)]
		public TimeSpan OpeningTime
		{
			get { return TimeSpan.FromSeconds(GetOptionalProperty(OpeningTimeSecondsKey, 0)); }
		}

		[BalanceProperty(SpeedUpDiamondsPerHourKey, RequiredKey = false)]
		public float SpeedUpDiamondsPerHour
		{
			get { return GetOptionalProperty(SpeedUpDiamondsPerHourKey, 6f); }
		}

		[BalanceProperty(CardsKey, RequiredKey = false)]
		public virtual int CardCount
		{
			get { return GetOptionalProperty(CardsKey, 0); }
		}

		[BalanceProperty(RareCardsKey, RequiredKey = false)]
		public int RareCards
		{
			get { return GetOptionalProperty(RareCardsKey, 0); }
		}

		[BalanceProperty(EpicCardsKey, RequiredKey = false)]
		public int EpicCards
		{
			get { return GetOptionalProperty(EpicCardsKey, 0); }
		}

		[BalanceProperty(LegendaryCardsKey, RequiredKey = false)]
		public int LegendaryCards
		{
			get { return GetOptionalProperty(LegendaryCardsKey, 0); }
		}

		[BalanceProperty(MinCoinsKey, RequiredKey = false)]
		public virtual int MinCoins
		{
			get { return GetOptionalProperty(MinCoinsKey, 0); }
		}

		[BalanceProperty(MaxCoinsKey, RequiredKey = false)]
		public virtual int MaxCoins
		{
			get { return GetOptionalProperty(MaxCoinsKey, 0); }
		}

		[BalanceProperty(MinDiamondsKey, RequiredKey = false)]
		public int MinDiamonds
		{
			get { return GetOptionalProperty(MinDiamondsKey, 0); }
		}

		[BalanceProperty(MaxDiamondsKey, RequiredKey = false)]
		public int MaxDiamonds
		{
			get { return GetOptionalProperty(MaxDiamondsKey, 0); }
		}

		[BalanceProperty(WeightKey, RequiredKey = false)]
		public float Weight
		{
			get { return GetOptionalProperty(WeightKey, 0f); }
		}

		[BalanceProperty(DiamondCostKey, RequiredKey = false)]
		public int DiamondCost
		{
			get { return GetOptionalProperty(DiamondCostKey, 0); }
		}

		/// <summary>
		/// Cards a scripted pack always gives, one copy per entry; null for a drawn pack.
		/// </summary>
		[BalanceProperty(FixedCardsKey, RequiredKey = false)]
		public virtual List<string> FixedCards
		{
			get { return GetOptionalProperty<List<string>>(FixedCardsKey, null); }
		}
	}

	/// <summary>
	/// The one-time gift pack.
	/// </summary>
	[BalancePropertyClass("cardPack_Feline", true)]
	public class FelineCardPackProperties : CardPackProperties
	{
		public FelineCardPackProperties() : base(CardPackType.Feline)
		{
		}
	}

	/// <summary>
	/// A pack of copies of one given card and some coins, such as a boss's first-victory reward.
	/// </summary>
	public class SingleCardPackProperties : CardPackProperties
	{
		private readonly string _card;
		private readonly int _count;
		private readonly int _coins;

		public SingleCardPackProperties(string card, int count, int coins) : base(CardPackType.FirstVictory)
		{
			_card = card;
			_count = count;
			_coins = coins;
		}

		public override int CardCount { get { return _count; } }
		public override int MinCoins { get { return _coins; } }
		public override int MaxCoins { get { return _coins; } }

		public override List<string> FixedCards
		{
			get
			{
				var cards = new List<string>();
				for (int i = 0; i < _count; i++)
				{
					cards.Add(_card);
				}
				return cards;
			}
		}
	}
}
