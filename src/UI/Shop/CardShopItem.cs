/*
 * A card offer whose coin price rises with each purchase, based on a base cost, a purchase count
 * and the balance increase factor.
 */
using System;
using TCG.Controller;
using TCG.Properties;

namespace TCG.UI.Shop
{
	public class CardShopItem : ShopItem
	{
		public CardShopItem(long originalCost, long timesBought, string cardName)
		{
			_originalCoinCost = originalCost;
			_timesBought = timesBought;
			CardName = cardName;
		}

		public PurchaseAmountType AmountType { get; set; }

		/// <summary>
		/// Adds one price for each purchase index from _timesBought to _timesBought + purchaseAmount - 1,
		/// each price being base + base × index × factor, with the fraction truncated. With base 100,
		/// factor 0.5 and amount 2, the cost is 100 + 150 = 250 with none bought, 200 + 250 = 450
		/// with two bought.
		/// </summary>
		public long CoinCost(long purchaseAmount)
		{
			CardShopProperties properties = new CardShopProperties();
			long timesBought = _timesBought + purchaseAmount;
			long cost = 0;
			for (long i=_timesBought, n=timesBought; i < n; i++)
			{
				cost += _originalCoinCost + (long) (_originalCoinCost * (float) i * properties.CostIncreaseAmount);
			}
			return cost;
		}

		public String CardName { get; private set;  }

		public override string ToString()
		{
			return String.Format("{0} for {1} coin(s)", CardName, CoinCost(1));
		}

		public enum PurchaseAmountType
		{
			One,
			Five,
			Upgrade
		}

		private long _originalCoinCost;
		private long _timesBought;
	}
}
