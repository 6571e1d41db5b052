/*
 * RootController is the single owner of every game controller; each controller reads and writes a
 * sub-dictionary of the "RootData" dictionary of a storage lifecycle. Create starts a storage
 * session and selects the last user's player storage, then runs migrations. It then builds the
 * controllers from Forever, Player or Game storage and runs a second initialization phase before
 * raising RootControllerInitialized. SaveAll serializes each controller back under the key it was
 * loaded from and persists everything. ChangePlayer and MigratePlayerStorageTo move player data to
 * a per-user storage key, and Delete tears the instance down.
 */
using System;
using System.Collections.Generic;
using IXBERO.Storage;
using TCG.CardPacks;
using TCG.Migration;
using TCG.Properties;
using TCG.Utilities;
using UnityEngine;
using StorageHelpers;
using TCG.Ads;
using TCG.IAP;
using TCG.Model;
using TCG.Tutorial;


namespace TCG.Controller
{
	public class RootController
	{
		/// <summary>
		/// Key in Forever storage; read in InitializeSelf, set by the first ChangePlayer call, and
		/// written back by SaveAll.
		/// </summary>
		private const string FirstPlayerStorageCreatedKey = "FirstPlayerStorageCreated";
		/// <summary>
		/// Kept in PlayerPrefs rather than Storage, so NewGame's PlayerPrefs.DeleteAll clears it.
		/// </summary>
		private const string LastPlayerStorageKey = "LastPlayerStorage";
		/// <summary>
		/// Every lifecycle keeps its controller data inside one dictionary under this key; see
		/// GetRootStorage.
		/// </summary>
		private const string RootDataKey = "RootData";
		private const string PropertiesManagerKey = "PropertiesManager";
		/// <summary>
		/// Prefix for per-user player storage: GetPlayerStorageKey("user1") gives "Playeruser1",
		/// and an empty name gives just "Player".
		/// </summary>
		private const string PlayerStorageKey = "Player";
		private const string PlayerDataKey = "PlayerData";
		private const string SettingsDataKey = "SettingsData";
		private const string CampaignDataKey = "CampaignData";
		private const string EnduranceDataKey = "EnduranceData";
		private const string CardPackControllerKey = "CardPackController";
		private const string GameStatsKey = "GameStats";
		private const string TutorialControllerKey = "TutorialController";
		private const string VideoAdControllerKey = "VideoAdController";
		private const string WebControllerKey = "WebController";
		private const string RateGameControllerKey = "RateGameController";
		private const string GameLockControllerKey = "GameLockController";
		private const string CardPackDiscountControllerKey = "CardPackDiscountController";
		private const string VersionUpdateControllerKey = "VersionUpdateController";
		private const string TournamentControllerKey = "TournamentController";
		/// <summary>
		/// Used in both Forever and Player storage, holding GameSparksControllerForever and
		/// GameSparksControllerGame state respectively.
		/// </summary>
		private const string GameSparksControllerKey = "GameSparksController";
		private const string GamePreferencesKey = "GamePreferences";
		private const string ShopControllerKey = "ShopController";
		
		/// <summary>
		/// Assigned only by Create and cleared only by Delete.
		/// </summary>
		public static RootController Instance { get; private set; }
		public static event Action RootControllerInitialized; 
		/// <summary>
		/// Returns an empty string until ChangePlayer has stored a name, so the first run uses the
		/// bare "Player" storage key.
		/// </summary>
		private string LastUserName
		{
			get { return PlayerPrefs.GetString(LastPlayerStorageKey, string.Empty); }
			set { PlayerPrefs.SetString(LastPlayerStorageKey, value); }
		}
		public CombinedPropertiesManager PropertiesManager { get; private set; }
		public TCG.Model.Player Player { get; private set; }
		public GameStats GameStats { get; private set; }
		public GamePreferences GamePreferences { get; private set; }
		public CampaignController CampaignController { get; private set; }
		public EnduranceController EnduranceController { get; private set; }
		public CardPackRootController CardPackController { get; private set; }
		public CardSpriteLoadingController CardSpriteLoadingController { get; private set; }
		public MigrationController GameMigrationController { get; private set; }
		public ShopController ShopController { get; private set; }
		public TutorialController TutorialController { get; private set; }
		public VideoAdController VideoAdController { get; private set; }
		public WebController WebController { get; private set; }
		public RateGameController RateGameController { get; private set; }
		public GameLockController GameLockController { get; private set; }
		public VersionUpdateController VersionUpdateController { get; private set; }
		public CardPackDiscountController CardPackDiscountController { get; private set; }
		public MultiplayerOpponentsController MultiplayerController { get; private set; }
		public GameSparksControllerForever GameSparksControllerForever { get; private set; }
		public GameSparksControllerGame GameSparksControllerGame { get; private set; }

		
		/// <summary>
		/// Once set by NewGame, it is never cleared on this instance, so every later SaveAll skips
		/// the Player and Game writes.
		/// </summary>
		bool _newGameRequested;
		bool _firstPlayerStorageCreated;


