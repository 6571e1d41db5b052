/*
 * Reports campaign battle wins and losses to the GameSparks backend. It also owns the cloud-save,
 * tournament and tracking sub-controllers, rebuilding all of them from one storage dictionary and
 * writing them back through Serialize. Wins that happen while the player is not logged in are
 * queued in a list that is saved with the rest of the state. Initialize subscribes to login,
 * registration, authentication and availability events, and each of those, plus Initialize itself,
 * tries to flush the queue as one batched request. Every server response passes the returned deck
 * power to the player, unless Delete has already run.
 */
using System.Collections.Generic;
using GameSparks.Api.Messages;
using TCG.Properties;
using UnityEngine;
using GameSparks;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using TCG.GameSparks;
using TCG.Model;

namespace TCG.Controller
{
    public class GameSparksControllerGame : GameSparksControllerBase, IController
    {
        private const string CloudSaveControllerKey = "CloudSaveController";
        private const string TournamentControllerKey = "TournamentController";
        private const string CampaignBattleEventsToSendKey = "CampaignBattleEventsToSend";
        private const string GameSparksTrackingKey = "GameSparksTracking";
        public const string DeckPowerJsonKey = "DeckPower";

        /// <summary>
        /// Set by Delete; response callbacks check it, so replies that arrive after teardown change
        /// no state.
        /// </summary>
        private bool _destroyed;
        /// <summary>
        /// Wins recorded while logged out, oldest first. It is restored from storage and emptied
        /// whenever a batch is handed off for sending.
        /// </summary>
        private List<CampaignBattleWonEventData> _campaignBattleEventsToSend = new List<CampaignBattleWonEventData>();

        public GameSparksControllerGame(GameSparksAuthenticator authenticator, Dictionary<string, object> storage)
        {
            // Assigned before Deserialize because the tournament and tracking controllers built
            // there take the authenticator.
            Authenticator = authenticator;

            Deserialize(storage);
        }

        public TournamentController TournamentController { get; private set; }
        public TCGGameSparksCloudSaveController CloudSaveController { get; private set; }
        public GameSparksTracking Tracking { get; private set; }
        /// <summary>
        /// Reflects only the GameSparks connection, not whether the player is logged in.
        /// </summary>
        public bool HasInitializedConnection { get { return GS.Available; } }
        private GameSparksAuthenticator Authenticator { get; set; }

        private void Deserialize(Dictionary<string, object> storage)
        {
            // Each sub-controller gets its own sub-dictionary, created when missing, so a first
            // run with empty storage still produces working controllers.
            CloudSaveController =
                new TCGGameSparksCloudSaveController(StorageHelpers.SubDictionary.GetOrCreate(storage,
                    CloudSaveControllerKey));
            TournamentController =
                new TournamentController(Authenticator,
                    StorageHelpers.SubDictionary.GetOrCreate(storage, TournamentControllerKey));
            Tracking =
                new GameSparksTracking(Authenticator,
                    StorageHelpers.SubDictionary.GetOrCreate(storage, GameSparksTrackingKey));

            _campaignBattleEventsToSend =
                StorageHelpers.SubListDictionary<CampaignBattleWonEventData>.FromStorage(storage,
                    CampaignBattleEventsToSendKey);
        }

        public Dictionary<string, object> Serialize()
        {
            var dictionary = new Dictionary<string, object>();

            // These keys must match the ones Deserialize reads, otherwise the matching state comes
            // back empty on the next load.
            StorageHelpers.DictionaryField.Set(dictionary, CloudSaveControllerKey, CloudSaveController.Serialize());
            StorageHelpers.DictionaryField.Set(dictionary, TournamentControllerKey, TournamentController.Serialize());
            StorageHelpers.DictionaryField.Set(dictionary, CampaignBattleEventsToSendKey,
                StorageHelpers.SubListDictionary<CampaignBattleWonEventData>.ToStorage(_campaignBattleEventsToSend));
            StorageHelpers.DictionaryField.Set(dictionary, GameSparksTrackingKey, Tracking.Serialize());

            return dictionary;
        }

        public void Initialize()
        {
            TournamentController.Initialize();

            Authenticator.LoggedInEvent += OnLoggedIn;
            Authenticator.RegisteredEvent += OnRegistered;

            GS.GameSparksAuthenticated += OnAuthenticated;
            GS.GameSparksAvailable += OnAvailable;

            // Handles wins queued in an earlier session when the connection and login are already
            // in place at startup.
            SendRemainingCampaignBattleEvents();
        }

        public void Delete()
        {
            // Set first so any request still in flight ignores its response.
            _destroyed = true;

            TournamentController.Delete();
            CloudSaveController.Delete();
            Tracking.Delete();

            Authenticator.LoggedInEvent -= OnLoggedIn;
            Authenticator.RegisteredEvent -= OnRegistered;

            GS.GameSparksAuthenticated -= OnAuthenticated;
            GS.GameSparksAvailable -= OnAvailable;
        }

        public void SendCampaignBattleWonEvent(int territory, int checkpoint, BattleDeck deck)
        {
            // When not logged in, the win is stored with its deck and sent later by
            // SendRemainingCampaignBattleEvents.
            if (!Authenticator.IsLoggedIn)
            {
                _campaignBattleEventsToSend.Add(new CampaignBattleWonEventData(territory, checkpoint, deck));
                return;
            }

            // Territory and checkpoint go into the request's battleground and arena fields.
            new LogEventRequest_CampaignBattleWon()
                .SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
                .Set_battleground(territory)
                .Set_arena(checkpoint)
                .Set_deck(BattleDeckToGSData(deck))
                .SetDurable(true)
                .Send(response =>
                {
                    if (_destroyed)
                        return;

                    GetDeckPowerFromResponse(response);

                    LogErrors(response);
                });
        }

