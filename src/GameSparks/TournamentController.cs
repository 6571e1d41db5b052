/*
 * Follows the current tournament: fetches it from the server whenever the player logs in,
 * registers or GameSparks authenticates, and keeps the last one seen. A tournament battle's result
 * sets the player's trophies and is sent to the server. Reaching a higher league owes its
 * rewards; rewards the server sends for a finished tournament ("TournamentRewards", shaped like a
 * league) are owed as well. Both are kept by the rewards controller until collected.
 */
using System;
using System.Collections.Generic;
using GameSparks;
using GameSparks.Api.Requests;
using GameSparks.Core;
using TCG.Battle;
using TCG.Controller;
using TCG.Properties;
using TCG.Utilities;

namespace TCG.GameSparks
{
    public class TournamentController : GameSparksControllerBase, IController
    {
        private const string CurrentTournamentKey = "CurrentTournament";
        private const string RewardsControllerKey = "RewardsController";
        private const string UnlockedSeenByPlayerKey = "UnlockedSeenByPlayer";
        private const string TournamentJsonKey = "Tournament";
        private const string TournamentRewardsJsonKey = "TournamentRewards";

        /// <summary>
        /// Fires when the first tournament arrives or a fetched one has a different id. A refetch
        /// of the same tournament replaces CurrentTournament without firing it.
        /// </summary>
        public event Action TournamentChangedEvent;
        public event Action TournamentSeenByPlayerChanged;

        private readonly GameSparksAuthenticator _authenticator;
        /// <summary>
        /// Persisted under UnlockedSeenByPlayerKey, and changed only through the property, so
        /// listeners hear of every change.
        /// </summary>
        private bool _unlockedSeenByPlayer;
        /// <summary>
        /// Set by Delete; fetch and battle responses that arrive after it are ignored.
        /// </summary>
        private bool _destroyed;

        public TournamentController(GameSparksAuthenticator authenticator, Dictionary<string, object> storage)
        {
            _authenticator = authenticator;
            // A tournament is restored only when one was saved. Otherwise CurrentTournament stays
            // null until the first successful fetch.
            var tournamentStorage = StorageHelpers.DictionaryField.Get<Dictionary<string, object>>(storage, null, CurrentTournamentKey);
            if (tournamentStorage != null)
            {
                CurrentTournament = new Tournament();
                CurrentTournament.Deserialize(tournamentStorage);
            }
            // GetOrCreate gives the rewards controller storage even on a first start, and
            // Serialize writes its state back under the same key.
            RewardsController = new TournamentRewardsController(StorageHelpers.SubDictionary.GetOrCreate(storage, RewardsControllerKey));
            _unlockedSeenByPlayer = StorageHelpers.DictionaryField.Get(storage, false, UnlockedSeenByPlayerKey);
        }

        public Tournament CurrentTournament { get; private set; }

        public TournamentRewardsController RewardsController { get; private set; }

        public bool IsUnlocked
        {
            // Evaluated anew on each access; nothing is cached here.
            get { return new FeatureProperties().IsTournamentEnabled; }
        }

        public bool UnlockedSeenByPlayer
        {
            get { return _unlockedSeenByPlayer; }
            set
            {
                // Setting the value it already has does not fire TournamentSeenByPlayerChanged.
                if (_unlockedSeenByPlayer != value)
                {
                    _unlockedSeenByPlayer = value;
                    TournamentSeenByPlayerChanged.Fire();
                }
            }
        }

        /// <summary>
        /// Must be called once after construction and before Delete. Each further call would add
        /// the handlers again, so every login would fetch more than once.
        /// </summary>
        public void Initialize()
        {
            _authenticator.LoggedInEvent += FetchTournament;
            _authenticator.RegisteredEvent += FetchTournament;
            GS.GameSparksAuthenticated += OnAuthenticated;
        }

        public void Delete()
        {
            _destroyed = true;
            _authenticator.LoggedInEvent -= FetchTournament;
            _authenticator.RegisteredEvent -= FetchTournament;
            GS.GameSparksAuthenticated -= OnAuthenticated;
        }