		private RootController()
		{
		}


		/// <summary>
		/// Order matters: the storage player is switched before any root dictionary is fetched, and
		/// migration runs before controllers read their sub-dictionaries, so they see migrated
		/// data. A non-null override replaces the Player root dictionary for both the migrator and
		/// the controllers.
		/// </summary>
		private void InitializeSelf(string properties, Dictionary<string, object> playerStorageOverride = null)
		{
			Storage.ChangePlayer(GetPlayerStorageKey(LastUserName), false);

			var sessionStorage = GetRootStorage(StorageLifecycle.Forever);
			var playerStorage = playerStorageOverride ?? GetRootStorage(StorageLifecycle.Player);
			var purchaseStorage = GetRootStorage(StorageLifecycle.Purchases);
			var gameStorage = GetRootStorage(StorageLifecycle.Game);

			var lifecycles = new Dictionary<StorageLifecycle, Dictionary<string, object>>();
			lifecycles.Add(StorageLifecycle.Game, gameStorage);
			lifecycles.Add(StorageLifecycle.Forever, sessionStorage);
			lifecycles.Add(StorageLifecycle.Player, playerStorage);
			lifecycles.Add(StorageLifecycle.Purchases, purchaseStorage);

			GameMigrationController = new MigrationController( lifecycles );
			GameMigrationController.Migrate();

			// Defaults to false when the key is absent, as on a fresh install.
			_firstPlayerStorageCreated = sessionStorage.Get( false, FirstPlayerStorageCreatedKey );

			PropertiesManager = CreatePropertiesManager( properties, gameStorage );

			// These three controllers read Forever storage, matching where SaveAll writes them
			// back.
			GameLockController = new GameLockController( sessionStorage.GetOrCreate( GameLockControllerKey ) );
			VersionUpdateController = new VersionUpdateController( sessionStorage.GetOrCreate( VersionUpdateControllerKey ) );
			GameSparksControllerForever = new GameSparksControllerForever( sessionStorage.GetOrCreate( GameSparksControllerKey ) );
			// Needs the Authenticator of GameSparksControllerForever, so it must be constructed
			// after the line above.
			GameSparksControllerGame = new GameSparksControllerGame( GameSparksControllerForever.Authenticator, playerStorage.GetOrCreate( GameSparksControllerKey ) );
			Player = new TCG.Model.Player( playerStorage.GetOrCreate( PlayerDataKey ) );
			CampaignController = new CampaignController( playerStorage.GetOrCreate( CampaignDataKey ) );
			EnduranceController = new EnduranceController( playerStorage.GetOrCreate( EnduranceDataKey ) );
			ShopController = new ShopController( playerStorage.GetOrCreate( ShopControllerKey ) );
			CardPackController = new CardPackRootController( playerStorage.GetOrCreate( CardPackControllerKey ) );
			// Takes no stored state, and SaveAll does not serialize it; the same holds for
			// MultiplayerController below.
			CardSpriteLoadingController = new CardSpriteLoadingController();
			GameStats = new GameStats( playerStorage.GetOrCreate( GameStatsKey ) );
			TutorialController = new TutorialController( playerStorage.GetOrCreate( TutorialControllerKey ) );
			VideoAdController = new VideoAdController( playerStorage.GetOrCreate( VideoAdControllerKey ) );
			WebController = new WebController( playerStorage.GetOrCreate( WebControllerKey ) );
			RateGameController = new RateGameController( playerStorage.GetOrCreate( RateGameControllerKey ) );
			CardPackDiscountController = new CardPackDiscountController( playerStorage.GetOrCreate( CardPackDiscountControllerKey ) );
			MultiplayerController = new MultiplayerOpponentsController();
			GamePreferences = new GamePreferences( playerStorage.GetOrCreate( GamePreferencesKey ) );
		}
		
		
		/// <summary>
		/// Second phase, run only after every controller property has been assigned.
		/// </summary>
		private void Initialize()
		{
			PropertiesManager.Initialize();
			TutorialController.Initialize();
			VersionUpdateController.Initialize();
			GameSparksControllerGame.Initialize();
		}


