/*
 * Exercises the tournament screen against the local server. SignedUpPlayer starts a session past
 * the tutorials, loads the user props and registers; ShowTournamentView builds a Views root with
 * the tournament view, its league list and prefabs, then shows it through navigation. The first
 * test uploads one player's stats, starts a second player on a separate data folder that shares
 * the server folder, fights the served opponent, and checks trophies, rewards, the server's copy
 * and the return to the main scene. The second test ends the tournament and checks that its
 * rewards arrive once, alongside a fresh tournament.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameSparks;
using GameSparks.Server;
using TCG.Controller;
using TCG.EndOfBattle;
using TCG.Model;
using TCG.SceneLoading;
using TCG.Tests.Battle;
using TCG.Tests.Tutorial;
using TCG.Tests.UIFoundation;
using TCG.UI;
using TCG.Webservice;
using TMPro;
using Tweening;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TCG.Tests.Screens
{
    public class TournamentTests : ScreenTest
    {
        /// <summary>
        /// Environment variables are process-wide, so the server folder a test set is cleared
        /// before the base teardown and cannot reach later tests.
        /// </summary>
        public override void Dispose()
        {
            Environment.SetEnvironmentVariable("TCG_SERVER_DIR", null);
            base.Dispose();
        }

        /// <summary>
        /// A player who has finished the tutorials, known to the web API and signed up.
        /// </summary>
        private static RootController SignedUpPlayer(string name)
        {
            var root = ScreenKit.StartSessionAfterTutorials();
            // The user props download is awaited to completion before registering; the returned
            // dictionary is not used.
            Await<Dictionary<string, string>>(cb => WebClient.Instance.DownloadUserProps((result, props) => cb(props)));
            var auth = root.GameSparksControllerForever.Authenticator;
            // The name serves as both user name and display name, with a fixed password; a failed
            // registration fails the test here.
            Assert.True(Await<Result>(cb => auth.Register(name, name, "pw", cb)).Success);
            return root;
        }

        /// <summary>
        /// The main scene's navigation, showing the tournament view with its league list.
        /// </summary>
        private static TournamentViewController ShowTournamentView()
        {
            var views = SceneKit.Inactive("Views");
            var view = ScreenKit.Build<TournamentViewController>(views, "Tournament");
            var prefabs = SceneKit.Child(views, "Prefabs");
            // Unity runs no Awake or Update on objects under an inactive parent, so the templates
            // built below stay dormant.
            prefabs.SetActive(false);
            var pack = ScreenKit.Build<CardPackRewardPromisePresenter>(prefabs, "Pack");
            pack.Set("cardPackMoveTrack", ScreenKit.Build<TransformToTargetTweenerTrack>(pack.gameObject, "Move"));
            var scroller = ScreenKit.ScrollView(views, "Leagues");
            var list = scroller.GetComponent<ScrollRect>().content;
            list.sizeDelta = new Vector2(100f, 400f);
            ScreenKit.Build<ProfileBarPresenter>(views, "ProfileBar");
            var icons = ScriptableObject.CreateInstance<SpriteArray>();
            icons.sprites = new[] { Resources.Load<Sprite>("League") };
            // The leagues presenter gets the scroller, the list it fills and a league prefab
            // carrying one icon, no inset images, the pack reward prefab and a diamond flight
            // track.
            SceneKit.Get<LeaguesPresenter>(view, "leagues").Set("scroller", scroller).Set("leagueList", list)
                .Set("leaguePrefab", ScreenKit.Build<LeaguePresenter>(prefabs, "League")
                .Set("insetImages", new Image[0]).Set("leagueIcons", icons).Set("cardPackRewardPrefab", pack)
                .Set("flyingDiamondTrack", ScreenKit.Build<TransformToTargetTweenerTrack>(prefabs, "DiamondFly")));
            var navigation = ScreenKit.Navigation(views, view);
            views.SetActive(true);
            // One engine step lets the built objects start before navigation is asked to show the
            // tournament.
            EngineLoop.Step();
            navigation.Show(ViewController.ViewType.Tournament);
            return view;
        }

        [Fact]
        public void TheBattleButtonFightsAServedOpponentAndTheWinsTrophiesAreShownAndKept()
        {
            // Zed plays on another phone that shares the servers, and uploads the stats.
            Environment.SetEnvironmentVariable("TCG_SERVER_DIR", Path.Combine(DataDir, "server"));
            // The first player registers and sends game stats into the shared server folder; the
            // last assertion of the test checks this player's name as the served opponent.
            SignedUpPlayer("Zed");
            PlayerDataServerCallHandler.SendGameStats();
            EngineLoop.Run(1f);
            // Deleting the root and resetting the engine end the first session; pointing
            // TCG_DATA_DIR at a new folder and starting a new storage session give the second
            // player its own local save while the server folder stays shared.
            RootController.Delete();
            EngineLoop.Reset();
            Environment.SetEnvironmentVariable("TCG_DATA_DIR", Path.Combine(DataDir, "ann"));
            IXBERO.Storage.Storage.NewSession();

            var root = SignedUpPlayer("Ann");
            // Seeding Unity's random generator makes the battle's random choices repeat from run
            // to run.
            UnityEngine.Random.InitState(3);
            PlayerCard.LevelupCards(root.Player.FoundCardCollection, 4);
            var tournaments = root.GameSparksControllerGame.TournamentController;
            // Registering brings the server's tournament.
            Assert.True(EngineLoop.RunUntil(() => tournaments.CurrentTournament != null, 5f));

            var view = ShowTournamentView();
            var battleButton = ScreenKit.Bind(view, "battleButton", view.OnBattleClicked);
            var leagues = SceneKit.Get<RectTransform>(SceneKit.Get<LeaguesPresenter>(view, "leagues"), "leagueList");
            // One row is expected per league of the current tournament.
            Assert.Equal(tournaments.CurrentTournament.Leagues.Count, leagues.childCount);
            Assert.True(battleButton.interactable);

            TutorialScenes.LoadingScreens();
            BattleScene<BattleControllerTournament> battle = null;
            // The callback captures the battle scene once it loads; until then it stays null,
            // hence the null check in the wait below.
            TutorialScenes.BattleView<BattleControllerTournament>(scene => battle = scene);
            ScreenKit.Click(battleButton);
            Assert.True(EngineLoop.RunUntil(() => battle != null && battle.Controller.IsStarted, 20f));
            // Each frame tries to play an affordable card until the battle ends; the limit is the
            // battle's own duration plus one second.
            Assert.True(EngineLoop.RunUntil(() =>
            {
                battle.PlayAffordableCard();
                return battle.Controller.IsEnded;
            }, battle.Controller.BattleDurationInSeconds + 1f));
            Assert.True(battle.RunToResult(10f));

            // The win adds the opponent's delta, shown on the end screen; the first league above
            // the start owes its rewards.
            Assert.Equal(30, tournaments.CurrentTournament.Trophies);
            // The end screen shows the total and then the gain in brackets: 30 won from 0 gives
            // "30 (+30)".
            Assert.Equal("30 (+30)", battle.EndOfBattle.transform.Find("Trophies").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal(1, tournaments.RewardsController.HighestAwardedLeague);
            Assert.True(tournaments.RewardsController.HasPendingRewards);

            // The server kept them.
            var fetched = tournaments.CurrentTournament;
            // A fresh fetch replaces the current tournament object; waiting for a different
            // reference makes sure the 30 below was read back from the server.
            tournaments.FetchTournament();
            Assert.True(EngineLoop.RunUntil(() => tournaments.CurrentTournament != fetched, 5f));
            Assert.Equal(30, tournaments.CurrentTournament.Trophies);

            // Going on returns to the tournament view.
            ISceneData main = null;
            TutorialScenes.MainView(data => main = data);
            ((RegularEndOfBattlePresenter)battle.EndOfBattle).OnContinueButtonClicked();
            Assert.True(EngineLoop.RunUntil(() => main != null, 10f));
            // TargetView says where the main scene opens; the opponent's name shows the battle was
            // against the player whose stats were uploaded first.
            Assert.Equal(ViewController.ViewType.Tournament, ((EndOfBattleSceneData)main).TargetView);
            Assert.Equal("Zed", ((EndOfBattleSceneData)main).BattleResult.OnlineOpponent.Name);
            AssertNoExceptionLogged();
        }

        [Fact]
        public void AfterTheTournamentsEndTheNextFetchBringsItsRewardsOnceAndANewTournament()
        {
            var root = SignedUpPlayer("Ann");
            var tournaments = root.GameSparksControllerGame.TournamentController;
            Assert.True(EngineLoop.RunUntil(() => tournaments.CurrentTournament != null, 5f));
            var ended = tournaments.CurrentTournament;
            // A result puts the player in the second league; then the view's scene goes away.
            tournaments.ApplyBattleResult(new TCG.Battle.BattleResult { TrophiesAfter = 60 });
            long diamonds = root.Player.Diamonds;
            var view = ShowTournamentView();
            // Showing the view pays the league's rewards.
            Assert.True(EngineLoop.RunUntil(() => !tournaments.RewardsController.HasPendingRewards, 10f));
            // The league's payout is expected to be exactly 10 diamonds.
            Assert.Equal(diamonds + 10, root.Player.Diamonds);
            // The view's parent is the Views root, so the whole built scene goes; Unity carries
            // out Destroy at the end of the frame, hence the step that follows.
            UnityEngine.Object.Destroy(view.transform.parent.gameObject);
            EngineLoop.Step();

            var errors = new List<string>();
            // Only errors logged while the next tournament is fetched are collected, since the
            // handler is removed right after that wait.
            Application.LogCallback onLog = (message, stackTrace, type) =>
            {
                if (type == LogType.Error)
                {
                    errors.Add(message);
                }
            };
            Application.logMessageReceived += onLog;
            // Setting the server's tournament end to now makes the following fetch find the
            // current tournament over.
            GameSparksServer.SetTournamentEnd(DateTime.UtcNow);
            tournaments.FetchTournament();
            // Ids are compared because a different tournament is what the fetch must bring.
            Assert.True(EngineLoop.RunUntil(() => tournaments.CurrentTournament.Id != ended.Id, 5f));
            Application.logMessageReceived -= onLog;
            // The gone view no longer follows the tournament.
            Assert.Empty(errors);
            // The new tournament starts unentered, with no trophies and an end time still ahead.
            Assert.False(tournaments.CurrentTournament.Entered);
            Assert.Equal(0, tournaments.CurrentTournament.Trophies);
            Assert.True(tournaments.CurrentTournament.EndTimeUtc > DateTime.UtcNow);
            var rewards = tournaments.RewardsController.PendingTournamentRewards;
            // The ended tournament's rewards total 300 coins and 10 diamonds.
            Assert.Equal(300, rewards.TotalCoinReward());
            Assert.Equal(10, rewards.TotalDiamondReward());

            // They come once.
            var fetched = tournaments.CurrentTournament;
            tournaments.FetchTournament();
            Assert.True(EngineLoop.RunUntil(() => tournaments.CurrentTournament != fetched, 5f));
            // The collection read before the second fetch still holds two entries, so fetching
            // again added no rewards to it.
            Assert.Equal(2, rewards.Count);
            AssertNoExceptionLogged();
        }
    }
}
