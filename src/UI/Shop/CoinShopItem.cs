/*
 * An immutable offer that trades a diamond cost for an amount of coins.
 */
namespace TCG.UI.Shop
{
	public class CoinShopItem : ShopItem
	{
		public CoinShopItem(long diamondCost, long coinsAmount)
		{
			DiamondCost = diamondCost;
			CoinsAmount = coinsAmount;
		}

		public long DiamondCost { get; private set; }

		public long CoinsAmount { get; private set; }
	}
}
