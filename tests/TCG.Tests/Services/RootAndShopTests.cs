using System.Linq;
using Billing;
using TCG.Controller;
using TCG.IAP;
using TCG.UI.Shop;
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
            EndSession();

            root = StartSession();
            Assert.Equal(startCoins + 123, root.Player.Coins);
            Assert.NotNull(root.Player.GetCardByName("Monk"));

            root.NewGame();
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
            Assert.False(shop.TryPurchaseShopItem(coins));
            Assert.Equal(coinsBefore, player.Coins);
            player.AddDiamonds(100);
            Assert.True(shop.TryPurchaseShopItem(coins));
            Assert.Equal(coinsBefore + 1000, player.Coins);
            Assert.Equal(90, player.Diamonds);

            // A pack for diamonds is opened into the collection.
            var pack = shop.CardPackItems.First(item => item.PackType == CardPacks.CardPackType.Wooden);
            int copiesBefore = player.FoundCardCollection.Sum(c => 1 + c.Progress);
            Assert.True(shop.TryPurchaseShopItem(pack));
            Assert.Equal(90 - pack.DiamondsCost, player.Diamonds);
            Assert.True(player.FoundCardCollection.Sum(c => 1 + c.Progress) > copiesBefore);

            // A card for coins; its price rises with every copy bought.
            shop.UpdateCardsIfNecessary();
            var offer = shop.CardItems.First(item => new Properties.CardProperties(item.CardName).Rarity == Properties.CardProperties.CardRarity.Common);
            var card = player.GetCardByName(offer.CardName);
            int progress = card.Progress;
            long price = offer.CoinCost(1);
            long coinsBeforeCard = player.Coins;
            Assert.True(shop.TryPurchaseShopItem(offer));
            Assert.Equal(progress + 1, card.Progress);
            Assert.Equal(coinsBeforeCard - price, player.Coins);
            Assert.True(shop.CardItems.First(item => item.CardName == offer.CardName).CoinCost(1) > price);
        }

        [Fact]
        public void Shop_DiamondPackFromTheStore_StaysUnpaidAndGrantsNothing()
        {
            var root = StartSession();
            root.ShopController.Init();
            Assert.True(root.ShopController.IAPProductsAreAvailable);
            var diamonds = root.ShopController.DiamondItems.First();
            long before = root.Player.Diamonds;

            root.ShopController.TryPurchaseShopItem(diamonds);
            UnityEngine.EngineLoop.Run(1f);

            Assert.Equal(before, root.Player.Diamonds);
            Assert.Empty(IAPPurchaseDatabase.GetAllEntries());
        }

        [Fact]
        public void VideoAd_GivesTheFreePackOnlyWhenAVideoWasWatched()
        {
            var root = StartSession();
            var ads = root.VideoAdController;
            bool? watched = null;

            Assert.False(ads.CanPlayVideo);
            ads.PlayVideo(complete => watched = complete);
            Assert.False(watched);

            AdNetwork.RewardedVideo.LoadVideo();
            Assert.True(ads.CanPlayVideo);
            ads.PlayVideo(complete => watched = complete);
            Assert.True(watched);
            Assert.False(ads.CanPlayVideo);
        }
    }
}
