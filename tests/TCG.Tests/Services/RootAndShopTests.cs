/*
 * The tests below cover what ends up in the player's coins, diamonds and collection after saves
 * and shop actions. They also check store purchases and the video reward. Each test starts a
 * session through the base class and acts only through the root's controllers. Store purchases
 * depend on the billing store's paid flag and on whether a web client exists to validate them.
 */
using System.Collections.Generic;
using System.Linq;
using Billing;
using TCG.Controller;
using TCG.IAP;
using TCG.Tests.Screens;
using TCG.Tests.UIFoundation;
using TCG.UI;
using TCG.UI.Shop;
using UnityEngine;
using Xunit;

namespace TCG.Tests.Services
{
    public class RootAndShopTests : ServicesTestBase
    {
        [Fact]
        public void SaveAll_ChangesComeBackInANewSession_NewGameStartsOver()
        {
            var root = StartSession();
            long startCoins = root.Player.Coins;
            root.Player.AddCoins(123);
            root.Player.AddCard("Monk", 1, Model.CardFoundSource.Campaign);
            // EndSession saves before deleting, so the coins and the Monk must come back in the
            // next session.
            EndSession();

            root = StartSession();
            Assert.Equal(startCoins + 123, root.Player.Coins);
            Assert.NotNull(root.Player.GetCardByName("Monk"));

            root.NewGame();
            // Delete drops the instance without SaveAll, so the restarted session can only show
            // starting values if NewGame itself reset the stored data.
            RootController.Delete();
            root = StartSession();
            Assert.Equal(startCoins, root.Player.Coins);
            Assert.Null(root.Player.GetCardByName("Monk"));
        }

        [Fact]
        public void Shop_ChargesAndGrants_AndRefusesWhatThePlayerCantPay()
        {
            var root = StartSession();
            var player = root.Player;
            var shop = root.ShopController;

            // Coins for diamonds: 1000 coins cost 60 diamonds, the player starts with 50.
            var coins = shop.CoinItems.First(item => item.CoinsAmount == 1000);
            long coinsBefore = player.Coins;
            // A refused purchase must leave coins unchanged, not charge part of the price.
            Assert.False(shop.TryPurchaseShopItem(coins));
            Assert.Equal(coinsBefore, player.Coins);
            player.AddDiamonds(100);
            Assert.True(shop.TryPurchaseShopItem(coins));
            Assert.Equal(coinsBefore + 1000, player.Coins);
            // The player had 50 diamonds, gained 100 and paid 60, which leaves 90.
            Assert.Equal(90, player.Diamonds);

            // A pack for diamonds is opened into the collection.
            var pack = shop.CardPackItems.First(item => item.PackType == CardPacks.CardPackType.Wooden);
            // Counts one copy per found card plus its Progress, so the sum rises whether the pack
            // adds new cards or extra copies of known ones.
            int copiesBefore = player.FoundCardCollection.Sum(c => 1 + c.Progress);
            Assert.True(shop.TryPurchaseShopItem(pack));
            Assert.Equal(90 - pack.DiamondsCost, player.Diamonds);
            Assert.True(player.FoundCardCollection.Sum(c => 1 + c.Progress) > copiesBefore);

            // A card for coins; its price rises with every copy bought.
            shop.UpdateCardsIfNecessary();
            var offer = shop.CardItems.First(item => new Properties.CardProperties(item.CardName).Rarity == Properties.CardProperties.CardRarity.Common);
            // The test relies on the picked common card already being in the collection, because
            // its Progress is read here.
            var card = player.GetCardByName(offer.CardName);
            int progress = card.Progress;
            // The price is read before buying, because buying raises it.
            long price = offer.CoinCost(1);
            long coinsBeforeCard = player.Coins;
            Assert.True(shop.TryPurchaseShopItem(offer));
            Assert.Equal(progress + 1, card.Progress);
            Assert.Equal(coinsBeforeCard - price, player.Coins);
            // The offer is looked up again by name so the raised price is read from the current
            // list.
            Assert.True(shop.CardItems.First(item => item.CardName == offer.CardName).CoinCost(1) > price);
        }

