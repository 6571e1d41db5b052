/*
 * Runs a set of game tutorials keyed by string, creating one tutorial object per unfinished key at
 * load and starting at most one at a time. Scene-loader events subscribe and unsubscribe per-scene
 * view and alert listeners, and those listeners check each tutorial's start condition and call
 * AttemptToStartTutorial. Tutorials report back through EndCurrentTutorial or
 * MarkCurrentTutorialAsFinished, which move keys into the finished list that Serialize persists
 * with the menu badge flags. The abilities tutorial differs: it watches battle card events and
 * starts only when its own OnCardPlayed accepts a card.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TCG.Battle;
using TCG.Battle.Card;
using TCG.CardPacks;
using TCG.Controller;
using TCG.ExtensionMethods;
using TCG.Model;
using TCG.Properties;
using TCG.SceneLoading;
using TCG.UI;
using IXBERO.AlertSystem;
using IXBERO.UI;
using StorageHelpers;

namespace TCG.Tutorial
{
	public class TutorialController : IController
	{
		#region public properties

		public const string BattleTutorial_01Key = "Battle_01_Tutorial";
		public const string BattleTutorial_02Key = "Battle_02_Tutorial";
		public const string BattleTutorial_03Key = "Battle_03_Tutorial";
		public const string DeckViewTutorialKey = "DeckViewTutorial";
		public const string WorldViewTutorialKey = "WorldViewTutorial";
		public const string FirstOfficialBattleTutorialKey = "FirstOfficialBattleTutorial";
		public const string CardPacksTutorialKey = "CardPacksTutorial";
		public const string NewCardsInDeckTutorialKey = "NewCardsInDeckTutorial";
		public const string CoinsTutorialKey = "CoinsTutorial";
		public const string UpgradeCardsTutorialKey = "UpgradeCardsTutorial";
		public const string AbilitiesTutorialKey = "AbilitiesTutorial";
		public const string PlayerLevelUpTutorialKey = "PlayerLevelUpTutorial";
		public const string BossBattleTutorialKey = "BossBattleTutorial";
		public const string BattlegroundTutorialKey = "BattlegroundTutorial";
		public const string PreviousBattlegroundsTutorialKey = "PreviousBattlegroundsTutorial";
		public const string ReplayBattlegroundsTutorialKey = "ReplayBattlegroundsTutorial";
		public const string CardPackDiscountTutorialKey = "CardPackDiscountTutorial";
		public const string TraitIconTutorialKey = "TraitIconTutorial";
		public const string StartingCardPackTutorialKey = "StartingCardPack";

		/// <summary>
		/// Fixed order in which Deserialize creates tutorial objects; every key here needs a
		/// matching case in CreateTutorial, or it is logged as invalid and never created.
		/// </summary>
		public static IEnumerable<string> Tutorials
		{
			get
			{
				yield return BattleTutorial_01Key;
				yield return BattleTutorial_02Key;
				yield return BattleTutorial_03Key;
                yield return StartingCardPackTutorialKey;
                yield return DeckViewTutorialKey;
                yield return WorldViewTutorialKey;
				yield return FirstOfficialBattleTutorialKey;
                yield return CardPacksTutorialKey;
                yield return NewCardsInDeckTutorialKey;
                yield return CoinsTutorialKey;
                yield return UpgradeCardsTutorialKey;
                yield return AbilitiesTutorialKey;
                yield return PlayerLevelUpTutorialKey;
				yield return BossBattleTutorialKey;
				yield return BattlegroundTutorialKey;
				yield return PreviousBattlegroundsTutorialKey;
				yield return ReplayBattlegroundsTutorialKey;
				yield return CardPackDiscountTutorialKey;
                yield return TraitIconTutorialKey;
            }
		}

		/// <summary>
		/// Valid only while the abilities tutorial is unfinished; once EndCurrentTutorial removes
		/// its entry, the dictionary indexer throws KeyNotFoundException.
		/// </summary>
		public AbilitiesTutorial AbilitiesTutorial
		{
			get
			{
				return _remainingTutorials[AbilitiesTutorialKey] as AbilitiesTutorial;
			}
		}

		#endregion

		/// <summary>
		/// The storage dictionary is the one produced by Serialize in an earlier session, or one
		/// that lacks some keys, which then read as false or empty.
		/// </summary>
		public TutorialController(Dictionary<string, object> storage)
		{
			Deserialize(storage);
		}

		#region listener and events

		/// <summary>
		/// Each subscription here has a matching unsubscription in OnSceneWillUnload for the same
		/// scene name; changing one without the other leaves handlers attached across scene
		/// reloads.
		/// </summary>
		private void OnSceneWillLoad(string sceneName)
		{
			if (sceneName == "Main")
			{
				NavigationController.Instance.ViewShownEvent += OnViewShown;
				NavigationController.Instance.ViewHidingEvent += OnViewHiding;
				NavigationController.Instance.GetViewOfType<CardPackView>().CardPackShowingEvent += OnCardPackOpened;
				AlertController.Instance.GetAlert<LevelupAlert>().ShownEvent += OnLevelupAlertShown;
				AlertController.Instance.GetAlert<LevelupAlert>().HiddenEvent += OnLevelupAlertHidden;
			}
			else if (sceneName == "WorldMap")
			{
				AlertController.Instance.GetAlert<CardInfoAlert>().ShownEvent += OnCardInfoAlertShown;
			}
			else if (sceneName == "BattleView")
			{
				AlertController.Instance.GetAlert<CardInfoAlert>().ShownEvent += OnCardInfoAlertShown;
				// Cached so BattleController can reach the running battle; cleared again when
				// BattleView unloads.
				_battleEntryPoint = UnityEngine.Object.FindObjectOfType<BattleSceneEntryPoint>();
			}
		}

		/// <summary>
		/// World map checks run in priority order, so at most one of these tutorials starts per
		/// load.
		/// </summary>
		private void OnSceneDidLoad(string sceneName)
		{
			if (sceneName == "WorldMap")
			{
				// Visiting the world map clears the campaign badge that SetCampaignViewBadgeShown
				// raised.
				_campaignViewBadgeShown = false;

				if (ShouldStartWorldMapTutorial())
				{
					AttemptToStartTutorial(WorldViewTutorialKey);
				}
				else if (ShouldStartPreviousBattlegroundsTutorial())
				{
					AttemptToStartTutorial(PreviousBattlegroundsTutorialKey);
				}
				else
				{
					var mapViewDirector = UnityEngine.Object.FindObjectOfType<MapViewDirector>();

					if (mapViewDirector != null)
					{
						// The selection listener is attached only when neither earlier world map
						// tutorial was chosen, so later battleground selections can still start
						// BattlegroundTutorial.
						mapViewDirector.OnTerritorySelectedEvent += OnBattlegroundSelected;

						if (ShouldStartBattlegroundTutorial(mapViewDirector.CurrentTerritoryIndex))
						{
							AttemptToStartTutorial(BattlegroundTutorialKey);
						}
					}
				}
			}
		}

		private void OnSceneWillUnload(string sceneName)
		{
			if (sceneName == "Main")
			{
				NavigationController.Instance.ViewShownEvent -= OnViewShown;
				NavigationController.Instance.ViewHidingEvent -= OnViewHiding;
				NavigationController.Instance.GetViewOfType<CardPackView>().CardPackShowingEvent -= OnCardPackOpened;
				AlertController.Instance.GetAlert<LevelupAlert>().ShownEvent -= OnLevelupAlertShown;
				AlertController.Instance.GetAlert<LevelupAlert>().HiddenEvent -= OnLevelupAlertHidden;
			}
			else if (sceneName == "WorldMap")
			{
				AlertController.Instance.GetAlert<CardInfoAlert>().ShownEvent -= OnCardInfoAlertShown;
			}
			else if (sceneName == "BattleView")
			{
				AlertController.Instance.GetAlert<CardInfoAlert>().ShownEvent -= OnCardInfoAlertShown;
				_battleEntryPoint = null;
			}
		}

		/// <summary>
		/// Opening a view clears its badge; the card collection view then tries deck, new-cards and
		/// upgrade tutorials in that priority, starting only the first one that applies.
		/// </summary>
		private void OnViewShown(ViewController view)
		{
			if (view.Type == ViewController.ViewType.CardCollection)
			{
				_cardCollectionBadgeShown = false;

				if (!HasFinishedTutorial(DeckViewTutorialKey))
				{
					AttemptToStartTutorial(DeckViewTutorialKey);
				}
				else if (!HasFinishedTutorial(NewCardsInDeckTutorialKey) && RootController.Instance.Player.FoundUnchosenCardCollectionInActiveDeck.Count != 0)
				{
					AttemptToStartTutorial(NewCardsInDeckTutorialKey);
				}
				else if (!HasFinishedTutorial(UpgradeCardsTutorialKey) && RootController.Instance.Player.GetUpgradableCards().Count > 0)
				{
					AttemptToStartTutorial(UpgradeCardsTutorialKey);
				}
			}
			else if (view.Type == ViewController.ViewType.Campaign)
			{
				_campaignViewBadgeShown = false;
				if (ShouldStartCardPacksTutorial())
				{
					AttemptToStartTutorial(CardPacksTutorialKey);
				}
			}
			else if (view.Type == ViewController.ViewType.Shop)
			{
				_storeBadgeShown = false;
			}
			else if (view.Type == ViewController.ViewType.CardInfo)
			{
				var cardInfoController = (CardInfoViewController) view;
				// Subscribes for later level changes and calls the handler right away for the
				// level already on screen; OnViewHiding removes the subscription.
				cardInfoController.CardAtLevelShownEvent += OnCardAtLevelShown;
				OnCardAtLevelShown(cardInfoController.CurrentPresenter, cardInfoController.Card.Properties, cardInfoController.ShowingLevel);
			}
		}

		private void OnViewHiding(ViewController view)
		{
			if (view.Type == ViewController.ViewType.CardInfo)
			{
				var cardInfoController = (CardInfoViewController) view;
				cardInfoController.CardAtLevelShownEvent -= OnCardAtLevelShown;
			}
		}

		/// <summary>
		/// Starts the trait tutorial only for a card level that has traits, pointing it at the
		/// first trait of that level.
		/// </summary>
		private void OnCardAtLevelShown(CardAtLevelPresenter card, CardProperties properties, int level)
		{
			List<CardProperties.Trait> traitsOfActiveLevel = properties.GetTraitsAtLevel(level);
			if (traitsOfActiveLevel.Count == 0)
			{
				return;
			}

			// SetData runs only on success, because CurrentTutorial is the trait tutorial only
			// when this attempt started it.
			if (AttemptToStartTutorial(TraitIconTutorialKey))
			{
				((TraitIconTutorial) CurrentTutorial).SetData(card, traitsOfActiveLevel[0]);
			}
		}

		/// <summary>
		/// The first tutorial pack starts the starting-pack tutorial, other tutorial packs start
		/// nothing, and regular packs may start the coins tutorial.
		/// </summary>
		private void OnCardPackOpened(CardPack claimedPack)
		{
			if (claimedPack.Properties.PackType == CardPackType.Tutorial1)
			{
				AttemptToStartTutorial(TutorialController.StartingCardPackTutorialKey);
			}
			else if (!CardPack.TutorialPacks.Contains(claimedPack.Properties.PackType))
			{
				// True when the pack effects include a CoinEffect and a CardEffect whose card name
				// is already in the player's FoundCardCollection.
				bool hasCoinReward = claimedPack.Effects.Contains(x => x is CoinEffect) &&
										 claimedPack.Effects.Contains(x =>
				{
					var cardEffect = x as CardEffect;
					if (cardEffect == null)
					{
						return false;
					}

					return RootController.Instance.Player.FoundCardCollection.Contains(card => card.Name == cardEffect.Name);
				});

				if (hasCoinReward)
				{
					AttemptToStartTutorial(TutorialController.CoinsTutorialKey);
				}
			}
		}

		/// <summary>
		/// Fires on each level-up alert, but AttemptToStartTutorial also refuses when another
		/// tutorial is running.
		/// </summary>
		private void OnLevelupAlertShown(Alert alert)
		{
			if (!HasFinishedTutorial(PlayerLevelUpTutorialKey))
			{
				AttemptToStartTutorial(PlayerLevelUpTutorialKey);
			}
		}

		/// <summary>
		/// The discount tutorial is offered after the level-up alert closes, and only once the
		/// player level reaches the threshold in ABTestProperties.
		/// </summary>
		private void OnLevelupAlertHidden(Alert alert)
		{
			if (!HasFinishedTutorial(CardPackDiscountTutorialKey) && ShouldStartCardPackDiscountTutorial())
			{
				AttemptToStartTutorial(CardPackDiscountTutorialKey);
			}
		}

		private void OnCardInfoAlertShown(Alert alert)
		{
			var cardInfoAlert = (CardInfoAlert) alert;

			// Passes the alert's presenter, its card properties and its level, so card info alerts
			// reach the same trait check as the card info view.
			OnCardAtLevelShown(cardInfoAlert.Card, cardInfoAlert.Card.Card, cardInfoAlert.Card.CardLevel);
		}

		private void OnBattlegroundSelected(int battlegroundIndex)
		{
			if (ShouldStartBattlegroundTutorial(battlegroundIndex))
			{
				AttemptToStartTutorial(BattlegroundTutorialKey);
			}
		}

		#endregion

		#region public properties

		/// <summary>
		/// Null when no tutorial is running: the key is string.Empty then, which never has a
		/// dictionary entry.
		/// </summary>
		public TutorialBase CurrentTutorial
		{
			get
			{
				if (!_remainingTutorials.ContainsKey(_currentTutorialKey))
				{
					return null;
				}

				return _remainingTutorials[_currentTutorialKey];
			}
		}

		/// <summary>
		/// Raised by SetCampaignViewBadgeShown and cleared when the campaign view is shown or the
		/// world map loads.
		/// </summary>
		public bool ShouldShowCampaignViewBadge
		{
			get
			{
				return _campaignViewBadgeShown;
			}
		}

		public bool ShouldShowStoreBadge
		{
			get
			{
				return _storeBadgeShown;
			}
		}

		public bool ShouldShowCardCollectionBadge
		{
			get
			{
				return _cardCollectionBadgeShown;
			}
		}

		/// <summary>
		/// Persisted flag that other code reads and sets; this class only loads and saves it.
		/// </summary>
		public bool IsTutorialCardPack2Given
		{
			get
			{
				return _tutorialCardPack2Given;
			}
			set
			{
				_tutorialCardPack2Given = value;
			}
		}

		/// <summary>
		/// Loaded at startup and written back by Serialize; only other code sets it.
		/// </summary>
		public bool HasScrolledToCardPacksInShop
		{
			get
			{
				return _scrolledToCardPackDiscounts;
			}
			set
			{
				_scrolledToCardPackDiscounts = value;
			}
		}

		/// <summary>
		/// Non-null only while a BattleView scene is loaded and its entry point was found.
		/// </summary>
		public BattleControllerBase BattleController
		{
			get
			{
				if (_battleEntryPoint != null)
				{
					return _battleEntryPoint.CurrentBattleController;
				}

				return null;
			}
		}

		#endregion

		#region public methods

		/// <summary>
		/// Reverses Initialize; without it the loader events keep this controller alive and calling
		/// its handlers.
		/// </summary>
		public void Delete()
		{
			Loader.InitializingEntryPointsEvent -= OnSceneWillLoad;
			Loader.SceneLoadedEvent -= OnSceneDidLoad;
			Loader.UnloadingSceneEvent -= OnSceneWillUnload;
		}

		/// <summary>
		/// Must run before scenes load, or OnSceneWillLoad never attaches the per-scene listeners.
		/// </summary>
		public void Initialize()
		{
			Loader.InitializingEntryPointsEvent += OnSceneWillLoad;
			Loader.SceneLoadedEvent += OnSceneDidLoad;
			Loader.UnloadingSceneEvent += OnSceneWillUnload;
		}

		/// <summary>
		/// While the loop runs, _remainingTutorials is still empty, so HasFinishedTutorial reduces
		/// to membership in the stored finished list and only unfinished tutorials get objects.
		/// </summary>
		private void Deserialize(Dictionary<string, object> storage)
		{
			_tutorialCardPack2Given = storage.Get<bool>(false, TutorialCardPack2GivenKey);
			_campaignViewBadgeShown = storage.Get<bool>(false, CampaignButtonShownKey);
			_storeBadgeShown = storage.Get<bool>(false, StoreBadgeShownKey);
			_cardCollectionBadgeShown = storage.Get<bool>(false, CardCollectionBadgeShownKey);
			_scrolledToCardPackDiscounts = storage.Get<bool>(false, ScrolledToCardPackDiscountsKey);
			// Read from the same key that Serialize writes with SubList<string>.ToStorage.
			_finishedTutorials = SubList<string>.DeserializeOrCreateList(storage, FinishedTutorialsKey);
			_remainingTutorials = new Dictionary<string, TutorialBase>();
			_currentTutorialKey = string.Empty;

			foreach (string tutorialKey in Tutorials)
			{
				if (!HasFinishedTutorial(tutorialKey))
				{
					TutorialBase newTutorial = CreateTutorial(tutorialKey, storage);

					if (newTutorial == null)
					{
						Debug.LogErrorFormat("Found an invalid tutorial key: {0}", tutorialKey);
						continue;
					}

					_remainingTutorials[tutorialKey] = newTutorial;
				}
			}
		}

		/// <summary>
		/// Keys written here must match those Deserialize reads; the finished list goes out first.
		/// </summary>
		public Dictionary<string, object> Serialize()
		{
			var dictionary = new Dictionary<string, object>();
			dictionary.Set(FinishedTutorialsKey, SubList<string>.ToStorage(_finishedTutorials));
			dictionary.Set(TutorialCardPack2GivenKey, _tutorialCardPack2Given);
			dictionary.Set(CampaignButtonShownKey, _campaignViewBadgeShown);
			dictionary.Set(StoreBadgeShownKey, _storeBadgeShown);
			dictionary.Set(CardCollectionBadgeShownKey, _cardCollectionBadgeShown);

			// Abilities tutorial state is saved only while it is unfinished, and CreateTutorial
			// hands it back to the new AbilitiesTutorial on the next load.
			if (_remainingTutorials.ContainsKey(AbilitiesTutorialKey))
			{
                AbilitiesTutorial abilitiesTutorial = _remainingTutorials[AbilitiesTutorialKey] as AbilitiesTutorial;
                dictionary.Set(AbilitiesTutorialStorageKey, abilitiesTutorial.Serialize());
			}

			dictionary.Set(ScrolledToCardPackDiscountsKey, _scrolledToCardPackDiscounts);
			return dictionary;
		}

		public bool ShouldStartBattleTutorial()
		{
			return ShouldStartBattleTutorial01() || ShouldStartBattleTutorial02() || ShouldStartBattleTutorial03();
		}

		public bool ShouldStartBattleTutorial01()
		{
			return !HasFinishedTutorial(BattleTutorial_01Key);
		}

		public bool ShouldStartBattleTutorial02()
		{
			return !HasFinishedTutorial(BattleTutorial_02Key);
		}

		public bool ShouldStartBattleTutorial03()
		{
			return !HasFinishedTutorial(BattleTutorial_03Key);
		}

		/// <summary>
		/// True only after all three battle tutorials are finished and this one is not; for
		/// example, with tutorials 01 and 02 done but 03 pending, it returns false.
		/// </summary>
		public bool ShouldStartFirstOfficialBattleTutorial()
		{
			return !HasFinishedTutorial(TutorialController.FirstOfficialBattleTutorialKey) &&
				   HasFinishedTutorial(TutorialController.BattleTutorial_01Key) &&
				   HasFinishedTutorial(TutorialController.BattleTutorial_02Key) &&
				   HasFinishedTutorial(TutorialController.BattleTutorial_03Key);
		}

		public bool ShouldStartCardPacksTutorial()
		{
			// Requires at least one non-empty card pack slot, so there is a pack to show.
			return !HasFinishedTutorial(CardPacksTutorialKey) && !RootController.Instance.CardPackController.AllSlotsEmpty;
		}

		public bool ShouldStartBossBattleTutorial(CheckpointData checkpoint)
		{
			// Only the boss checkpoint of the territory at index 0 qualifies; a null checkpoint
			// returns false before any other check.
			return checkpoint != null && !HasFinishedTutorial(TutorialController.BossBattleTutorialKey) && checkpoint.IsBossCheckpoint() && checkpoint.GetTerritory().Index == 0;
		}

		public bool ShouldStartWorldMapTutorial()
		{
			return !HasFinishedTutorial(TutorialController.WorldViewTutorialKey);
		}

		public bool ShouldStartBattlegroundTutorial(int shownBattlegroundIndex)
		{
			// The first battleground (index 0) never triggers it; index 1 or above does while it
			// is unfinished.
			return !HasFinishedTutorial(TutorialController.BattlegroundTutorialKey) && shownBattlegroundIndex > 0;
		}

		/// <summary>
		/// Applies only when the world map was reached after losing a battle in territory 1 or
		/// later, and returns false if no WorldMapSceneEntryPoint is in the scene.
		/// </summary>
		public bool ShouldStartPreviousBattlegroundsTutorial()
		{
			if (HasFinishedTutorial(TutorialController.PreviousBattlegroundsTutorialKey))
			{
				return false;
			}

			var worldMapEntryPoint = UnityEngine.Object.FindObjectOfType<WorldMapSceneEntryPoint>();
			if(worldMapEntryPoint == null)
			{
				return false;
			}

			return worldMapEntryPoint.NavigatedFromLostBattle && worldMapEntryPoint.LostBattleCheckpoint.TerritoryIndex >= 1;
		}

		public bool ShouldStartReplayBattlegroundsTutorial()
		{
			return !HasFinishedTutorial(TutorialController.ReplayBattlegroundsTutorialKey);
		}

		public bool ShouldStartCardPackDiscountTutorial()
		{
			var abTestProperties = new ABTestProperties();

			// For example, a threshold of 5 returns false at level 4 and true at level 5 and
			// above.
			return abTestProperties.CardPackDiscountPlayerLevel <= RootController.Instance.Player.Level;
		}

		/// <summary>
		/// With markAsFinished true the key is recorded once and its object dropped for good; with
		/// false the object stays in _remainingTutorials so the same tutorial can start again
		/// later.
		/// </summary>
		public void EndCurrentTutorial(bool markAsFinished = true)
		{
			TutorialBase currentTutorial = CurrentTutorial;

			if (currentTutorial == null)
			{
				Debug.LogError("There is no current tutorial. `EndCurrentTutorial` shouldn't be called.");
				return;
			}

			if (markAsFinished)
			{
				if (!_finishedTutorials.Contains(_currentTutorialKey))
				{
					_finishedTutorials.Add(_currentTutorialKey);
				}

				_remainingTutorials.Remove(_currentTutorialKey);
			}

			// Called after the bookkeeping and before the key is cleared, while currentTutorial
			// still holds the ended instance.
			currentTutorial.OnTutorialEnded();
			_currentTutorialKey = string.Empty;
		}

		/// <summary>
		/// Records the key while the tutorial keeps running, so Serialize saves it as finished and
		/// Deserialize will not recreate it; HasFinishedTutorial stays false until
		/// EndCurrentTutorial drops the object.
		/// </summary>
		public void MarkCurrentTutorialAsFinished()
		{
			TutorialBase currentTutorial = CurrentTutorial;

			if (currentTutorial == null)
			{
				Debug.LogError("There is no current tutorial. `EarlyMarkCurrentTutorialAsFinished` shouldn't be called.");
				return;
			}

			_finishedTutorials.Add(_currentTutorialKey);
		}

		/// <summary>
		/// Tries the first unfinished battle tutorial of 01, 02, 03 and returns whatever is current
		/// afterwards, which is null when none is running.
		/// </summary>
		public BattleTutorialBase StartNextBattleTutorial()
		{
			if (!HasFinishedTutorial(BattleTutorial_01Key))
			{
				StartBattleTutorial_01();
			}
			else if (!HasFinishedTutorial(BattleTutorial_02Key))
			{
				StartBattleTutorial_02();
			}
			else if (!HasFinishedTutorial(BattleTutorial_03Key))
			{
				StartBattleTutorial_03();
			}

			return (BattleTutorialBase) CurrentTutorial;
		}

		public void StartBattleTutorial_01()
		{
			AttemptToStartTutorial(BattleTutorial_01Key);
		}

		public void StartBattleTutorial_02()
		{
			AttemptToStartTutorial(BattleTutorial_02Key);
		}

		public void StartBattleTutorial_03()
		{
			AttemptToStartTutorial(BattleTutorial_03Key);
		}

		public void StartFirstOfficialBattleTutorial()
		{
			AttemptToStartTutorial(TutorialController.FirstOfficialBattleTutorialKey);
		}

		public void StartBossBattleTutorial()
		{
			AttemptToStartTutorial(TutorialController.BossBattleTutorialKey);
		}

		/// <summary>
		/// Starts nothing directly: it subscribes to card draw, opponent play and battle end, and
		/// ProcessPlayedCard starts the tutorial later; outside a battle scene it does nothing.
		/// </summary>
		public void StartAbilitiesTutorial()
		{
			if (BattleController == null)
			{
				return;
			}

			BattleController.BattlePresenter.OpponentPlayAnimationFinishedEvent += OnOpponentPlayedCard;
			BattleController.BattlePresenter.HandCardDrawAnimationFinishedEvent += OnHandCardDrawn;
			BattleController.OnBattleDidEndEvent += OnBattleEnded;
		}

		public void StartReplayBattlegroundsTutorial()
		{
			AttemptToStartTutorial(TutorialController.ReplayBattlegroundsTutorialKey);
		}

		/// <summary>
		/// These setters raise menu badges; the matching view being shown lowers them again in
		/// OnViewShown.
		/// </summary>
		public void SetCampaignViewBadgeShown()
		{
			_campaignViewBadgeShown = true;
		}

		public void SetStoreBadgeShown()
		{
			_storeBadgeShown = true;
		}

		public void SetCardCollectionBadgeShown()
		{
			_cardCollectionBadgeShown = true;
		}

		#endregion

		#region private methods

		/// <summary>
		/// Returns false when another tutorial is running or this one is finished, so callers such
		/// as OnCardAtLevelShown can tell whether CurrentTutorial is theirs.
		/// </summary>
		private bool AttemptToStartTutorial(string tutorialKey)
		{
			if (CurrentTutorial != null || HasFinishedTutorial(tutorialKey))
			{
				return false;
			}

			_currentTutorialKey = tutorialKey;
			_remainingTutorials[tutorialKey].OnTutorialStarted();

			return true;
		}

		/// <summary>
		/// Needs both conditions: a key added by MarkCurrentTutorialAsFinished still counts as
		/// unfinished until EndCurrentTutorial removes its object.
		/// </summary>
		public bool HasFinishedTutorial(string tutorialKey)
		{
			return _finishedTutorials.Contains(tutorialKey) && !_remainingTutorials.ContainsKey(tutorialKey);
		}

		/// <summary>
		/// Returns null for any key without a case, which Deserialize logs and skips; the abilities
		/// tutorial alone gets its saved sub-dictionary.
		/// </summary>
		private TutorialBase CreateTutorial(string key, Dictionary<string, object> storage)
		{
			switch (key)
			{
				case BattleTutorial_01Key:
					return new BattleTutorial_01(this);
				case BattleTutorial_02Key:
					return new BattleTutorial_02(this);
				case BattleTutorial_03Key:
					return new BattleTutorial_03(this);
                case DeckViewTutorialKey:
                    return new DeckViewTutorial(this);
                case WorldViewTutorialKey:
                    return new WorldMapTutorial(this);
                case FirstOfficialBattleTutorialKey:
					return new FirstOfficialBattleTutorial(this);
                case CardPacksTutorialKey:
                    return new CardPacksTutorial(this);
                case NewCardsInDeckTutorialKey:
                    return new NewCardsInDeckTutorial(this);
                case CoinsTutorialKey:
                    return new CoinsTutorial(this);
                case UpgradeCardsTutorialKey:
                    return new UpgradeCardsTutorial(this);
                case AbilitiesTutorialKey:
                    return new AbilitiesTutorial(this, storage.GetOrCreate(AbilitiesTutorialStorageKey));
                case PlayerLevelUpTutorialKey:
                    return new PlayerLevelUpTutorial(this);
                case BossBattleTutorialKey:
					return new BossBattleTutorial(this);
				case BattlegroundTutorialKey:
					return new BattlegroundTutorial(this);
				case PreviousBattlegroundsTutorialKey:
					return new PreviousBattlegroundsTutorial(this);
				case ReplayBattlegroundsTutorialKey:
					return new ReplayBattlegroundsTutorial(this);
				case CardPackDiscountTutorialKey:
					return new CardPackDiscountTutorial(this);
                case TraitIconTutorialKey:
                    return new TraitIconTutorial(this);
                case StartingCardPackTutorialKey:
                    return new StartingCardPackTutorial(this);
                default:
					return null;
			}
		}

		/// <summary>
		/// Detaches the three handlers StartAbilitiesTutorial attached, then ends the abilities
		/// tutorial if it is the one running.
		/// </summary>
		private void OnBattleEnded()
		{
			BattleController.BattlePresenter.OpponentPlayAnimationFinishedEvent -= OnOpponentPlayedCard;
			BattleController.BattlePresenter.HandCardDrawAnimationFinishedEvent -= OnHandCardDrawn;
			BattleController.OnBattleDidEndEvent -= OnBattleEnded;

			if (CurrentTutorial is AbilitiesTutorial)
			{
				CurrentTutorial.EndTutorial(false, true);
			}
		}

		private void OnHandCardDrawn(HandCardPresenter presenter, int index)
		{
			ProcessPlayedCard(presenter.Card, index);
		}

		private void OnOpponentPlayedCard(BattleCardPresenter presenter, int index)
		{
			ProcessPlayedCard(presenter.Card.OriginalCard, index);
		}

		/// <summary>
		/// Every drawn or opponent-played card goes to the abilities tutorial while it is
		/// unfinished and no other tutorial runs; when OnCardPlayed returns true and nothing is
		/// current, the tutorial starts.
		/// </summary>
		private void ProcessPlayedCard(PlayerCard card, int index)
		{
			if (card == null)
			{
				Debug.LogWarningFormat("[TutorialController/AbilitiesTutorial] index received ({0}) is not a filled position, something went wrong here!", index);
				return;
			}

			// Once the abilities tutorial has been ended as finished its object is gone, so cards
			// are ignored from then on.
			if (!_remainingTutorials.ContainsKey(AbilitiesTutorialKey))
			{
				return;
			}

			var tutorialAbilities = (AbilitiesTutorial) _remainingTutorials[AbilitiesTutorialKey];
			// Cards still reach the abilities tutorial while it is itself the current one, but not
			// while a different tutorial runs.
			if ((CurrentTutorial != null) && (CurrentTutorial != tutorialAbilities))
			{
				return;
			}

			if (tutorialAbilities.OnCardPlayed(card, index) && CurrentTutorial == null)
			{
				AttemptToStartTutorial(AbilitiesTutorialKey);
			}
		}

		#endregion

		#region private properties

		const string RemainingTutorialsKey = "RemainingTutorials";
		const string FinishedTutorialsKey = "FinishedTutorials";

		const string DeckViewSeenKey = "DeckViewSeen";
		/// <summary>
		/// Empty string means no tutorial is running; AttemptToStartTutorial sets it and
		/// EndCurrentTutorial resets it.
		/// </summary>
		private string _currentTutorialKey = string.Empty;

		const string CampaignButtonShownKey = "CampaignButtonShown";
		const string StoreBadgeShownKey = "StoreBadgeShown";
		const string CardCollectionBadgeShownKey = "CardCollectionBadgeShown";
		const string TutorialCardPack2GivenKey = "TutorialCardPack2Given";
		const string AbilitiesTutorialStorageKey = "AbilitiesTutorialStorage";
		const string ScrolledToCardPackDiscountsKey = "ScrolledToCardPackDiscounts";

		private bool _tutorialCardPack2Given;
		private bool _campaignViewBadgeShown;
		private bool _storeBadgeShown;
		private bool _cardCollectionBadgeShown;
		private bool _scrolledToCardPackDiscounts;
		/// <summary>
		/// Keys of tutorials recorded as finished, filled by Deserialize and written by Serialize.
		/// </summary>
		private List<string> _finishedTutorials;
		/// <summary>
		/// Objects only for tutorials not yet ended as finished; an entry's presence also keeps
		/// HasFinishedTutorial false for its key.
		/// </summary>
		private Dictionary<string, TutorialBase> _remainingTutorials;
		private BattleSceneEntryPoint _battleEntryPoint;

		#endregion
    }
}
