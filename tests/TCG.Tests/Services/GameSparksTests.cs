/*
 * Runs the game's GameSparks controllers against the GameSparksServer that the tests control. The
 * tests reset it, take it offline, set its properties and read the events it received. They cover
 * device authentication, registration and login, and a cloud save pushed from one device and
 * pulled on a second. They also cover a sync made while offline, friends with the leaderboard and
 * the card-request feed, and a malformed feed entry. The last test checks server-side balance
 * properties landing in their own layer. Each test starts a session, acts through controller calls
 * with callbacks, and waits on the engine loop for results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameSparks;
using GameSparks.Core;
using GameSparks.Server;
using IXBERO.AlertSystem;
using TCG.Controller;
using TCG.GameSparks;
using TCG.Tests.Screens;
using TCG.Tests.UIFoundation;
using TCG.UI;
using TCG.UI.Social;
using TMPro;
using UnityEngine;
using Xunit;

namespace TCG.Tests.Services
{
    public class GameSparksTests : ServicesTestBase
    {
        [Fact]
        public void Account_DeviceAuthentication_Registration_Login_WrongPasswordRefused()
        {
            var auth = StartSession().GameSparksControllerForever.Authenticator;

            Assert.True(Await<Result>(auth.AuthenticateWithDevice).Success);
            Assert.True(auth.IsAuthenticated);
            // Device authentication alone authenticates the session but does not log in a user.
            Assert.False(auth.IsLoggedIn);

            Assert.True(Register("ann", "secret").Success);
            Assert.True(auth.IsLoggedIn);
            Assert.Equal("ann", auth.CurrentUsername);

            // A refused login also ends the earlier login.
            Assert.Equal(GSError.InvalidUserOrPassword, Login("ann", "wrong").Error);
            Assert.False(auth.IsLoggedIn);
            Assert.True(Login("ann", "secret").Success);
            Assert.True(auth.IsLoggedIn);
            // The serialized authenticator state must not carry the password among its values.
            Assert.DoesNotContain("secret", auth.Serialize().Values);
        }

        [Fact]
        public void CloudSave_PushedFromOneDevice_ConflictsOnAnother_PullReplacesTheLocalSave()
        {
            var root = StartSession();
            Register("ann", "secret");
            root.Player.AddCoins(500);
            long coinsOnFirstDevice = root.Player.Coins;
            root.GameSparksControllerGame.CloudSaveController.SynchronizeCloudSave();
            // Waits up to 10 seconds for the server to receive the push event.
            Assert.True(EngineLoop.RunUntil(() => GameSparksServer.ReceivedEvents.Any(e => e.Key == "CloudSavePushData"), 10f));
            EndSession();

            // The second device: its own data folder, no local knowledge of the first one's saves.
            string secondDevice = Path.Combine(DataDir, "second-device");
            // A separate data folder gives the second session a local save of its own, so its coin
            // count starts different from the first device's.
            Environment.SetEnvironmentVariable("TCG_DATA_DIR", secondDevice);
            EngineLoop.Reset();
            root = StartSession();
            Assert.NotEqual(coinsOnFirstDevice, root.Player.Coins);
            Assert.True(Login("ann", "secret").Success);

            // The game asks the player; "yes" pulls the remote save and restarts the game with it.
            var alerts = SceneKit.Inactive("Alerts");
            var question = ScreenKit.Alert<GenericAlert>(alerts);
            ScreenKit.Alerts(alerts, question);
            BuildRestartScenes();
            root.GameSparksControllerGame.CloudSaveController.SynchronizeCloudSave();
            Assert.True(EngineLoop.RunUntil(() => question.Status == AlertStatus.Shown, 10f));
            Assert.StartsWith("A saved game from", SceneKit.Get<TextMeshProUGUI>(question, "messageText").text);

            // Answering with the first button pulls the remote save and restarts, which produces a
            // new RootController instance.
            question.OnFirstButtonClicked();
            Assert.True(EngineLoop.RunUntil(() => RootController.Instance != null && RootController.Instance != root, 10f));
            // The restarted session's coins must equal the balance pushed from the first device.
            Assert.Equal(coinsOnFirstDevice, RootController.Instance.Player.Coins);
        }

        [Fact]
        public void CloudSave_ASyncWhileOfflineKeepsTheDeviceIndices_SoTheNextOnePushesWithoutAConflict()
        {
            var cloud = StartSession().GameSparksControllerGame.CloudSaveController;
            Register("ann", "secret");
            // Registering alone causes the first push.
            Assert.True(EngineLoop.RunUntil(() => CloudPushes() == 1, 10f));
            cloud.SynchronizeCloudSave();
            Assert.True(EngineLoop.RunUntil(() => CloudPushes() == 2, 10f));

            // With the server offline, this sync cannot push, and one second of engine time lets
            // it fail.
            GameSparksServer.Available = false;
            cloud.SynchronizeCloudSave();
            EngineLoop.Run(1f);
            GameSparksServer.Available = true;

            cloud.SynchronizeCloudSave();
            // A third push arriving shows that the offline attempt left nothing behind that would
            // cause a conflict.
            Assert.True(EngineLoop.RunUntil(() => CloudPushes() == 3, 10f));
        }

        [Fact]
        public void Friends_Leaderboard_Feed()
        {
            var root = StartSession();
            var gs = root.GameSparksControllerForever;
            new GameObject("Tracking").AddComponent<TCG.Track.Tracking>();

            Register("ann", "a");
            var code = Await<FriendsController.InviteCodeResult>(gs.FriendsController.GetInviteCode);
            Assert.True(code.Success);
            var requested = false;
            // Ann requests her first found card, and the callback raises the flag once the request
            // is sent.
            gs.FeedController.NotifyCardRequested(root.Player.FoundCardCollection[0].Name, () => requested = true);
            Assert.True(EngineLoop.RunUntil(() => requested, 10f));
            // Single asserts that exactly one request sits in her cache.
            var request = (TCGFeedController.CardRequestEntry)gs.FeedController.RequestCache.Single();

            root.GameSparksControllerForever.Authenticator.Logout();
            EngineLoop.Step();
            Register("bob", "b");
            // Bob uses Ann's invite code to become her friend.
            var added = Await<FriendsController.AddFriendResult>(cb => gs.FriendsController.AddFriend(code.InviteCode, cb));
            Assert.True(added.Success);

            // Bob wins a campaign battle, so he is the only leaderboard entry, with a primary
            // score of 1.
            root.GameSparksControllerGame.SendCampaignBattleWonEvent(1, 1, root.Player.ActiveBattleDeck);
            var board = Await<LeaderboardsController.LeaderboardResult>(cb => gs.LeaderboardsController.GetLeaderboardData(10, 0, false, false, cb));
            Assert.Equal("bob", board.Leaderboard.Entries.Single().DisplayName);
            Assert.Equal(1, board.Leaderboard.Entries[0].Primary);

            Assert.True(Await<Result>(cb => gs.FeedController.UpdateFriendsFeedCaches(DateTime.UtcNow, 25, cb)).Success);
            var friendsRequest = (TCGFeedController.CardRequestEntry)gs.FeedController.FriendsFeedCache.Single();
            // Bob donates one copy at a time until the requested amount is reached.
            for (int i = 0; i < friendsRequest.AmountNeeded; i++)
            {
                gs.FeedController.NotifyCardDonated(friendsRequest.EntryId, friendsRequest.CardName);
            }

            // Ann's feed view claims the donations into her card and tells her.
            Login("ann", "a");
            // Ann's progress is read before the feed view exists, so the claimed donations can be
            // measured.
            var card = root.Player.GetCardByName(request.CardName);
            int progress = card.Progress;
            var friends = SceneKit.Inactive("Friends");
            var row = ScreenKit.Add<TextMeshProUGUI>(friends, "Row").gameObject;
            var feed = ScreenKit.Build<FeedView>(friends, "Feed");
            // The feed adapter's list is a vertical recycling list that copies the text row.
            SceneKit.Get<FeedAdapter>(feed, "adapter").Set("list", ScreenKit.RecyclingList<VerticalRecyclingList>(feed.gameObject, "List", row));
            var alerts = SceneKit.Inactive("Alerts");
            var fulfilled = ScreenKit.Alert<CardRequestFulfilledAlert>(alerts);
            ScreenKit.Alerts(alerts, fulfilled);
            // The feed becomes active only after the alert controller is registered.
            friends.SetActive(true);

            Assert.True(EngineLoop.RunUntil(() => fulfilled.Status == AlertStatus.Shown, 10f));
            // Claiming adds exactly the requested amount of progress and leaves no unclaimed
            // requests.
            Assert.Equal(progress + request.AmountNeeded, card.Progress);
            Assert.Empty(gs.FeedController.GetUnclaimedRequests());
        }

        [Fact]
        public void Feed_AMalformedDonationIsReportedWithItsPayload()
        {
            StartSession();
            // The single donation entry holds only a UserId.
            var record = new GSData((IDictionary<string, object>)GSJson.From(
                "{\"Id\":\"e1\",\"UserId\":\"u1\",\"TimeCreated\":0,\"EntryData\":{\"CardName\":\"Monk\",\"AmountNeeded\":2," +
                "\"AmountDonated\":1,\"RequestStatus\":\"Open\",\"DonatedData\":[{\"UserId\":\"u2\"}]}}"));

            var error = Assert.Throws<GameSparksControllerBase.InvalidJsonException>(() => new TCGFeedController.CardRequestEntry(record));
            // The exception message must include the donation payload that failed to parse.
            Assert.Contains("\"UserId\":\"u2\"", error.Message);
        }

        [Fact]
        public void ServerBalance_GameSparksPropertiesLandInTheirLayer()
        {
            var root = StartSession();
            int territories = root.CampaignController.Territories.Count;
            // One score entry per territory. For example, three territories give three copies
            // joined by commas.
            var list = string.Join(",", Enumerable.Repeat("{\"PointsArena\":7,\"PointsBoss\":70}", territories).ToArray());
            GameSparksServer.SetProperty("BattlegroundScoreSettings", "{\"List\":[" + list + "]}", 600);
            Register("ann", "a");

            root.GameSparksControllerForever.PropertiesController.Fetch("CampaignScoreProperties");
            // Waits until the fetched values appear as overrides in the "gamesparks" layer.
            Assert.True(EngineLoop.RunUntil(() => root.PropertiesManager.GetOverriddenProperties("gamesparks").Keys.Any(), 10f));
            // The 7 matches PointsArena, not PointsBoss's 70; the default of 0 would show the
            // property never arrived.
            Assert.Equal(7, root.PropertiesManager.GetProperty("campaign_1_1.victoryPoints", 0));
        }
    }
}