        [Fact]
        public void Shop_AOneTimeDiscountLowersThePackPriceForOnePurchase()
        {
            var root = StartSession();
            var shop = root.ShopController;
            // The full price is read before the discount is enabled, so it can be compared after
            // the discounted purchase.
            long fullPrice = shop.CardPackItems.First(item => item.PackType == CardPacks.CardPackType.Wooden).DiamondsCost;
            root.CardPackDiscountController.EnableOneTimeDiscounts();
            var pack = shop.CardPackItems.First(item => item.PackType == CardPacks.CardPackType.Wooden);
            Assert.True(pack.IsDiscounted);
            // Adding the full price means the purchase cannot fail for lack of diamonds, whether
            // or not the discount applies.
            root.Player.AddDiamonds(fullPrice);
            long diamonds = root.Player.Diamonds;

            Assert.True(shop.TryPurchaseShopItem(pack));
            Assert.Equal(diamonds - pack.DiamondsCost, root.Player.Diamonds);
            // After one discounted purchase, the pack's price is back to the full price.
            Assert.Equal(fullPrice, shop.CardPackItems.First(item => item.PackType == CardPacks.CardPackType.Wooden).DiamondsCost);
        }

        [Fact]
        public void Shop_DiamondPackFromTheStore_StaysUnpaidAndGrantsNothing()
        {
            var root = StartSession();
            // Init loads the store products; DiamondItems and IAPProductsAreAvailable depend on
            // it.
            root.ShopController.Init();
            Assert.True(root.ShopController.IAPProductsAreAvailable);
            var diamonds = root.ShopController.DiamondItems.First();
            long before = root.Player.Diamonds;

            // Without PayNextPurchase the store leaves the order unpaid, and one second of engine
            // time lets its callbacks arrive.
            root.ShopController.TryPurchaseShopItem(diamonds);
            EngineLoop.Run(1f);

            Assert.Equal(before, root.Player.Diamonds);
            Assert.Empty(IAPPurchaseDatabase.GetAllEntries());
        }

        [Fact]
        public void Shop_MainSceneGrantsAnUnconsumedStorePurchase_PastAnUnknownProduct()
        {
            var root = StartSession();
            root.ShopController.Init();
            var diamonds = root.ShopController.DiamondItems.First();
            // Records an order for a product the shop does not list. The final check requires this
            // entry to end up consumed as well, and it must not block the real purchase from being
            // granted.
            IAPPurchaseDatabase.AddPurchase("diamonds.withdrawn", "order.old");
            BillingStore.PayNextPurchase();
            // Paid, but with no web client to validate it the order stays unconsumed.
            root.ShopController.TryPurchaseShopItem(diamonds);
            // The balance is read after the purchase, so any increase can only come from the main
            // scene's startup.
            long before = root.Player.Diamonds;

            new GameObject("Main").AddComponent<SceneLoading.MainSceneEntryPoint>();
            // One step runs the entry point's startup, which grants the unconsumed store order.
            EngineLoop.Step();

            Assert.Equal(before + (long)diamonds.Product.DiamondsAmount, root.Player.Diamonds);
            Assert.All(IAPPurchaseDatabase.GetAllEntries(), entry => Assert.True(entry.Consumed));
        }

        [Fact]
        public void VideoAd_TheCampaignGivesTheFreePackOnlyForAWatchedVideo()
        {
            var root = StartSession();
            var opened = new List<CardPacks.CardPack>();
            root.CardPackController.CardPackOpenedEvent += (slot, pack) => opened.Add(pack);
            // The scene is built inactive so the campaign view and its button references are in
            // place before activation runs them.
            var main = SceneKit.Inactive("Main");
            var campaign = ScreenKit.Build<CampaignViewController>(main, "Campaign");
            var videoButton = SceneKit.Get<GameObject>(SceneKit.Get<VideoButtonPresenter>(campaign, "videoButton"), "root");
            main.SetActive(true);
            EngineLoop.Step();

            // No video is loaded yet, so the button is hidden and clicking it opens no pack.
            Assert.False(videoButton.activeSelf);
            campaign.OnVideoButtonClick();
            Assert.Empty(opened);

            AdNetwork.RewardedVideo.LoadVideo();
            // One second lets the loaded video be noticed, which shows the button. The click then
            // opens exactly one Bronze pack with the VideoCardPack source.
            EngineLoop.Run(1f);
            Assert.True(videoButton.activeSelf);
            campaign.OnVideoButtonClick();
            Assert.Equal(Model.CardFoundSource.VideoCardPack, opened.Single().FoundIn);
            Assert.Equal(CardPacks.CardPackType.Bronze, opened[0].Properties.PackType);
        }
    }
}
