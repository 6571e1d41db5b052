/*
 * A card pack offered for diamonds. The cost can be lowered by a card pack discount; the original
 * cost stays available for display and sorting.
 */
using TCG.CardPacks;

namespace TCG.UI.Shop
{
	public class CardPackShopItem : ShopItem
	{
		public CardPackShopItem(CardPackType packType, long originalDiamondsCost)
		{
			PackType = packType;
			OriginalDiamondsCost = originalDiamondsCost;
			DiamondsCost = originalDiamondsCost;
		}

		public CardPackType PackType { get; private set; }

		public long OriginalDiamondsCost { get; private set; }

		public long DiamondsCost { get; set; }

		public bool IsDiscounted
		{
			get { return DiamondsCost < OriginalDiamondsCost; }
		}

		public override string ToString()
		{
			return string.Format("{0} pack for {1} diamond(s)", PackType, DiamondsCost);
		}
	}
}