		/// <summary>
		/// A second call logs an error and keeps the existing instance. Storage.NewSession runs
		/// before any storage is read. The override dictionary is passed on as the Player-lifecycle
		/// root.
		/// </summary>
		public static void Create( string properties, Dictionary<string, object> gameStorageOverride = null )
		{
			if ( Instance != null )
			{
				Debug.LogError( "RootController Create() called twice" );
				return;
			}

			Storage.NewSession();

			Instance = new RootController();
			Instance.InitializeSelf( properties, gameStorageOverride);
			Instance.Initialize();
			// Raised once per successful Create, after both initialization phases.
			RootControllerInitialized.Fire();
		}


		/// <summary>
		/// Calls Delete on every controller, then clears Instance so a later Create can build a
		/// fresh one.
		/// </summary>
		public static void Delete()
		{
			if ( Instance == null )
			{
				Debug.LogError( "RootController is not yet initialized, cannot delete!" );
				return;
			}

			Instance.Player.Delete();
			Instance.GameStats.Delete();
			Instance.CampaignController.Delete();
			Instance.EnduranceController.Delete();
			Instance.CardPackController.Delete();
			Instance.CardSpriteLoadingController.Delete();
			Instance.ShopController.Delete();
			Instance.TutorialController.Delete();
			Instance.VideoAdController.Delete();
			Instance.WebController.Delete();
			Instance.RateGameController.Delete();
			Instance.GameLockController.Delete();
			Instance.VersionUpdateController.Delete();
			Instance.CardPackDiscountController.Delete();
			Instance.MultiplayerController.Delete();
			Instance.GameSparksControllerForever.Delete();
			Instance.GameSparksControllerGame.Delete();
			Instance.GamePreferences.Delete();
			Instance.GameMigrationController.Delete();
			Instance.PropertiesManager.Delete();
			Instance = null;
		}


		/// <summary>
		/// The flag stops later SaveAll calls from writing the in-memory player and game state back
		/// over the storage that Storage.NewGame reset.
		/// </summary>
		public void NewGame()
		{
			_newGameRequested = true;
			Storage.NewGame();
			PlayerPrefs.DeleteAll();
		}


		/// <summary>
		/// Forever-lifecycle state is always written; Player and Game state only when no new game
		/// was requested.
		/// </summary>
		public void SaveAll()
		{
			if ( !_newGameRequested )
			{
				Dictionary<string, object> playerStorage = GetRootStorage( StorageLifecycle.Player );
				playerStorage.Set( TutorialControllerKey, TutorialController.Serialize() );
				// Properties belong to the Game lifecycle, the same one CreatePropertiesManager
				// reads them from.
				GetRootStorage( StorageLifecycle.Game ).Set( PropertiesManagerKey, PropertiesManager.Serialize() );
				playerStorage.Set( CampaignDataKey, CampaignController.Serialize() );
				playerStorage.Set( EnduranceDataKey, EnduranceController.Serialize() );
				playerStorage.Set( PlayerDataKey, Player.Serialize() );
				playerStorage.Set( CardPackControllerKey, CardPackController.Serialize() );
				playerStorage.Set( GameStatsKey, GameStats.Serialize() );
				playerStorage.Set( VideoAdControllerKey, VideoAdController.Serialize() );
				playerStorage.Set( WebControllerKey, WebController.Serialize() );
				playerStorage.Set( RateGameControllerKey, RateGameController.Serialize() );
				playerStorage.Set( CardPackDiscountControllerKey, CardPackDiscountController.Serialize() );
				playerStorage.Set( GamePreferencesKey, GamePreferences.Serialize() );
				playerStorage.Set( ShopControllerKey, ShopController.Serialize() );
				playerStorage.Set( GameSparksControllerKey, GameSparksControllerGame.Serialize() );
			}

			// This block still runs after NewGame, so lock, version, GameSparks and first-storage
			// state persist.
			Dictionary<string, object> settingsStorage = GetRootStorage( StorageLifecycle.Forever );
			settingsStorage.Set( GameLockControllerKey, GameLockController.Serialize() );
			settingsStorage.Set( VersionUpdateControllerKey, VersionUpdateController.Serialize() );
			settingsStorage.Set( GameSparksControllerKey, GameSparksControllerForever.Serialize() );
			settingsStorage.Set( FirstPlayerStorageCreatedKey, _firstPlayerStorageCreated );

			// The return value is not used here; only the call itself happens before the final
			// save.
			GameMigrationController.Serialize();

			// Persists to disk only after all dictionaries above have been updated.
			Storage.SaveAll();
		}


