/*
 * The GameSparks controllers that belong to the device rather than to one player's save: the
 * authenticator with the stored credentials, the server balance properties, friends, the feed and
 * the leaderboards. The authenticator, properties and friends state is kept in the Forever storage.
 */
using System.Collections.Generic;
using GameSparks;
using StorageHelpers;
using TCG.GameSparks;

namespace TCG.Controller
{
    public class GameSparksControllerForever : IController
    {
        private const string AuthenticatorKey = "Authenticator";
        private const string PropertiesControllerKey = "PropertiesController";
        private const string FriendsControllerKey = "FriendsController";

        public GameSparksControllerForever(Dictionary<string, object> storage)
        {
            Authenticator = new GameSparksAuthenticator(SubDictionary.GetOrCreate(storage, AuthenticatorKey));
            PropertiesController = new GameSparksPropertiesController(SubDictionary.GetOrCreate(storage, PropertiesControllerKey));
            FriendsController = new FriendsController(SubDictionary.GetOrCreate(storage, FriendsControllerKey), Authenticator);
            FeedController = new TCGFeedController(Authenticator);
            LeaderboardsController = new LeaderboardsController(Authenticator);
        }

        public GameSparksAuthenticator Authenticator { get; private set; }
        public GameSparksPropertiesController PropertiesController { get; private set; }
        public FriendsController FriendsController { get; private set; }
        public TCGFeedController FeedController { get; private set; }
        public LeaderboardsController LeaderboardsController { get; private set; }

        public Dictionary<string, object> Serialize()
        {
            var storage = new Dictionary<string, object>();
            DictionaryField.Set(storage, AuthenticatorKey, Authenticator.Serialize());
            DictionaryField.Set(storage, PropertiesControllerKey, PropertiesController.Serialize());
            DictionaryField.Set(storage, FriendsControllerKey, FriendsController.Serialize());
            return storage;
        }

        public void Delete()
        {
            Authenticator.Delete();
            PropertiesController.Delete();
        }
    }
}
