/*
 * Checks the web API server as the game sees it. These tests cover validating store purchases
 * against the store's own record, and opponents built from another player's uploaded stats. They
 * also check that a user's stats and purchase intents are still there after WebApiServer.Reset.
 * One test simulates two phones by giving each session its own data folder while both use the same
 * server folder, set through TCG_SERVER_DIR.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Billing;
using StudioWebApi;
using TCG.IAP;
using TCG.Webservice;
using UnityEngine;
using Xunit;

namespace TCG.Tests.Services
{
    public class WebApiServerTests : ServicesTestBase
    {
        [Fact]
        public void APaidStorePurchaseIsValidatedFromTheStoresRecordAndItsDiamondsArriveOnce()
        {
            var root = StartSession();
            var web = AddWebClient();
            root.ShopController.Init();
            var item = root.ShopController.DiamondItems.First();
            long before = root.Player.Diamonds;

            BillingStore.PayNextPurchase();
            // Only the next purchase is paid, so buying twice must still grant the diamonds once
            // and leave one database entry, marked consumed.
            root.ShopController.TryPurchaseShopItem(item);
            root.ShopController.TryPurchaseShopItem(item);
            EngineLoop.Run(1f);
            // An order id the store never recorded, for the same product, must be answered with
            // status "unpaid".
            var forged = Await<WWWResult>(cb => web.ValidatePurchase(new PurchaseData { sku = item.Product.StoreProduct.Identifier, orderId = "order.999" }, cb));

            Assert.Equal(before + (long)item.Product.DiamondsAmount, root.Player.Diamonds);
            Assert.True(IAPPurchaseDatabase.GetAllEntries().Single().Consumed);
            Assert.Equal("unpaid", Parser.StringToDictionary(forged.Response)["status"]);
        }

        [Fact]
        public void TheOpponentsAreOtherPlayersWithTheStatsTheyUploaded()
        {
            // Two phones, each with its own data folder, share one server folder.
            Environment.SetEnvironmentVariable("TCG_SERVER_DIR", Path.Combine(DataDir, "server"));
            var root = StartSession();
            Assert.True(Register("Ann", "secret").Success);
            // Raising one card to level 3 makes the later deck check depend on uploaded levels,
            // not default ones.
            root.Player.ActiveBattleDeck[0].SetLevel(3);
            var deck = string.Join(",", root.Player.ActiveBattleDeck.Select(card => card.Name + ":" + card.Level));
            int level = root.Player.Level;
            var web = AddWebClient();
            // The props download registers the user before the stats are sent.
            Await<Dictionary<string, string>>(cb => web.DownloadUserProps((result, props) => cb(props)));
            PlayerDataServerCallHandler.SendGameStats();
            EngineLoop.Run(1f);

            EndSession();
            EngineLoop.Reset();
            // The engine loop is reset, data goes to a new folder, storage starts a new session
            // and the server reloads from the shared folder, so the second session shares nothing
            // with Ann except the server.
            Environment.SetEnvironmentVariable("TCG_DATA_DIR", Path.Combine(DataDir, "other"));
            IXBERO.Storage.Storage.NewSession();
            WebApiServer.Reset();
            root = StartSession();
            AddWebClient();
            bool? fetched = null;
            root.MultiplayerController.RetrievePlayersFromServer(ok => fetched = ok);
            // RunUntil returns false if the fetch has not succeeded within 10 seconds.
            Assert.True(EngineLoop.RunUntil(() => fetched == true, 10f));

            var opponent = root.MultiplayerController.BattleRandomPlayer();
            Assert.Equal("Ann", opponent.Name);
            Assert.Equal(level, opponent.Level);
            Assert.Equal(deck, string.Join(",", opponent.Deck.Select(card => card.Name + ":" + card.Level)));
            // Ann is the only other player, so a second draw finds no one.
            Assert.Null(root.MultiplayerController.BattleRandomPlayer());
        }

        [Fact]
        public void ApiKeepsTheStatsAndPurchaseIntentsOfEachUserAcrossAStart()
        {
            var root = StartSession();
            var web = AddWebClient();
            root.ShopController.Init();
            Await<Dictionary<string, string>>(cb => web.DownloadUserProps((result, props) => cb(props)));
            PlayerDataServerCallHandler.SendGameStats();
            root.ShopController.TryPurchaseShopItem(root.ShopController.DiamondItems.First());
            EngineLoop.Run(1f);

            // Reset followed by FindUser shows that the user's stats and intents came back from
            // what the server stored.
            WebApiServer.Reset();
            var user = WebApiServer.FindUser(web.UserKey);
            Assert.Equal(root.GameStats.ToStringStringDictionary(), user.Stats);
            // The unpaid purchase still left one intent, whose item is the store product
            // identifier.
            Assert.Equal(root.ShopController.DiamondItems.First().Product.StoreProduct.Identifier, user.Intents.Single()["item"]);
        }
    }
}
