using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameSparks;
using GameSparks.Core;
using GameSparks.Server;
using TCG.Controller;
using TCG.GameSparks;
using TCG.Model;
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
            Assert.False(auth.IsLoggedIn);

            Assert.True(Register("ann", "secret").Success);
            Assert.True(auth.IsLoggedIn);
            Assert.Equal("ann", auth.CurrentUsername);

            Assert.Equal(GSError.InvalidUserOrPassword, Login("ann", "wrong").Error);
            Assert.False(auth.IsLoggedIn);
            Assert.True(Login("ann", "secret").Success);
            Assert.True(auth.IsLoggedIn);
        }

        [Fact]
        public void CloudSave_PushedFromOneDevice_ConflictsOnAnother_PullReplacesTheLocalSave()
        {
            var root = StartSession();
            Register("ann", "secret");
            root.Player.AddCoins(500);
            long coinsOnFirstDevice = root.Player.Coins;
            root.GameSparksControllerGame.CloudSaveController.SynchronizeCloudSave();
            Assert.True(EngineLoop.RunUntil(() => GameSparksServer.ReceivedEvents.Any(e => e.Key == "CloudSavePushData"), 10f));
            EndSession();

            // The second device: its own data folder, no local knowledge of the first one's saves.
            string secondDevice = Path.Combine(Path.GetTempPath(), "tcg-device-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("TCG_DATA_DIR", secondDevice);
            EngineLoop.Reset();
            root = StartSession();
            Assert.NotEqual(coinsOnFirstDevice, root.Player.Coins);
            Assert.True(Login("ann", "secret").Success);

            var cloud = root.GameSparksControllerGame.CloudSaveController;
            GameSparksCloudSaveController.ConflictType? conflict = null;
            cloud.FetchCloudSaveMetaData((meta, type) => conflict = type);
            Assert.True(EngineLoop.RunUntil(() => conflict.HasValue, 10f));
            Assert.Equal(GameSparksCloudSaveController.ConflictType.Conflict, conflict.Value);

            // The player's "yes": the remote save replaces the local one on restart.
            cloud.OverwriteLocalWithRemote();
            Assert.True(EngineLoop.RunUntil(() => TCGGameSparksCloudSaveController.HasCloudStorageOverride, 10f));
            var pulled = TCGGameSparksCloudSaveController.ConsumeCloudStorageOverride();
            RootController.Delete();
            RootController.Create(BundledProperties, pulled);
            Assert.Equal(coinsOnFirstDevice, RootController.Instance.Player.Coins);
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
            gs.FeedController.NotifyCardRequested(root.Player.FoundCardCollection[0].Name, () => requested = true);
            Assert.True(EngineLoop.RunUntil(() => requested, 10f));
            var request = (TCGFeedController.CardRequestEntry)gs.FeedController.RequestCache.Single();

            root.GameSparksControllerForever.Authenticator.Logout();
            EngineLoop.Step();
            Register("bob", "b");
            var added = Await<FriendsController.AddFriendResult>(cb => gs.FriendsController.AddFriend(code.InviteCode, cb));
            Assert.True(added.Success);

            root.GameSparksControllerGame.SendCampaignBattleWonEvent(1, 1, root.Player.ActiveBattleDeck);
            var board = Await<LeaderboardsController.LeaderboardResult>(cb => gs.LeaderboardsController.GetLeaderboardData(10, 0, false, false, cb));
            Assert.Equal("bob", board.Leaderboard.Entries.Single().DisplayName);
            Assert.Equal(1, board.Leaderboard.Entries[0].Primary);

            Assert.True(Await<Result>(cb => gs.FeedController.UpdateFriendsFeedCaches(DateTime.UtcNow, 25, cb)).Success);
            var friendsRequest = (TCGFeedController.CardRequestEntry)gs.FeedController.FriendsFeedCache.Single();
            for (int i = 0; i < friendsRequest.AmountNeeded; i++)
            {
                gs.FeedController.NotifyCardDonated(friendsRequest.EntryId, friendsRequest.CardName);
            }

            Login("ann", "a");
            Assert.True(Await<Result>(cb => gs.FeedController.UpdateFriendsFeedCaches(DateTime.UtcNow, 25, cb)).Success);
            var unclaimed = gs.FeedController.GetUnclaimedRequests();
            Assert.Equal(new List<string> { request.EntryId }, unclaimed);
            var card = root.Player.GetCardByName(request.CardName);
            int progress = card.Progress;
            Assert.True(Await<Result>(cb => gs.FeedController.NotifyCardRequestsClaimed(unclaimed, cb)).Success);
            card.AddProgress(((TCGFeedController.CardRequestEntry)gs.FeedController.RequestCache.Single()).AmountDonated);
            Assert.Equal(progress + request.AmountNeeded, card.Progress);
        }

        [Fact]
        public void ServerBalance_GameSparksPropertiesLandInTheirLayer()
        {
            var root = StartSession();
            int territories = root.CampaignController.Territories.Count;
            var list = string.Join(",", Enumerable.Repeat("{\"PointsArena\":7,\"PointsBoss\":70}", territories).ToArray());
            GameSparksServer.SetProperty("BattlegroundScoreSettings", "{\"List\":[" + list + "]}", 600);
            Register("ann", "a");

            root.GameSparksControllerForever.PropertiesController.Fetch("CampaignScoreProperties");
            Assert.True(EngineLoop.RunUntil(() => root.PropertiesManager.GetOverriddenProperties("gamesparks").Keys.Any(), 10f));
            Assert.Equal(7, root.PropertiesManager.GetProperty("campaign_1_1.victoryPoints", 0));
        }
    }
}
