/*
 * Tests the client side of the web API. Downloading user props registers the user and returns its
 * userId. A forced sync delivers queued currencies once and applies properties set on the server.
 * The exception reporter sends logged errors along with the stored userId. Tournament opponents
 * are read from the props fields "totalOpponents" and "opponent[i].*".
 */
using System.Collections.Generic;
using StudioWebApi;
using TCG.Webservice;
using UnityEngine;
using Xunit;

namespace TCG.Tests.Services
{
    public class WebApiTests : ServicesTestBase
    {
        [Fact]
        public void UserProps_RegisterTheUser_HandOutUndeliveredCurrenciesOnce_AndFillTheServerLayer()
        {
            var root = StartSession();
            var web = AddWebClient();
            root.ShopController.Init();

            var first = Await<Dictionary<string, string>>(cb => web.DownloadUserProps((result, props) => cb(props)));
            var user = WebApiServer.FindUser(web.UserKey);
            Assert.NotNull(user);
            Assert.Equal(user.UserId.ToString(), first["userId"]);

            // Queues 100 diamonds and overrides a property on the server, both to be picked up by
            // the next sync.
            WebApiServer.AddUndeliveredCurrency(web.UserKey, "diamonds", 100);
            WebApiServer.SetUserProperty(web.UserKey, "player.startAmountCoins", "999");
            long diamonds = root.Player.Diamonds;
            var handler = new GameObject("Sync").AddComponent<PlayerDataServerCallHandler>();
            bool? synced = null;
            handler.ForceSync(ok => synced = ok);
            // The sync callback must arrive within 10 seconds and report success.
            Assert.True(EngineLoop.RunUntil(() => synced.HasValue, 10f));
            Assert.True(synced.Value);
            // A second props download after the sync must not deliver the 100 diamonds again, so
            // the total stays at plus 100.
            Await<Dictionary<string, string>>(cb => web.DownloadUserProps((result, props) => cb(props)));

            Assert.Equal(diamonds + 100, root.Player.Diamonds);
            // The server value "999" is read back as an int; the default of 0 would only appear if
            // the property were missing.
            Assert.Equal(999, root.PropertiesManager.GetProperty("player.startAmountCoins", 0));
        }

        [Fact]
        public void ExceptionReporter_SendsAnErrorReportWithTheStoredUserId()
        {
            StartSession();
            var web = AddWebClient();
            // Downloading props first stores the userId that the report must carry.
            Await<Dictionary<string, string>>(cb => web.DownloadUserProps((result, props) => cb(props)));
            new GameObject("Reporter").AddComponent<ExceptionReporter>();

            // An error log is reported with the log type "error" and a stack trace holding the
            // message.
            Debug.LogError("something broke");

            Assert.True(EngineLoop.RunUntil(() => WebApiServer.ErrorReports.Count > 0, 10f));
            Assert.Equal("error", WebApiServer.ErrorReports[0]["log"]);
            Assert.Equal(WebApiServer.FindUser(web.UserKey).UserId.ToString(), WebApiServer.ErrorReports[0]["userId"]);
            Assert.Contains("something broke", WebApiServer.ErrorReports[0]["stacktrace"]);
        }

        [Fact]
        public void TournamentOpponents_ComeFromTheDownloadedUserProps()
        {
            var root = StartSession();
            var web = AddWebClient();
            Await<Dictionary<string, string>>(cb => web.DownloadUserProps((result, props) => cb(props)));
            var user = WebApiServer.FindUser(web.UserKey);
            // Two opponents are declared, but the second has no level and an empty deck. Only Zed
            // is drawn, and the next draw returns null.
            user.Fields["totalOpponents"] = "2";
            user.Fields["opponent[0].name"] = "Zed";
            user.Fields["opponent[0].xp_level"] = "4";
            user.Fields["opponent[0].battle_deck"] = "Squire:2,Archer:1";
            user.Fields["opponent[1].name"] = "Broken";
            user.Fields["opponent[1].battle_deck"] = "";

            bool? fetched = null;
            root.MultiplayerController.RetrievePlayersFromServer(ok => fetched = ok);
            Assert.True(EngineLoop.RunUntil(() => fetched.HasValue, 10f));
            Assert.True(fetched.Value);

            var opponent = root.MultiplayerController.BattleRandomPlayer();
            Assert.Equal("Zed", opponent.Name);
            Assert.Equal(4, opponent.Level);
            Assert.Equal(new[] { "Squire", "Archer" }, opponent.Deck.ConvertAll(card => card.Name));
            // "Squire:2,Archer:1" is read as name:level pairs, so Squire comes back at level 2.
            Assert.Equal(2, opponent.Deck[0].Level);
            Assert.Null(root.MultiplayerController.BattleRandomPlayer());
        }
    }
}
