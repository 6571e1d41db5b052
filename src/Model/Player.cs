/*
 * The player's own state: coins, diamonds, experience and level, the collection of found cards
 * with the cards newly added since the player last looked, and three battle decks of which one is
 * active. A new player starts with the currencies and default deck of the "player" properties.
 * Every change fires the event the screens listen to; a newly found card and a card's new level
 * also go to the friends' feed. Serialize writes back into the storage dictionary the constructor read.
 */
using System;
using System.Collections.Generic;
using StorageHelpers;
using TCG.Battle;
using TCG.Controller;
using TCG.GameSparks;
using TCG.Properties;
using TCG.Utilities;
using UnityEngine;

namespace TCG.Model
{
	public class Player
	{
		private const string CoinsKey = "Coins";
		private const string DiamondsKey = "Diamonds";
		private const string ExperienceKey = "Experience";
		private const string LevelKey = "Level";
		private const string DeckPowerKey = "DeckPower";
		private const string CardsKey = "Cards";
		private const string NewCardsKey = "NewCards";
		private const string DecksKey = "Decks";
		private const string ActiveDeckKey = "ActiveDeck";

		public const int DeckCount = 3;
		public const int DeckSize = 8;

		public event Action CurrenciesChangedEvent;
		public event Action StatsChangedEvent;
		public event Action CardsChangedEvent;
		public event Action DeckChangedEvent;
		/// <summary>
		/// Args: old level, new level.
		/// </summary>
		public event Action<int, int> LevelChangedEvent;

		private readonly Dictionary<string, object> _storage;
		private readonly PlayerProperties _properties = new PlayerProperties();
		private List<PlayerCard> _newlyAddedCards;
		private readonly List<BattleDeck> _decks = new List<BattleDeck>();

		public Player(Dictionary<string, object> storage)
		{
			_storage = storage;

			if (!storage.ContainsKey(CardsKey))
			{
				StartNewPlayer();
			}
			else
			{
				Deserialize();
			}
		}

		public long Coins { get; private set; }
		public long Diamonds { get; private set; }
		public int Experience { get; private set; }
		public int Level { get; private set; }
		public int DeckPower { get; private set; }

		public float MaxHealth { get { return _properties.GetPlayerHealthAtLevel(Level); } }

		public List<PlayerCard> FoundCardCollection { get; private set; }

		/// <summary>
		/// A fresh list after each SetNewlyAddedCardsSeen, so a caller may keep walking the old one.
		/// </summary>
		public IList<PlayerCard> NewlyAddedCards { get { return _newlyAddedCards; } }

		public int ActiveDeckIndex { get; private set; }

		public BattleDeck ActiveBattleDeck { get { return _decks[ActiveDeckIndex]; } }

		public List<PlayerCard> FoundUnchosenCardCollectionInActiveDeck
		{
			get
			{
				var deck = ActiveBattleDeck;
				return FoundCardCollection.FindAll(card => !deck.Contains(card));
			}
		}

		public PlayerCard GetCardByName(string name)
		{
			return FoundCardCollection.Find(card => card.Name == name);
		}

		public List<PlayerCard> GetUpgradableCards()
		{
			return FoundCardCollection.FindAll(card => card.CanLevelUp());
		}

		public void SetNewlyAddedCardsSeen()
		{
			_newlyAddedCards = new List<PlayerCard>();
			CardsChangedEvent.Fire();
		}

		public void SelectDeck(int index)
		{
			if (index < 0 || index >= _decks.Count)
			{
				Debug.LogErrorFormat("There is no deck {0}.", index);
				return;
			}

			ActiveDeckIndex = index;
			DeckChangedEvent.Fire();
		}

		/// <summary>
		/// Puts a card into the deck in place of another, or adds it when cardToSwitchOut is null
		/// and the deck is not full. A card the deck already holds trades places with the other.
		/// </summary>
		public void SwapCardInDeck(BattleDeck deck, PlayerCard cardToPutIn, PlayerCard cardToSwitchOut)
		{
			int placeOfCardToPutIn = deck.IndexOf(cardToPutIn);
			deck.SwapCards(cardToPutIn, cardToSwitchOut);
			if (placeOfCardToPutIn >= 0 && cardToSwitchOut != null)
			{
				deck[placeOfCardToPutIn] = cardToSwitchOut;
			}
			DeckChangedEvent.Fire();
		}

