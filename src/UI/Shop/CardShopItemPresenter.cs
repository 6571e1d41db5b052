/*
 * A card offered for coins. A click opens PurchaseCardAlert, where the player picks how many
 * copies to buy; that choice goes to the shop list's purchase callback.
 */
using IXBERO.AlertSystem;
using IXBERO.Localization;
using TCG.Controller;
using TMPro;
using UnityEngine;

namespace TCG.UI.Shop
{
    public class CardShopItemPresenter : ShopItemPresenter<CardShopItem>
    {
        [SerializeField] private UIBareCardPresenter card;
        [SerializeField] private TextMeshProUGUI priceLabel;

        protected override void Show(CardShopItem item)
        {
            var playerCard = RootController.Instance.Player.GetCardByName(item.CardName);
            if (playerCard != null)
            {
                card.SetCard(playerCard);
            }

            TextLocalizer.SetOriginalText(priceLabel, Localization.Integer(item.CoinCost(1)));
        }

        public override void OnClicked()
        {
            AlertController.Instance.Show<PurchaseCardAlert>(alert => alert.SetData(Item, (amount, cost) =>
            {
                alert.Hide();
                Purchase();
            }));
        }
    }
}
