/*
 * Tests the card shop's pricing. Buying through the purchase alert charges the coin cost and adds
 * the copies to the card's progress. Each copy's price rises with the copies already bought from
 * that offer.
 */
using TCG.Tests.UIFoundation;
using TCG.UI;
using TCG.UI.Shop;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TCG.Tests.Screens
{
    public class ShopTests : ScreenTest
    {
        [Fact]
        public void BuyingCardsThroughPurchaseCardAlertChargesTheCoinsAndAddsTheCards()
        {
            var root = ScreenKit.StartSession();
            var player = root.Player;
            // Enough coins that neither purchase below is refused.
            player.AddCoins(10000);

            var alerts = SceneKit.Inactive("Alerts");
            var purchase = ScreenKit.Alert<PurchaseCardAlert>(alerts);
            var shopView = ScreenKit.Shop(alerts, purchase);

            var offer = SceneKit.Get<CardShopItemPresenterList>(shopView, "cardList").Presenters[0];
            var card = player.GetCardByName(offer.Item.CardName);
            long progress = card.Progress;
            long coins = player.Coins;
            // Read before buying, because buying raises what the offer charges next.
            long price = offer.Item.CoinCost(5);

            // The offer opens the alert, whose "buy five" button buys.
            offer.OnClicked();
            Assert.True(EngineLoop.RunUntil(() => purchase.isActiveAndEnabled, 5f));
            ScreenKit.Click(SceneKit.Get<Button>(purchase, "buyFiveButton"));
            Assert.Equal(coins - price, player.Coins);
            Assert.Equal(progress + 5, card.Progress);
            // After a successful buy the alert closes by itself, before it is opened again.
            Assert.True(EngineLoop.RunUntil(() => !purchase.isActiveAndEnabled, 5f));

            // The next copy costs more, for that copy alone.
            Assert.Equal(offer.Item.CardName, card.Name);
            // Read after the first purchase, so this is the raised price of the copy after the
            // five already bought.
            long next = offer.Item.CoinCost(1);
            offer.OnClicked();
            Assert.True(EngineLoop.RunUntil(() => purchase.isActiveAndEnabled, 5f));
            ScreenKit.Click(SceneKit.Get<Button>(purchase, "buyOneButton"));
            Assert.Equal(coins - price - next, player.Coins);
            Assert.Equal(progress + 6, card.Progress);
            AssertNoExceptionLogged();
        }

        [Fact]
        public void ACardCopyCostsTheBasePriceRaisedOncePerCopyBoughtBefore()
        {
            ScreenKit.StartSession();

            // cardShop.costIncreaseAmount is 0.5: copies cost 100, 150, 200, ...
            Assert.Equal(100, new CardShopItem(100, 0, "Squire").CoinCost(1));
            // Two copies from a fresh offer: 100 + 150 = 250.
            Assert.Equal(250, new CardShopItem(100, 0, "Squire").CoinCost(2));
            // With one copy bought before, the first copy now costs 150.
            Assert.Equal(150, new CardShopItem(100, 1, "Squire").CoinCost(1));
            // One copy bought before, then two copies: 150 + 200 = 350.
            Assert.Equal(350, new CardShopItem(100, 1, "Squire").CoinCost(2));
        }
    }
}