        public void FetchTournament()
        {
            // A fetch while logged out does nothing; the login, registration and authentication
            // handlers call it again later.
            if (!_authenticator.IsLoggedIn)
            {
                return;
            }

            new LogEventRequest_GetTournament()
                .SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
                .Send(response =>
                {
                    if (_destroyed)
                    {
                        return;
                    }
                    // A failed result, or a response without script data, is logged and changes
                    // nothing.
                    if (!FormulateResult(response).Success || response.ScriptData == null)
                    {
                        LogErrors(response);
                        return;
                    }

                    // Rewards for a finished tournament arrive shaped as a league, so League reads
                    // them and only its rewards are kept. They are owed before the new tournament
                    // is set.
                    GSData rewards = response.ScriptData.GetGSData(TournamentRewardsJsonKey);
                    if (rewards != null)
                    {
                        RewardsController.AddTournamentRewards(new League(rewards).Rewards);
                    }

                    // A response without a tournament leaves CurrentTournament as it was.
                    GSData tournamentData = response.ScriptData.GetGSData(TournamentJsonKey);
                    if (tournamentData != null)
                    {
                        SetTournament(new Tournament(tournamentData));
                    }
                });
        }

        /// <summary>
        /// Applies a tournament battle's trophies to the current tournament, owes the rewards of a
        /// higher league reached, and sends the trophies to the server.
        /// </summary>
        public void ApplyBattleResult(BattleResult result)
        {
            // Requires CurrentTournament to be set, by a fetch or from storage. Trophies are
            // applied and rewards owed locally before the request goes out, so neither waits on
            // the server.
            CurrentTournament.SetTrophies((int)result.TrophiesAfter);
            // Owes rewards only for leagues above the highest one already awarded in this
            // tournament.
            RewardsController.AwardLeaguesUpTo(CurrentTournament, CurrentTournament.CurrentLeagueIndex);

            new LogEventRequest_TournamentBattleEnded()
                .SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
                .Set_TournamentId(CurrentTournament.Id)
                .Set_Trophies(result.TrophiesAfter)
                .SetDurable(true)
                .Send(response =>
                {
                    if (!_destroyed)
                    {
                        LogErrors(response);
                    }
                });
        }

        public Dictionary<string, object> Serialize()
        {
            var storage = new Dictionary<string, object>();
            // With no tournament yet, the key is left out, and the constructor reads that back as
            // null.
            if (CurrentTournament != null)
            {
                StorageHelpers.DictionaryField.Set(storage, CurrentTournamentKey, CurrentTournament.Serialize());
            }
            StorageHelpers.DictionaryField.Set(storage, RewardsControllerKey, RewardsController.Serialize());
            StorageHelpers.DictionaryField.Set(storage, UnlockedSeenByPlayerKey, _unlockedSeenByPlayer);
            return storage;
        }

        private void SetTournament(Tournament tournament)
        {
            // A tournament counts as changed when there was none before or its id differs. Only
            // then do league awards start again from the bottom.
            bool changed = CurrentTournament == null || CurrentTournament.Id != tournament.Id;
            if (changed)
            {
                RewardsController.ResetLeagues();
            }
            CurrentTournament = tournament;
            // Leagues are awarded only once the server reports the player as entered. Example: a
            // new tournament where the player is entered and at league 2 owes the rewards of
            // leagues 0, 1 and 2.
            if (tournament.Entered)
            {
                RewardsController.AwardLeaguesUpTo(tournament, tournament.CurrentLeagueIndex);
            }
            if (changed)
            {
                // Fires after CurrentTournament and the awards are updated, so handlers see the
                // new state.
                TournamentChangedEvent.Fire();
            }
        }

        /// <summary>
        /// The user id is not used; any authentication triggers a fetch.
        /// </summary>
        private void OnAuthenticated(string userId)
        {
            FetchTournament();
        }
    }
}