		/// <summary>
		/// Drops deck entries that are not in the collection and fills every deck up to its size
		/// with found cards it doesn't hold yet.
		/// </summary>
		public void EnsureDeckSizes()
		{
			foreach (var deck in _decks)
			{
				deck.RemoveAll(card => card == null || !FoundCardCollection.Contains(card));
				foreach (var card in FoundCardCollection)
				{
					if (deck.Count >= DeckSize)
					{
						break;
					}
					if (!deck.Contains(card))
					{
						deck.Add(card);
					}
				}
			}
			DeckChangedEvent.Fire();
		}

		public void AddCoins(long amount)
		{
			Coins += amount;
			FireCurrenciesChanged();
		}

		public void AddDiamonds(long amount)
		{
			Diamonds += amount;
			FireCurrenciesChanged();
		}

		/// <summary>
		/// Refuses, and returns false, when the player has fewer coins.
		/// </summary>
		public bool SpendCoins(long amount)
		{
			if (amount > Coins)
			{
				Debug.LogErrorFormat("Can't spend {0} coins, the player has {1}.", amount, Coins);
				return false;
			}
			Coins -= amount;
			FireCurrenciesChanged();
			return true;
		}

		/// <summary>
		/// Refuses, and returns false, when the player has fewer diamonds.
		/// </summary>
		public bool SpendDiamonds(long amount)
		{
			if (amount > Diamonds)
			{
				Debug.LogErrorFormat("Can't spend {0} diamonds, the player has {1}.", amount, Diamonds);
				return false;
			}
			Diamonds -= amount;
			FireCurrenciesChanged();
			return true;
		}

		/// <summary>
		/// xpNeeded holds the total experience of each level; the level rises while the next one
		/// is reached, up to the maximum level.
		/// </summary>
		public void AddXP(int amount)
		{
			Experience += amount;
			int oldLevel = Level;
			int maxLevel = _properties.MaxLevel;
			while (Level < maxLevel && Experience >= _properties.GetXPNeededForLevel(Level + 1))
			{
				Level++;
			}

			StatsChangedEvent.Fire();
			if (Level != oldLevel)
			{
				LevelChangedEvent.Fire(oldLevel, Level);
			}
		}

		/// <summary>
		/// Adds copies of a card as progress toward its next level; an unknown card first goes into
		/// the collection (and among the newly added cards).
		/// </summary>
		public PlayerCard AddCard(string name, int amount, CardFoundSource source)
		{
			if (amount <= 0)
			{
				return GetCardByName(name);
			}

			var card = GetCardByName(name);
			if (card == null)
			{
				card = new PlayerCard(name);
				AddToCollection(card);
				_newlyAddedCards.Add(card);
				TellFriends(feed => feed.NotifyCardUnlocked(name, source));
			}

			card.AddProgress(amount);

			CardsChangedEvent.Fire();
			StatsChangedEvent.Fire();
			return card;
		}

		/// <summary>
		/// A won battle pays its goody coins.
		/// </summary>
		public void OnBattleEnded(BattleResult result)
		{
			if (result.PlayerWon && result.GoodyCoins > 0)
			{
				AddCoins(result.GoodyCoins);
			}
		}

		public void UpdateDeckPower(int deckPower)
		{
			DeckPower = deckPower;
			StatsChangedEvent.Fire();
		}