        public void SendCampaignBattleLostEvent(int territory, int checkpoint, BattleDeck deck)
        {
            // Losses are not queued; a loss that happens while logged out is never reported.
            if (!Authenticator.IsLoggedIn)
            {
                return;
            }

            new LogEventRequest_CampaignBattleLost()
                .SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
                .Set_battleground(territory)
                .Set_arena(checkpoint)
                .Set_deck(BattleDeckToGSData(deck))
                .SetDurable(true)
                .Send(response =>
                {
                    if (_destroyed)
                        return;

                    GetDeckPowerFromResponse(response);

                    LogErrors(response);
                });
        }

        /// <summary>
        /// Reads the DeckPower integer from the response's script data and passes it to the player.
        /// A missing key or a null value only logs a warning and leaves the player unchanged. It is
        /// static, so any LogEventResponse can be handled this way.
        /// </summary>
        public static void GetDeckPowerFromResponse(LogEventResponse response)
        {
            GSData scriptData = response.ScriptData;

            if (scriptData == null || !scriptData.ContainsKey(DeckPowerJsonKey))
            {
                Debug.LogWarningFormat("No {0} in the response: {1}", DeckPowerJsonKey,  scriptData);
                return;
            }

            int? deckPower = scriptData.GetInt(DeckPowerJsonKey);

            if (deckPower.HasValue)
                RootController.Instance.Player.UpdateDeckPower(deckPower.Value);
            else
                Debug.LogWarningFormat("{0} has no value in the response: {1}", DeckPowerJsonKey, scriptData);
        }

        private void OnLoggedIn()
        {
            SendRemainingCampaignBattleEvents();
        }

        private void OnRegistered()
        {
            SendRemainingCampaignBattleEvents();
            // Registration also starts a cloud-save sync, in addition to flushing queued wins.
            CloudSaveController.SynchronizeCloudSave();
        }

        private void OnAuthenticated(string playerId)
        {
            SendRemainingCampaignBattleEvents();
        }

        private void OnAvailable(bool obj)
        {
            SendRemainingCampaignBattleEvents();
        }

        private void SendRemainingCampaignBattleEvents()
        {
            // Needs a connection, a logged-in player and at least one queued win; otherwise the
            // queue is kept for a later event.
            if (!GS.Available || !Authenticator.IsLoggedIn || _campaignBattleEventsToSend.Count == 0)
                return;

            // Example: queued wins at territory 2, checkpoint 3 and territory 2, checkpoint 4
            // become an Events list of two entries, {battleground 2, arena 3} and {battleground 2,
            // arena 4}.
            List<GSData> campaignBattlesWon = new List<GSData>();
            for (int i = 0; i < _campaignBattleEventsToSend.Count; i++)
            {
                var eventData = _campaignBattleEventsToSend[i];
                GSData data = new GSData();
                data.BaseData.Add("battleground", eventData.Territory);
                data.BaseData.Add("arena", eventData.Checkpoint);
                campaignBattlesWon.Add(data);
            }

            // Only the deck of the most recently queued win is sent; the decks of earlier queued
            // wins are not included.
            GSData deck =
                BattleDeckToGSData(_campaignBattleEventsToSend[_campaignBattleEventsToSend.Count - 1].Deck);

            GSData eventsData = new GSData();
            eventsData.BaseData.Add("Events", campaignBattlesWon);

            new LogEventRequest_CampaignBattlesWon()
                .SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
                .Set_BattlesWon(eventsData)
                .Set_deck(deck)
                .SetDurable(true)
                .Send(response =>
                {
                    if (_destroyed)
                        return;

                    GetDeckPowerFromResponse(response);

                    LogErrors(response);
                });

            // The queue is cleared as soon as the request is handed to Send, before any response
            // arrives, so a reply carrying errors does not put the wins back.
            _campaignBattleEventsToSend.Clear();
        }

        [System.Serializable]
        public class CampaignBattleWonEventData : StorageHelpers.IDictionaryStored
        {
            private const string TerritoryKey = "Territory";
            private const string CheckpointKey = "Checkpoint";
            private const string DeckKey = "BattleDeck";

            /// <summary>
            /// Empty constructor; Deserialize fills in all the values afterwards.
            /// </summary>
            public CampaignBattleWonEventData()
            {
            }

            public CampaignBattleWonEventData(int territory, int checkpoint, BattleDeck deck)
            {
                Territory = territory;
                Checkpoint = checkpoint;
                Deck = deck;
            }

            public int Territory { get; private set; }
            public int Checkpoint { get; private set; }

            public BattleDeck Deck { get; private set; }

            public void Deserialize(Dictionary<string, object> storage)
            {
                // A missing territory or checkpoint falls back to 1.
                Territory = StorageHelpers.DictionaryField.Get(storage, 1, TerritoryKey);
                Checkpoint = StorageHelpers.DictionaryField.Get(storage, 1, CheckpointKey);
                // The deck is stored as a list of PlayerCard dictionaries and rebuilt into a
                // BattleDeck here.
                Deck = new BattleDeck(
                    StorageHelpers.SubListDictionary<PlayerCard>.FromStorage(storage, DeckKey));
            }

            public Dictionary<string, object> Serialize()
            {
                var storage = new Dictionary<string, object>();

                StorageHelpers.DictionaryField.Set(storage, TerritoryKey, Territory);
                StorageHelpers.DictionaryField.Set(storage, CheckpointKey, Checkpoint);
                StorageHelpers.DictionaryField.Set(storage, DeckKey,
                    StorageHelpers.SubListDictionary<PlayerCard>.ToStorage(Deck));

                return storage;
            }
        }
    }
}
