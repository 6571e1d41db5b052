/*
 * Reads coin shop offers as two parallel balance lists, coin amounts and diamond prices, and pairs
 * them by index into CoinShopItem values. A missing list defaults to empty, which gives no offers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TCG.Properties
{
	[BalancePropertyClass("coinShop", true)]
    public class CoinShopProperties : BaseProperties
    {
        private const string ItemsKey = "items";
        private const string DiamondPricesKey = "diamondPrices";

        public CoinShopProperties() : base("coinShop") { }

        public List<CoinShopItem> CoinShopItems
        {
            get
            {
                List<long> coinAmounts = this.Items;
                List<long> diamondPrices = this.DiamondPrices;
                if (coinAmounts.Count != diamondPrices.Count)
                {
                    Debug.LogErrorFormat("The amount of items ({0}) differs from the amount of diamond prices ({1}). I'm returning the largest possible list.", coinAmounts.Count, diamondPrices.Count);
                }
                List<CoinShopItem> result = new List<CoinShopItem>();
                // Mismatched lengths are logged, and pairing stops at the shorter list: 3 amounts
                // with 2 prices give 2 offers.
                for (int i = 0; (i < coinAmounts.Count) && (i < diamondPrices.Count); i++)
                {
                    result.Add(new CoinShopItem() { CoinsAmount = coinAmounts[i], PriceInDiamonds = diamondPrices[i] });
                }
                return result;
            }
        }

        [BalanceProperty("items")]
        public List<long> Items
        {
            get
            {
                return this.GetProperty(ItemsKey, new List<long>());
            }
        }

        [BalanceProperty("diamondPrices")]
        public List<long> DiamondPrices
        {
            get
            {
                return this.GetProperty(DiamondPricesKey, new List<long>());
            }
        }

        /// <summary>
        /// Separate from the shop UI's CoinShopItem class; here the price field is named
        /// PriceInDiamonds.
        /// </summary>
        public struct CoinShopItem
        {
            public long CoinsAmount;
            public long PriceInDiamonds;
        }
    }
}