		/// <summary>
		/// Uses the same key scheme as ChangePlayer, so the name must match exactly.
		/// </summary>
		public bool HasSaveGameFor( string userName )
		{
			return Storage.HasStorageForPlayer( GetPlayerStorageKey( userName ) );
		}


		/// <summary>
		/// No controller here reads or writes the Session lifecycle.
		/// </summary>
		public Dictionary<string, object> GetSessionStorage()
		{
			return GetRootStorage( StorageLifecycle.Session );
		}


		/// <summary>
		/// Saves first so that the returned string reflects current in-memory state rather than the
		/// last save.
		/// </summary>
		public string GetPlayerStorageString()
		{
			SaveAll();
			Dictionary<string, object> playerStorage = GetRootStorage( StorageLifecycle.Player );
			return Storage.DictToString( playerStorage );
		}

		
		/// <summary>
		/// Only the first call moves data. For example, with storage still under "Player",
		/// ChangePlayer("user1") migrates it to "Playeruser1". Later calls only record the name,
		/// which InitializeSelf uses at the next Create; the active storage is not switched here.
		/// </summary>
		public void ChangePlayer( string userName )
		{
			SaveAll();

			if ( !_firstPlayerStorageCreated )
			{
				_firstPlayerStorageCreated = true;
				MigratePlayerStorageTo( userName );
			}

			LastUserName = userName;
		}


		/// <summary>
		/// Clears the old player root dictionary and saves that lifecycle, emptying the old key.
		/// After switching keys, SaveAll re-serializes the controllers' in-memory state into the
		/// new player's storage. After NewGame, that SaveAll skips Player writes, so the new
		/// storage receives nothing.
		/// </summary>
		public void MigratePlayerStorageTo( string userName )
		{
			Dictionary<string, object> playerData = GetRootStorage( StorageLifecycle.Player );
			playerData.Clear();
			Storage.SaveLifecycle( StorageLifecycle.Player );

			Storage.ChangePlayer( GetPlayerStorageKey( userName ), false );
			SaveAll();
		}


		private Dictionary<string, object> GetRootStorage( StorageLifecycle lifecycle )
		{
			var sessionStorage = Storage.Get( lifecycle );
			return sessionStorage.GetDictionary( RootDataKey );
		}


		/// <summary>
		/// Loads cached properties from the given string, layers the two named custom managers over
		/// them, and then restores any state saved under PropertiesManagerKey in Game storage.
		/// </summary>
		private CombinedPropertiesManager CreatePropertiesManager( string properties, Dictionary<string, object> gameStorage )
		{
			var cachedProperties = new CachedPropertiesManager( properties )
				.Load();

			var gameSparksProperties = new CustomPropertiesManager( "gamesparks" );
			var serverProperties = new CustomPropertiesManager( "quanotro" );

			var combined = new CombinedPropertiesManager( cachedProperties, new[] { gameSparksProperties, serverProperties } );

			combined.Deserialize( gameStorage.GetOrCreate( PropertiesManagerKey ) );

			return combined;
		}


		/// <summary>
		/// No separator is added between prefix and name.
		/// </summary>
		private string GetPlayerStorageKey( string userName )
		{
			return PlayerStorageKey + userName;
		}
	}
}
