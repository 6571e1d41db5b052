/*
 * Exercises the leaderboard, friends list and feed views against the GameSparks test server.
 * Helper methods register accounts that each record one campaign win, build a leaderboard view
 * with an inactive row prefab, and read back the rows that view shows. The tests check three
 * things. The global and friends boards list the server's entries, with the logged-in player's row
 * selected. A board left while the server is unavailable fetches once it is shown again. Adding a
 * friend by invite code fills the feed, and the invite button writes a share image file.
 */
using System.Linq;
using GameSparks;
using TCG.Controller;
using TCG.GameSparks;
using TCG.Tests.UIFoundation;
using TCG.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TCG.Tests.Screens
{
    public class SocialTests : ScreenTest
    {
        /// <summary>
        /// Registers a new account under the given name and records one campaign win for it, so it
        /// has a leaderboard entry with a score of 1.
        /// </summary>
        private static void SignUpAndWin(RootController root, string name)
        {
            // Logs out any account left from an earlier call and runs a frame to let the logout
            // settle, so the next registration starts a new session.
            var auth = root.GameSparksControllerForever.Authenticator;
            if (auth.IsLoggedIn)
            {
                auth.Logout();
                EngineLoop.Step();
            }
            Assert.True(Await<Result>(cb => auth.Register(name, name, "pw", cb)).Success);
            root.GameSparksControllerGame.SendCampaignBattleWonEvent(1, 1, root.Player.ActiveBattleDeck);
            // These frames let the win event reach the server before the boards fetch.
            EngineLoop.Run(1f);
        }

        /// <summary>
        /// Builds a leaderboard view whose row prefab sits under an inactive Prefabs child, so the
        /// template never shows as a row; the row's deck slot array holds one card presenter.
        /// </summary>
        private static LeaderboardView Board(GameObject parent, bool friendsOnly)
        {
            var prefabs = SceneKit.Child(parent, "Prefabs");
            prefabs.SetActive(false);
            var row = ScreenKit.Build<LeaderboardEntryPresenter>(prefabs, "Row");
            row.Set("deckCards", new[] { ScreenKit.Build<UIBareCardPresenter>(row.gameObject, "Card") });
            return ScreenKit.Build<LeaderboardView>(parent, friendsOnly ? "Friends" : "Global")
                .Set("entryPresenterPrefab", row.gameObject).Set("friendsOnly", friendsOnly);
        }

        /// <summary>
        /// Returns the presenters of the active children of the board's content, which are the rows
        /// it currently shows.
        /// </summary>
        private static LeaderboardEntryPresenter[] Rows(LeaderboardView board)
        {
            var content = SceneKit.Get<Transform>(board, "content");
            return Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i).GetComponent<LeaderboardEntryPresenter>())
                .Where(row => row.gameObject.activeSelf).ToArray();
        }

        [Fact]
        public void TheLeaderboardListsTheServersEntriesWithThePlayersRow()
        {
            var root = ScreenKit.StartSession();
            SignUpAndWin(root, "bob");
            SignUpAndWin(root, "ann");

            var main = SceneKit.Inactive("Main");
            var global = Board(main, false);
            var friendsBoard = Board(main, true);
            main.SetActive(true);
            global.ShowContent(true);
            friendsBoard.ShowContent(true);

            // The global board shows both accounts, and the friends-only board shows a single row.
            Assert.True(EngineLoop.RunUntil(() => Rows(global).Length == 2 && Rows(friendsBoard).Length == 1, 10f));
            var rows = Rows(global);
            // Order is not checked: names and ranks are sorted before they are compared.
            Assert.Equal(new[] { "ann", "bob" }, rows.Select(r => r.PlayerName).OrderBy(n => n));
            // Only the logged-in account, the last one registered, is marked as selected.
            Assert.True(rows.Single(r => r.PlayerName == "ann").Selected);
            Assert.False(rows.Single(r => r.PlayerName == "bob").Selected);
            Assert.All(rows, r => Assert.Equal(1, r.PrimaryScore));
            Assert.Equal(new[] { "1", "2" }, rows.Select(r => r.Rank).OrderBy(r => r));
            AssertNoExceptionLogged();
        }

        [Fact]
        public void ALeaderboardLeftWhileGameSparksIsAwayFetchesWhenShownAgain()
        {
            var root = ScreenKit.StartSession();
            SignUpAndWin(root, "ann");
            // With the server unavailable, the fetch that ShowContent starts can't finish during
            // the second of frames.
            global::GameSparks.Server.GameSparksServer.Available = false;
            var main = SceneKit.Inactive("Main");
            var board = Board(main, false);
            main.SetActive(true);
            board.ShowContent(true);
            EngineLoop.Run(1f);

            // The player leaves the screen while the board still waits for the connection.
            main.SetActive(false);
            global::GameSparks.Server.GameSparksServer.Available = true;
            main.SetActive(true);
            // After the board is deactivated and reactivated with the server back, it must fetch
            // and show the one entry.
            Assert.True(EngineLoop.RunUntil(() => Rows(board).Length == 1, 10f));
            // The list scrolls to the player's row, here the only one.
            EngineLoop.Step();
            // Scrolling to the player's row must leave a real number in the content position.
            Assert.False(float.IsNaN(SceneKit.Get<ScrollRect>(board, "scrollRect").content.position.y));
            AssertNoExceptionLogged();
        }

        [Fact]
        public void AFriendAddedByInviteCodeJoinsTheFriendsListAndFeed_TheInviteButtonSharesTheCodeAsAnImage()
        {
            var root = ScreenKit.StartSession();
            var gs = root.GameSparksControllerForever;
            SignUpAndWin(root, "bob");
            // The first account's invite code, taken while that account is logged in, before the
            // second account registers.
            var code = Await<FriendsController.InviteCodeResult>(gs.FriendsController.GetInviteCode).InviteCode;
            var requested = false;
            // Posts a card request from the first account so its feed has an entry; the test waits
            // for the callback.
            gs.FeedController.NotifyCardRequested(root.Player.FoundCardCollection[0].Name, () => requested = true);
            Assert.True(EngineLoop.RunUntil(() => requested, 10f));
            SignUpAndWin(root, "ann");

            var main = SceneKit.Inactive("Main");
            var prefabs = SceneKit.Child(main, "Prefabs");
            prefabs.SetActive(false);
            // The feed's row prefab is a bare text object, which is all the text check below
            // reads.
            var feedRow = ScreenKit.Add<TextMeshProUGUI>(prefabs, "FeedRow").gameObject;
            var friends = ScreenKit.Add<FriendsView>(main, "Friends");
            var feed = ScreenKit.Build<FeedView>(friends.gameObject, "Feed");
            SceneKit.Get<TCG.UI.Social.FeedAdapter>(feed, "adapter").Set("list", ScreenKit.RecyclingList<VerticalRecyclingList>(feed.gameObject, "List", feedRow));
            var list = Board(friends.gameObject, true);
            // Tab buttons and tab contents pair up by list order: the feed first, the friends
            // board second.
            var tabs = ScreenKit.Build<TCG.UI.TabSystem.TabView>(friends.gameObject, "Tabs")
                .Set("orderedTabButtonViews", new System.Collections.Generic.List<TCG.UI.TabSystem.TabButtonView>
                {
                    ScreenKit.Build<TCG.UI.TabSystem.TabButtonView>(friends.gameObject, "FeedTab"), ScreenKit.Build<TCG.UI.TabSystem.TabButtonView>(friends.gameObject, "ListTab")
                })
                .Set("orderedTabContentViews", new System.Collections.Generic.List<TCG.UI.TabSystem.TabContentView> { feed, list });
            ScreenKit.Wire(friends.Set("feed", feed).Set("list", list).Set("toggleButtons", tabs));
            var alerts = SceneKit.Inactive("Alerts");
            var addFriend = ScreenKit.Alert<ALDEFENAddFriendAlert>(alerts);
            var addButton = ScreenKit.Bind(addFriend, "addButton", addFriend.OnAddClicked);
            ScreenKit.Alerts(alerts, addFriend, ScreenKit.Alert<BusyWaitingAlert>(alerts), ScreenKit.Alert<IXBERO.AlertSystem.GenericAlert>(alerts));
            main.SetActive(true);
            friends.ShowContent(true);
            EngineLoop.Run(1f);

            // Ann types Bob's invite code; the feed then shows his card request.
            friends.OnAddButtonClicked();
            Assert.True(EngineLoop.RunUntil(() => addFriend.isActiveAndEnabled, 5f));
            // Typing is simulated by setting the input's text directly before clicking the bound
            // add button.
            SceneKit.Get<TMP_InputField>(addFriend, "codeInput").text = code;
            ScreenKit.Click(addButton);
            Assert.True(EngineLoop.RunUntil(() => !addFriend.isActiveAndEnabled, 10f));
            Assert.True(addFriend.SuccessfullyAdded);
            // Reaches through the feed adapter's recycling list to the transform its rows are
            // created under.
            var rows = SceneKit.Get<RectTransform>(SceneKit.Get<VerticalRecyclingList>(SceneKit.Get<TCG.UI.Social.FeedAdapter>(feed, "adapter"), "list"), "contentParent");
            // Once the friend's feed arrives, the first row's text starts with the card-request
            // wording.
            Assert.True(EngineLoop.RunUntil(() => rows.childCount > 0 && rows.GetChild(0).GetComponent<TextMeshProUGUI>().text.StartsWith("Asks for"), 10f));

            // The invite code goes out as an image file.
            friends.OnInviteButtonClicked();
            // The share image is written under DataDir with a fixed file name.
            var image = System.IO.Path.Combine(DataDir, "invitecode-share-image.png");
            Assert.True(EngineLoop.RunUntil(() => System.IO.File.Exists(image), 10f));
            // Only the file's first four bytes are compared, against a fixed signature.
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, System.IO.File.ReadAllBytes(image).Take(4));
            // Finally waits until no alert is showing, so the share flow must leave no alert open.
            Assert.True(EngineLoop.RunUntil(() => !IXBERO.AlertSystem.AlertController.Instance.IsAlertShowing(), 10f));
            AssertNoExceptionLogged();
        }
    }
}
