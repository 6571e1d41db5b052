/*
 * Balance settings of one kind of card pack, under the block "cardPack_<Type>": how long its
 * promise takes to unlock, what speeding it up costs, the card copies it holds (with the rare,
 * epic and legendary copies among them), its coin and diamond ranges, its weight when a pack kind
 * is drawn at random, its price in the shop, and, for scripted packs, the fixed cards it gives.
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

		[BalanceProperty(OpeningTimeSecondsKey)]
		public TimeSpan OpeningTime
		{
			get { return TimeSpan.FromSeconds(GetProperty(OpeningTimeSecondsKey, 0)); }
		}

		[BalanceProperty(SpeedUpDiamondsPerHourKey)]
		public float SpeedUpDiamondsPerHour
		{
			get { return GetProperty(SpeedUpDiamondsPerHourKey, 6f); }
		}

		[BalanceProperty(CardsKey)]
		public virtual int CardCount
		{
			get { return GetProperty(CardsKey, 0); }
		}

		[BalanceProperty(RareCardsKey)]
		public int RareCards
		{
			get { return GetProperty(RareCardsKey, 0); }
		}

		[BalanceProperty(EpicCardsKey)]
		public int EpicCards
		{
			get { return GetProperty(EpicCardsKey, 0); }
		}

		[BalanceProperty(LegendaryCardsKey)]
		public int LegendaryCards
		{
			get { return GetProperty(LegendaryCardsKey, 0); }
		}

		[BalanceProperty(MinCoinsKey)]
		public virtual int MinCoins
		{
			get { return GetProperty(MinCoinsKey, 0); }
		}

		[BalanceProperty(MaxCoinsKey)]
		public virtual int MaxCoins
		{
			get { return GetProperty(MaxCoinsKey, 0); }
		}

		[BalanceProperty(MinDiamondsKey)]
		public int MinDiamonds
		{
			get { return GetProperty(MinDiamondsKey, 0); }
		}

		[BalanceProperty(MaxDiamondsKey)]
		public int MaxDiamonds
		{
			get { return GetProperty(MaxDiamondsKey, 0); }
		}

		[BalanceProperty(WeightKey)]
		public float Weight
		{
			get { return GetProperty(WeightKey, 0f); }
		}

		[BalanceProperty(DiamondCostKey)]
		public int DiamondCost
		{
			get { return GetProperty(DiamondCostKey, 0); }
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
