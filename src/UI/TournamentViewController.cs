/*
 * The tournament screen: the current tournament's leagues, the time left, and the battle button.
 * A battle is fought against an online opponent from the multiplayer opponents controller; when
 * none is cached, opponents are fetched first, and without any the player is told to try later;
 * the server enters the player with the first result. When shown, owed end-of-tournament rewards
 * are paid out through TournamentRewardsAlert, and otherwise owed league rewards through the
 * league list. Signing in is required to take part.
 */
using System.Collections.Generic;
using IXBERO.AlertSystem;
using IXBERO.Localization;
using TCG.Controller;
using TCG.GameSparks;
using TCG.Model;
using TCG.Properties;
using TCG.SceneLoading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.UI
{
    public class TournamentViewController : ViewController
    {
        [SerializeField] private LeaguesPresenter leagues;
        [SerializeField] private Button battleButton;
        [SerializeField] private TextMeshProUGUI timeRemainingLabel;
        [SerializeField] private TextMeshProUGUI trophiesLabel;
        [SerializeField] private GameObject pleaseLogInText;

        private bool _searchingOpponent;

        public override ViewType Type
        {
            get { return ViewType.Tournament; }
        }

        private TournamentController Tournaments
        {
            get { return RootController.Instance.GameSparksControllerGame.TournamentController; }
        }

        protected override void OnShowing()
        {
            base.OnShowing();
            Tournaments.TournamentChangedEvent += UpdateContent;
            Tournaments.UnlockedSeenByPlayer = true;
            UpdateContent();
        }

        protected override void OnShown()
        {
            base.OnShown();
            PayOutRewards();
        }

        protected override void OnHiding()
        {
            base.OnHiding();
            Tournaments.TournamentChangedEvent -= UpdateContent;
        }

        /// <summary>
        /// A scene unload destroys the view without hiding it.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            Tournaments.TournamentChangedEvent -= UpdateContent;
        }

        public void OnBattleClicked()
        {
            if (_searchingOpponent)
            {
                return;
            }

            var opponents = RootController.Instance.MultiplayerController;
            if (opponents.HasPlayersAvailable)
            {
                StartBattle(opponents.BattleRandomPlayer());
                return;
            }

            _searchingOpponent = true;
            battleButton.interactable = false;
            opponents.RetrievePlayersFromServer(success =>
            {
                _searchingOpponent = false;
                if (this == null)
                {
                    return;
                }

                UpdateContent();
                StartBattle(success ? opponents.BattleRandomPlayer() : null);
            });
        }

        private void StartBattle(OnlinePlayer opponent)
        {
            if (opponent == null)
            {
                AlertController.Instance.Show<GenericAlert>(alert => alert.LookLikeOkAlert(Localization.Key("tournament_no_opponent")));
                return;
            }

            var player = BattlePlayer.CreatePlayerBattlePlayer(RootController.Instance.Player);
            float health = new PlayerProperties().GetPlayerHealthAtLevel(opponent.Level);
            var opponentPlayer = BattlePlayer.CreateFromDeck(opponent.Deck, health, false);
            RegularLoader.LoadScene("BattleView", new TournamentBattleSceneData(player, opponentPlayer, opponent));
        }

        private void UpdateContent()
        {
            var tournament = Tournaments.CurrentTournament;
            bool loggedIn = RootController.Instance.GameSparksControllerForever.Authenticator.IsLoggedIn;

            pleaseLogInText.SetActive(!loggedIn);
            battleButton.interactable = loggedIn && tournament != null && !_searchingOpponent;

            if (tournament == null)
            {
                leagues.Reset();
                TextLocalizer.SetOriginalText(timeRemainingLabel, Localization.Literal(string.Empty));
                TextLocalizer.SetOriginalText(trophiesLabel, Localization.Integer(0));
                return;
            }

            leagues.SetData(tournament);
            var timeLeft = tournament.EndTimeUtc - System.DateTime.UtcNow;
            if (timeLeft.Ticks < 0)
            {
                timeLeft = System.TimeSpan.Zero;
            }

            TextLocalizer.SetOriginalText(timeRemainingLabel,
                Localization.Literal(string.Format("{0}d {1:D2}:{2:D2}", timeLeft.Days, timeLeft.Hours, timeLeft.Minutes)));
            TextLocalizer.SetOriginalText(trophiesLabel, Localization.Integer(tournament.Trophies));
        }

        /// <summary>
        /// League rewards play out on the league list; the rewards of a finished tournament come
        /// in their alert.
        /// </summary>
        private void PayOutRewards()
        {
            var rewards = Tournaments.RewardsController;
            var tournament = Tournaments.CurrentTournament;
            if (rewards.PendingTournamentRewards.Count > 0)
            {
                var pending = new List<Reward>(rewards.PendingTournamentRewards);
                AlertController.Instance.Show<TournamentRewardsAlert>(alert =>
                    alert.SetData(new KeyValuePair<List<Reward>, int>(pending, 0)));
            }
            else if (tournament != null && rewards.HighestAwardedLeague >= 0 && rewards.HasPendingRewards)
            {
                // With no tournament rewards owed, whatever is pending belongs to the leagues.
                StartCoroutine(leagues.FinishLeague(rewards.HighestAwardedLeague));
            }
        }
    }
}
