/*
 * Tells the player that an action needs more coins than they have, with the amount needed, and
 * offers to go to the coin section of the shop.
 */
using IXBERO.AlertSystem;
using IXBERO.Localization;
using TCG.Controller;
using TMPro;
using UnityEngine;

namespace TCG.UI
{
    public class BuyMoreCoinsAlert : Alert
    {
        [SerializeField] private TextMeshProUGUI messageLabel;

        public int RequiredCoins { get; private set; }

        public void SetData(int coins)
        {
            RequiredCoins = coins;
            long missing = coins - RootController.Instance.Player.Coins;
            TextLocalizer.SetOriginalText(messageLabel,
                Localization.Format(Localization.Key("buy_more_coins_message"), Localization.Integer(coins), Localization.Integer(missing > 0 ? missing : 0)));
        }

        public void OnGoToShopClicked()
        {
            Hide();
            ShopViewController.GotoCoinSection();
        }

        public void OnCancelClicked()
        {
            Hide();
        }
    }
}
