/*
 * Reads card-shop balance values under the cardShop key, each with a default used when the value
 * is absent. Rarity costs default to 0, the new-cards interval to 86400 seconds and the cost
 * increase factor to 0.
 */
using System;

namespace TCG.Properties
{
	[BalancePropertyClass("cardShop", true)]
	public class CardShopProperties : BaseProperties
	{
		private const string CommonCostKey = "commonCost";
		private const string RareCostKey = "rareCost";
		private const string EpicCostKey = "epicCost";
		private const string LegendaryCostKey = "legendaryCost";
		private const string NewCardsEverySecondsKey = "newCardsEverySeconds";
		private const string CostIncreaseAmountKey = "costIncreaseAmount";
		private const string LegendaryDayKey = "legendaryDay";

		public CardShopProperties() : base("cardShop") { }

		[BalanceProperty("commonCost")]
		public int CommonCost
		{
			get { return this.GetProperty(CommonCostKey, 0); }
		}

		[BalanceProperty("rareCost")]
		public int RareCost
		{
			get { return this.GetProperty(RareCostKey, 0); }
		}

		[BalanceProperty("epicCost")]
		public int EpicCost
		{
			get { return this.GetProperty(EpicCostKey, 0); }
		}

		[BalanceProperty("legendaryCost")]
		public int LegendaryCost
		{
			get { return this.GetProperty(LegendaryCostKey, 0); }
		}

		[BalanceProperty("newCardsEverySeconds")]
		public int NewCardsEverySeconds
		{
			get { return this.GetProperty(NewCardsEverySecondsKey, 86400); }
		}

		[BalanceProperty("costIncreaseAmount")]
		public float CostIncreaseAmount
		{
			// CardShopItem.CoinCost uses this as the fraction of the base cost added per earlier
			// purchase; 0 keeps the price flat.
			get { return this.GetProperty(CostIncreaseAmountKey, 0.0f); }
		}

		[BalanceProperty("legendaryDay")]
		public DayOfWeek LegendaryDay
		{
			get
			{
				// Index 0 maps to Monday through 6 for Sunday, unlike DayOfWeek where Sunday is 0;
				// any other index logs an error and falls back to Sunday.
				int day = this.GetProperty(LegendaryDayKey, 0);
				switch (day)
				{
					case 0:
						return DayOfWeek.Monday;
					case 1:
						return DayOfWeek.Tuesday;
					case 2:
						return DayOfWeek.Wednesday;
					case 3:
						return DayOfWeek.Thursday;
					case 4:
						return DayOfWeek.Friday;
					case 5:
						return DayOfWeek.Saturday;
					case 6:
						return DayOfWeek.Sunday;
					default:
						UnityEngine.Debug.LogErrorFormat("Found invalid day of week index in properties at {0}.{1}: {2}", this.BaseKey, LegendaryDayKey, day);
						return DayOfWeek.Sunday;
				}
			}
		}

		/// <summary>
		/// Maps a rarity to its configured cost; an unknown rarity logs an error and costs 0.
		/// </summary>
		public int GetCardCostForRarity(CardProperties.CardRarity rarity)
		{
			switch (rarity)
			{
				case CardProperties.CardRarity.Common:
					return CommonCost;
				case CardProperties.CardRarity.Rare:
					return RareCost;
				case CardProperties.CardRarity.Epic:
					return EpicCost;
				case CardProperties.CardRarity.Legendary:
					return LegendaryCost;
				default:
					UnityEngine.Debug.LogErrorFormat("Can't determine the cost of unknown card rarity: {0}", rarity);
					return 0;
			}
		}
	}
}