		public Dictionary<string, object> Serialize()
		{
			DictionaryField.Set(_storage, CoinsKey, Coins);
			DictionaryField.Set(_storage, DiamondsKey, Diamonds);
			DictionaryField.Set(_storage, ExperienceKey, Experience);
			DictionaryField.Set(_storage, LevelKey, Level);
			DictionaryField.Set(_storage, DeckPowerKey, DeckPower);
			DictionaryField.Set(_storage, ActiveDeckKey, ActiveDeckIndex);
			DictionaryField.Set(_storage, CardsKey, SubListDictionary<PlayerCard>.ToStorage(FoundCardCollection));
			DictionaryField.Set(_storage, NewCardsKey, SubList<string>.ToStorage(_newlyAddedCards.ConvertAll(card => card.Name)));

			var decks = new Dictionary<string, object>();
			for (int i = 0; i < _decks.Count; i++)
			{
				DictionaryField.Set(decks, i.ToString(), SubList<string>.ToStorage(_decks[i].ToCardNames()));
			}
			DictionaryField.Set(_storage, DecksKey, decks);

			return _storage;
		}

		public void Delete()
		{
			foreach (var card in FoundCardCollection)
			{
				card.LevelChangedEvent -= OnCardLevelChanged;
			}
			CurrenciesChangedEvent = null;
			StatsChangedEvent = null;
			CardsChangedEvent = null;
			DeckChangedEvent = null;
			LevelChangedEvent = null;
		}

		private void StartNewPlayer()
		{
			Coins = _properties.StartCoins;
			Diamonds = _properties.StartDiamonds;
			Experience = 0;
			Level = 1;
			FoundCardCollection = new List<PlayerCard>();
			_newlyAddedCards = new List<PlayerCard>();

			var defaultDeck = _properties.DefaultDeckCardNames;
			foreach (var name in defaultDeck)
			{
				if (GetCardByName(name) == null)
				{
					var card = new PlayerCard(name);
					card.AddProgress(1);
					AddToCollection(card);
				}
			}

			for (int i = 0; i < DeckCount; i++)
			{
				_decks.Add(new BattleDeck(defaultDeck, FoundCardCollection));
			}
			ActiveDeckIndex = 0;
			EnsureDeckSizes();
		}

		private void Deserialize()
		{
			Coins = DictionaryField.Get(_storage, 0L, CoinsKey);
			Diamonds = DictionaryField.Get(_storage, 0L, DiamondsKey);
			Experience = DictionaryField.Get(_storage, 0, ExperienceKey);
			Level = DictionaryField.Get(_storage, 1, LevelKey);
			DeckPower = DictionaryField.Get(_storage, 0, DeckPowerKey);

			FoundCardCollection = new List<PlayerCard>();
			foreach (var card in SubListDictionary<PlayerCard>.FromStorage(_storage, CardsKey))
			{
				AddToCollection(card);
			}

			var newCardNames = SubList<string>.DeserializeOrCreateList(_storage, NewCardsKey);
			_newlyAddedCards = new List<PlayerCard>();
			foreach (var name in newCardNames)
			{
				var card = GetCardByName(name);
				if (card != null)
				{
					_newlyAddedCards.Add(card);
				}
			}

			var decks = SubDictionary.GetOrCreate(_storage, DecksKey);
			for (int i = 0; i < DeckCount; i++)
			{
				var names = SubList<string>.DeserializeOrCreateList(decks, i.ToString());
				var deck = new BattleDeck(names, FoundCardCollection);
				deck.RemoveAll(card => card == null);
				_decks.Add(deck);
			}

			ActiveDeckIndex = Mathf.Clamp(DictionaryField.Get(_storage, 0, ActiveDeckKey), 0, DeckCount - 1);
		}

		private void AddToCollection(PlayerCard card)
		{
			FoundCardCollection.Add(card);
			card.LevelChangedEvent += OnCardLevelChanged;
		}

		private void OnCardLevelChanged(PlayerCard card, int from, int to)
		{
			CardsChangedEvent.Fire();
			StatsChangedEvent.Fire();
			TellFriends(feed => feed.NotifyCardUpgraded(card.Name, to));
		}

		/// <summary>
		/// A found card and a card's new level go to the friends' feed while the player is logged in.
		/// </summary>
		private static void TellFriends(Action<TCGFeedController> notify)
		{
			var feed = RootController.Instance.GameSparksControllerForever.FeedController;
			if (feed.Authenticator.IsLoggedIn)
			{
				notify(feed);
			}
		}

		private void FireCurrenciesChanged()
		{
			CurrenciesChangedEvent.Fire();
			StatsChangedEvent.Fire();
		}
	}
}
