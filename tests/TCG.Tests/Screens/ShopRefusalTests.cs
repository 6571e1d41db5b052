/*
 * Checks that a five-copy purchase the coins can't cover changes nothing. The purchase alert hands
 * over to the buy-more-coins alert, which asks for the price of those five copies, while the
 * card's progress and the empty balance stay as they were.
 */
using TCG.Tests.UIFoundation;
using TCG.UI;
using TCG.UI.Shop;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TCG.Tests.Screens
{
    public class ShopRefusalTests : ScreenTest
    {
        [Fact]
        public void CardsTheCoinsDontCoverAreNotBought_TheBuyMoreCoinsAlertAsksForTheirPrice()
        {
            var player = ScreenKit.StartSession().Player;
            // Spends the whole balance, leaving zero, so no card price is covered.
            player.SpendCoins(player.Coins);

            var alerts = SceneKit.Inactive("Alerts");
            var purchase = ScreenKit.Alert<PurchaseCardAlert>(alerts);
            var buyMoreCoins = ScreenKit.Alert<BuyMoreCoinsAlert>(alerts);
            var shopView = ScreenKit.Shop(alerts, purchase, buyMoreCoins);

            var offer = SceneKit.Get<CardShopItemPresenterList>(shopView, "cardList").Presenters[0];
            var card = player.GetCardByName(offer.Item.CardName);
            long progress = card.Progress;
            offer.OnClicked();
            Assert.True(EngineLoop.RunUntil(() => purchase.isActiveAndEnabled, 5f));
            ScreenKit.Click(SceneKit.Get<Button>(purchase, "buyFiveButton"));

            Assert.True(EngineLoop.RunUntil(() => buyMoreCoins.isActiveAndEnabled, 5f));
            Assert.Equal(offer.Item.CoinCost(5), buyMoreCoins.RequiredCoins);
            Assert.Equal(progress, card.Progress);
            Assert.Equal(0, player.Coins);
        }
    }
}
