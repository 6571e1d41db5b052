/*
 * Runs the game's GameSparks paths against the local server across restarts. Restart saves
 * everything, clears the engine and the root, switches the data folder and resets the server
 * before starting again; StartThroughBoot restarts through the boot scene and returns Main's
 * single question alert; FeedRows builds a friends screen with a recycling feed list. The tests
 * cover a kept session, the cloud save conflict prompt between two data folders on one server,
 * server-sent score properties, refused registrations, leaderboard paging with the friends feed,
 * and a card donation between two players.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GameSparks;
using GameSparks.Server;
using IXBERO.AlertSystem;
using TCG.CardPacks;
using TCG.Controller;
using TCG.GameSparks;
using TCG.Model;
using TCG.Tests.Screens;
using TCG.Tests.Tutorial;
using TCG.Tests.UIFoundation;
using TCG.UI;
using TCG.UI.Social;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TCG.Tests.Services
{
    public class GameSparksServerTests : ServicesTestBase
    {
        /// <summary>A new start of the app on the phone whose data folder is given: the game saves and goes, the
        /// engine and the GameSparks stand-ins start again from what they keep.</summary>
        private static RootController Restart(string dataDir, Func<RootController> start = null)
        {
            // As on a phone, the app's objects go before its RootController.
            RootController.Instance.SaveAll();
            // Saving runs first, while RootController.Instance still exists; the engine loop and
            // the root are cleared only after it.
            EngineLoop.Reset();
            RootController.Delete();
            // The data folder switches before the server reset and the new start, so the new
            // session reads its save from the given folder.
            Environment.SetEnvironmentVariable("TCG_DATA_DIR", dataDir);
            GameSparksServer.Reset();
            // Without a start function a plain ScreenKit session is started.
            return (start ?? ScreenKit.StartSession)();
        }

        /// <summary>The friends' feed as the friends screen holds it, its rows with their donate button.</summary>
        private static Transform FeedRows(out GameObject friends)
        {
            friends = SceneKit.Inactive("Friends");
            var prefabs = SceneKit.Child(friends, "Prefabs");
            prefabs.SetActive(false);
            // The row template is a text object with a Donate button, kept under the inactive
            // prefabs parent.
            var row = ScreenKit.Add<TextMeshProUGUI>(prefabs, "Row").gameObject;
            ScreenKit.Button(row, "Donate");
            var feed = ScreenKit.Build<FeedView>(friends, "Feed");
            var list = ScreenKit.RecyclingList<VerticalRecyclingList>(feed.gameObject, "List", row);
            SceneKit.Get<FeedAdapter>(feed, "adapter").Set("list", list);
            // Rows are added under the list's contentParent, which is why that transform is
            // returned.
            return SceneKit.Get<RectTransform>(list, "contentParent");
        }

        [Fact]
        public void ASecondStartFindsTheServerStateAndTheSession()
        {
            var root = StartSession();
            Register("ann", "secret");
            string userId = root.GameSparksControllerForever.Authenticator.UserId;
            // One campaign win is sent; running a second lets it reach the server before the
            // restart.
            root.GameSparksControllerGame.SendCampaignBattleWonEvent(1, 1, root.Player.ActiveBattleDeck);
            EngineLoop.Run(1f);

            // Restarting on the same data folder tests what the session and the server keep.
            root = Restart(DataDir);
            var gs = root.GameSparksControllerForever;
            Assert.True(gs.Authenticator.IsLoggedIn);
            Assert.Equal(userId, gs.Authenticator.UserId);
            // The kept session is announced, so the start fetches what the game fetches at a login.
            Assert.True(EngineLoop.RunUntil(() => GameSparksServer.ReceivedEvents.Exists(e => e.Key == "GetTournament"), 5f));
            var board = Await<LeaderboardsController.LeaderboardResult>(cb => gs.LeaderboardsController.GetLeaderboardData(10, 0, false, false, cb));
            Assert.Equal(userId, board.Leaderboard.Entries.Single().UserId);
            // The player is the board's only entry, with 1 as its primary value after the single
            // win.
            Assert.Equal(1, board.Leaderboard.Entries[0].Primary);
        }

        /// <summary>A new start of the app through the boot object as host/ builds it, on the phone whose data folder
        /// is given; only the Main scene that the boot goes on to holds the alerts. Returns Main's question alert.</summary>
        private static GenericAlert StartThroughBoot(string dataDir)
        {
            // The loading screens and the Main view builder are registered before the boot runs,
            // so the scenes the boot loads can be built; the Main callback ignores its data.
            Restart(dataDir, () =>
            {
                TutorialScenes.LoadingScreens();
                TutorialScenes.MainView(data => { }, typeof(CampaignViewController));
                TutorialTest.WaitForLoad(() => TutorialScenes.Boot(BundledProperties));
                return RootController.Instance;
            });
            // The alerts list is read through SceneKit from the alert controller's alerts field;
            // Single fails unless exactly one GenericAlert is registered.
            return SceneKit.Get<List<Alert>>(AlertController.Instance, "alerts").OfType<GenericAlert>().Single();
        }

        [Fact]
        public void AnOlderPhoneGetsTheConflictPromptAtItsStart_TheNewerCloudSaveStays()
        {
            // Two phones, one server.
            Environment.SetEnvironmentVariable("TCG_SERVER_DIR", Path.Combine(DataDir, "server"));
            string phoneA = DataDir, phoneB = Path.Combine(DataDir, "phone-b");
            ScreenKit.StartSessionAfterTutorials();
            Register("ann", "secret");
            // Registering on phone A leads to one cloud push.
            Assert.True(EngineLoop.RunUntil(() => CloudPushes() == 1, 10f));

            // Phone B keeps its own save over the cloud's, and saves again later.
            var root = Restart(phoneB, () => ScreenKit.StartSessionAfterTutorials());
            Assert.True(Login("ann", "secret").Success);
            root.Player.AddCoins(500);
            long coinsOnB = root.Player.Coins;
            root.GameSparksControllerGame.CloudSaveController.OverwriteRemoteWithLocal();
            root.GameSparksControllerGame.CloudSaveController.SynchronizeCloudSave();
            Assert.True(EngineLoop.RunUntil(() => CloudPushes() == 2, 10f));

            // Phone A starts again: the sync at its start finds no alerts, the first sync with Main's alerts up asks,
            // and nothing is pushed before the answer, however long it takes. "Keep mine" pushes.
            var question = StartThroughBoot(phoneA);
            Assert.True(EngineLoop.RunUntil(() => question.Status == AlertStatus.Shown, 70f));
            EngineLoop.Run(70f);
            // The count reads 0 after the restart although two pushes came before it, so it counts
            // only pushes since the last start; here it shows nothing was pushed while the prompt
            // waited 70 more seconds.
            Assert.Equal(0, CloudPushes());
            // The second button keeps phone A's save, which is then pushed.
            question.OnSecondButtonClicked();
            Assert.True(EngineLoop.RunUntil(() => CloudPushes() == 1, 10f));
            // Phone A's coins are noted to check that phone B later pulls this save.
            long coinsOnA = RootController.Instance.Player.Coins;

            // Phone B, now the older one, is asked at its start too; "keep the cloud's" pulls phone A's save.
            question = StartThroughBoot(phoneB);
            BuildRestartScenes();
            Assert.True(EngineLoop.RunUntil(() => question.Status == AlertStatus.Shown, 70f));
            Assert.Equal(0, CloudPushes());
            // Before the answer phone B still holds its own coins.
            Assert.Equal(coinsOnB, RootController.Instance.Player.Coins);
            // The first button takes the cloud's save; the wait checks Instance for null before
            // reading coins and ends when they equal phone A's.
            question.OnFirstButtonClicked();
            Assert.True(EngineLoop.RunUntil(() => RootController.Instance != null && RootController.Instance.Player.Coins == coinsOnA, 10f));
        }

        [Fact]
        public void TheServerHoldsTheBattlegroundScoreSettings_AgreeingWithTheBundledCampaign()
        {
            var root = StartSession();
            var errors = new List<string>();
            Application.LogCallback onLog = (message, trace, type) =>
            {
                if (type == LogType.Error) errors.Add(message);
            };
            // The handler records errors only while the device login runs and the gamesparks
            // override layer fills.
            Application.logMessageReceived += onLog;
            Assert.True(Await<Result>(root.GameSparksControllerForever.Authenticator.AuthenticateWithDevice).Success);
            var layer = root.PropertiesManager.GetOverriddenProperties("gamesparks");
            // The layer counts as arrived once it holds any key.
            bool arrived = EngineLoop.RunUntil(() => layer.Keys.Any(), 10f);
            Application.logMessageReceived -= onLog;

            Assert.True(arrived);
            Assert.Empty(errors);
            // One key is expected per checkpoint across all territories.
            Assert.Equal(root.CampaignController.Territories.Sum(t => t.Checkpoints.Count), layer.Keys.Count());
            // The defaults differ, -1 for the main properties and -2 for the layer, so a key
            // missing on either side can never compare equal.
            Assert.All(layer.Keys, key => Assert.Equal(root.PropertiesManager.MainProperties.GetProperty(key, -1), layer.GetProperty(key, -2)));
        }

        [Fact]
        public void ARegistrationWithoutUserNameOrPasswordIsRefused_TheAlertShowsIt_TheDeviceUserStays()
        {
            var auth = StartSession().GameSparksControllerForever.Authenticator;
            Assert.True(Await<Result>(auth.AuthenticateWithDevice).Success);
            var alerts = SceneKit.Inactive("Alerts");
            var login = ScreenKit.Alert<ALDEFENLoginAlert>(alerts);
            ScreenKit.Alerts(alerts, login).Show<ALDEFENLoginAlert>();
            Assert.True(EngineLoop.RunUntil(() => login.Status == AlertStatus.Shown, 5f));
            var error = SceneKit.Get<TextMeshProUGUI>(login, "errorLabel");

            // Two attempts: an empty user name with a password, then a user name with an empty
            // password.
            foreach (var userAndPassword in new[] { new[] { "", "secret" }, new[] { "ann", "" } })
            {
                // Hiding the error label first makes the wait below see this attempt's error, not
                // the previous one.
                error.gameObject.SetActive(false);
                SceneKit.Get<TMP_InputField>(login, "userNameInput").text = userAndPassword[0];
                SceneKit.Get<TMP_InputField>(login, "passwordInput").text = userAndPassword[1];
                login.OnRegisterClicked();
                Assert.True(EngineLoop.RunUntil(() => error.gameObject.activeSelf, 5f));
                Assert.Equal(AlertStatus.Shown, login.Status);
                // The refused registration leaves the device login in place, still authenticated
                // under the device user id.
                Assert.True(auth.IsAuthenticated);
                Assert.Equal(auth.DeviceUserId, auth.UserId);
            }
        }

        [Fact]
        public void AroundMeAnswersThePlayersRows_EachBoardApart_TheFeedHonoursBeforeAndCount()
        {
            var root = StartSession();
            var gs = root.GameSparksControllerForever;
            Register("ann", "pw");
            // The invite code belongs to the first registered player, whose three upgrades, levels
            // 2 to 4, fill that player's feed.
            var code = Await<FriendsController.InviteCodeResult>(gs.FriendsController.GetInviteCode).InviteCode;
            for (int level = 2; level <= 4; level++)
            {
                gs.FeedController.NotifyCardUpgraded("Squire", level);
            }
            // Five players by their wins; the last, with 2, ranks 4th.
            foreach (int wins in new[] { 5, 4, 3, 1, 2 })
            {
                // Each registration becomes the current player and sends its wins; the last, with
                // 2 wins, sits below 5, 4 and 3 and above 1.
                Register("p" + wins, "pw");
                for (int i = 0; i < wins; i++)
                {
                    root.GameSparksControllerGame.SendCampaignBattleWonEvent(1, 1, root.Player.ActiveBattleDeck);
                }
            }

            // Three rows around the player at rank 4 give ranks 3, 4 and 5.
            var aroundMe = Await<LeaderboardsController.LeaderboardResult>(cb => gs.LeaderboardsController.GetLeaderboardData(3, 0, true, false, cb));
            Assert.Equal(new long[] { 3, 4, 5 }, aroundMe.Leaderboard.Entries.Select(e => e.Rank));
            // The non-public overload takes a board code and is reached by reflection; a board
            // named OtherLB holds none of the wins sent above.
            var boardByCode = typeof(LeaderboardsController).GetMethod("GetLeaderboardData", BindingFlags.Instance | BindingFlags.NonPublic);
            var otherBoard = Await<LeaderboardsController.LeaderboardResult>(cb => boardByCode.Invoke(gs.LeaderboardsController, new object[] { "OtherLB", 10, 0, false, false, cb }));
            Assert.Empty(otherBoard.Leaderboard.Entries);

            // The current player adds the first player through the invite code, so that player's
            // upgrades appear in the friends feed.
            Assert.True(Await<FriendsController.AddFriendResult>(cb => gs.FriendsController.AddFriend(code, cb)).Success);
            // Capped at 2, the feed before now holds the two newest upgrades, levels 4 then 3,
            // newest first.
            Assert.True(Await<Result>(cb => gs.FeedController.UpdateFriendsFeedCaches(DateTime.UtcNow, 2, cb)).Success);
            Assert.Equal(new long[] { 4, 3 }, gs.FeedController.FriendsFeedCache.Select(e => ((TCGFeedController.CardUpgradeEntry)e).CardLevel));
            // All entries were made during the test, so none is older than an hour and the feed
            // comes back empty despite room for 25.
            Assert.True(Await<Result>(cb => gs.FeedController.UpdateFriendsFeedCaches(DateTime.UtcNow.AddHours(-1), 25, cb)).Success);
            Assert.Empty(gs.FeedController.FriendsFeedCache);
        }

        [Fact]
        public void AFoundCardAndAnUpgradeReachTheFriendsFeed()
        {
            var root = ScreenKit.StartSession();
            var gs = root.GameSparksControllerForever;
            Register("ann", "pw");
            var code = Await<FriendsController.InviteCodeResult>(gs.FriendsController.GetInviteCode).InviteCode;
            // A pack with a single Dragon found in a tournament is opened at once; the Squire is
            // added and levelled up to level 2.
            root.CardPackController.OpenPackImmediately(CardPackRootController.CreateSingleCardCardPack("Dragon", 1, 0, CardFoundSource.Tournament));
            root.Player.AddCard("Squire", 1, CardFoundSource.Campaign).LevelUp();
            // Running a second lets both feed notices reach the server.
            EngineLoop.Run(1f);

            Register("bob", "pw");
            Assert.True(Await<FriendsController.AddFriendResult>(cb => gs.FriendsController.AddFriend(code, cb)).Success);
            Assert.True(Await<Result>(cb => gs.FeedController.UpdateFriendsFeedCaches(DateTime.UtcNow, 25, cb)).Success);
            var feed = gs.FeedController.FriendsFeedCache;
            // Newest first: the upgrade, made after the find, leads.
            Assert.Equal(new[] { "Upgraded Squire to level 2.", "Found Dragon." }, feed.Select(e => FeedAdapter.Describe(e).Translate()));
            // The find keeps the pack's found source as a translation key.
            Assert.Equal("card_found_source.tournament", ((TCGFeedController.CardUnlockEntry)feed[1]).FoundInKey);
        }

        [Fact]
        public void CarlDonatesToBobsRequestFromTheFeed_BobReceivesTheCopy()
        {
            Environment.SetEnvironmentVariable("TCG_SERVER_DIR", Path.Combine(DataDir, "server"));
            string bobsPhone = DataDir, carlsPhone = Path.Combine(DataDir, "carl");
            // Bob asks his friends for one copy of his Squire.
            RootController.Create(BundledProperties.Replace("cardRequest.maxRequestCommon = 10", "cardRequest.maxRequestCommon = 1"));
            new GameObject("Tracking").AddComponent<TCG.Track.Tracking>();
            var gs = RootController.Instance.GameSparksControllerForever;
            Register("bob", "pw");
            var code = Await<FriendsController.InviteCodeResult>(gs.FriendsController.GetInviteCode).InviteCode;
            bool requested = false;
            // The callback sets the flag, so the wait ends once the request has gone through.
            gs.FeedController.NotifyCardRequested("Squire", () => requested = true);
            Assert.True(EngineLoop.RunUntil(() => requested, 10f));

            // Carl, with two Squires, donates one from his feed.
            var root = Restart(carlsPhone);
            gs = root.GameSparksControllerForever;
            Register("carl", "pw");
            Assert.True(Await<FriendsController.AddFriendResult>(cb => gs.FriendsController.AddFriend(code, cb)).Success);
            // The donor adds a Squire to have a copy to give.
            var squire = root.Player.AddCard("Squire", 1, CardFoundSource.Campaign);
            GameObject friends;
            var rows = FeedRows(out friends);
            friends.SetActive(true);
            // The wait needs the first feed row and its donate button, since rows fill in after
            // the feed loads.
            Assert.True(EngineLoop.RunUntil(() => rows.childCount > 0 && rows.GetChild(0).GetComponentInChildren<Button>() != null, 10f));
            ScreenKit.Click(rows.GetChild(0).GetComponentInChildren<Button>());
            Assert.Equal(1, squire.Progress);
            Assert.Contains(GameSparksServer.ReceivedEvents, e => e.Key == "CardDonated");
            // Once donated, the row's donate button is hidden and not offered again.
            Assert.False(rows.GetChild(0).GetComponentInChildren<Button>(true).gameObject.activeSelf);

            // Bob's feed claims the donation into his Squire at his next start.
            root = Restart(bobsPhone);
            squire = root.Player.GetCardByName("Squire");
            FeedRows(out friends);
            var alerts = SceneKit.Inactive("Alerts");
            var fulfilled = ScreenKit.Alert<CardRequestFulfilledAlert>(alerts);
            ScreenKit.Alerts(alerts, fulfilled);
            friends.SetActive(true);
            Assert.True(EngineLoop.RunUntil(() => fulfilled.Status == AlertStatus.Shown, 10f));
            // Once the alert shows, the requester's Squire progress reads 2.
            Assert.Equal(2, squire.Progress);
        }
    }
}
