/*
 * One card in the player's collection (or in an opponent's deck): its name, its level and the
 * copies collected toward the next level. Every stat is read from the card's balance properties at
 * the card's level. Progress counts spare copies; when it reaches the copies the next level needs,
 * the card can be levelled up for coins.
 */
using System;
using System.Collections.Generic;
using StorageHelpers;
using TCG.Properties;
using TCG.Utilities;
using UnityEngine;

namespace TCG.Model
{
	public class PlayerCard : ICard, IDictionaryStored
	{
		private const string NameKey = "Name";
		private const string LevelKey = "Level";
		private const string ProgressKey = "Progress";

		public event Action ProgressChangedEvent;
		public event Action<PlayerCard, int, int> LevelChangedEvent;

		private CardProperties _properties;

		public PlayerCard()
		{
			Level = 1;
		}

		public PlayerCard(string name)
		{
			Name = name;
			Level = 1;
		}

		public string Name { get; private set; }
		public int Level { get; private set; }
		public int Progress { get; private set; }

		public CardProperties Properties
		{
			get
			{
				if (_properties == null)
				{
					_properties = new CardProperties(Name);
				}
				return _properties;
			}
		}

		public CardProperties.CardRarity Rarity { get { return Properties.Rarity; } }
		public int MaxLevel { get { return Properties.MaxLevel; } }
		public bool ReachedMaxLevel { get { return Level >= MaxLevel; } }

		/// <summary>
		/// Copies needed for the next level (the copy the player holds counts as one); -1 at the
		/// maximum level (no bar to fill).
		/// </summary>
		public int RequiredProgressForNextLevel
		{
			get { return ReachedMaxLevel ? -1 : Properties.GetCardsRequiredForLevel(Level + 1); }
		}

		public int UpgradeCostCoins { get { return Properties.GetUpgradeCostAtLevel(Level); } }

		public int EnergyCost { get { return Properties.EnergyCost; } }
		public int Attack { get { return Properties.GetAttackAtLevel(Level); } }
		public int Health { get { return Properties.GetHealthAtLevel(Level); } }
		public float DamagePerSecond { get { return Properties.GetDamagePerSecondAtLevel(Level); } }
		public float DeploymentDurationInSeconds { get { return Properties.GetDeployTimeAtLevel(Level); } }
		public float AttackCooldownDurationInSeconds { get { return Properties.AttackSpeedInSeconds; } }
		public float AttackDurationInSeconds { get { return Properties.AttackDurationInSeconds; } }

		public List<CardProperties.Trait> Traits { get { return Properties.GetTraitsAtLevel(Level); } }

		public IList<CardProperties.Direction> AttackDirections
		{
			get { return Properties.GetAttackDirectionsAtLevel(Level); }
		}

		public IList<CardProperties.Direction> HealDirections
		{
			get { return Properties.GetHealDirectionsAtLevel(Level); }
		}

		public bool HasTrait(CardProperties.Trait trait)
		{
			return Properties.HasTraitAtLevel(trait, Level);
		}

		public bool CanLevelUp()
		{
			return !ReachedMaxLevel && Progress >= RequiredProgressForNextLevel;
		}

		/// <summary>
		/// Spends the copies the next level needs and raises the level by one. The coins are paid
		/// by the caller.
		/// </summary>
		public void LevelUp()
		{
			if (!CanLevelUp())
			{
				Debug.LogErrorFormat("{0} can't level up from level {1} with progress {2}.", Name, Level, Progress);
				return;
			}

			Progress -= RequiredProgressForNextLevel;
			SetLevel(Level + 1);
			ProgressChangedEvent.Fire();
		}

		public void SetLevel(int level)
		{
			int from = Level;
			Level = Mathf.Max(1, level);
			if (from != Level && LevelChangedEvent != null)
			{
				LevelChangedEvent(this, from, Level);
			}
		}

		public void AddProgress(long amount)
		{
			Progress += (int)amount;
			ProgressChangedEvent.Fire();
		}

		public void Deserialize(Dictionary<string, object> storage)
		{
			Name = DictionaryField.Get(storage, string.Empty, NameKey);
			Level = DictionaryField.Get(storage, 1, LevelKey);
			Progress = DictionaryField.Get(storage, 0, ProgressKey);
			_properties = null;
		}

		public Dictionary<string, object> Serialize()
		{
			var storage = new Dictionary<string, object>();
			DictionaryField.Set(storage, NameKey, Name);
			DictionaryField.Set(storage, LevelKey, Level);
			DictionaryField.Set(storage, ProgressKey, Progress);
			return storage;
		}

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Builds cards from parallel name and level lists; a missing or short level list gives
		/// level 1. A null name list gives an empty list.
		/// </summary>
		public static List<PlayerCard> GetCardListFrom(List<string> names, List<int> levels)
		{
			var cards = new List<PlayerCard>();
			if (names == null)
			{
				Debug.LogError("No card names given.");
				return cards;
			}

			for (int i = 0; i < names.Count; i++)
			{
				var card = new PlayerCard(names[i]);
				if (levels != null && i < levels.Count)
				{
					card.SetLevel(levels[i]);
				}
				cards.Add(card);
			}
			return cards;
		}

		/// <summary>
		/// Raises (or with a negative amount lowers) every card's level, kept between 1 and the
		/// card's maximum level.
		/// </summary>
		public static void LevelupCards(List<PlayerCard> cards, int amount)
		{
			foreach (var card in cards)
			{
				card.SetLevel(Mathf.Clamp(card.Level + amount, 1, Mathf.Max(1, card.MaxLevel)));
			}
		}
	}
}
