/*
 * The balance values of one card, read from the block named after the card (its BaseKey).
 * Values that grow with the card's level are lists with one entry per level, index 0 being
 * level 1; a level above the list reads the last entry. Traits and attack and heal directions
 * are lists of "name:unlockLevel" entries, e.g. "traits = Shield:1, StrikeBack:3" gives the
 * card Shield from level 1 and StrikeBack from level 3. A block is a card when it has a rarity.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TCG.Properties
{
    [BalancePropertyClass("card", false)]
    public class CardProperties : BaseProperties
    {
        public enum CardRarity
        {
            Common,
            Rare,
            Epic,
            Legendary
        }

        /// <summary>
        /// Values are offsets between table slots.
        /// </summary>
        public enum Direction
        {
            Left = -1,
            Middle = 0,
            Right = 1
        }

        public enum Trait
        {
            None,
            StrikeBack,
            Shield,
            Revive,
            Rampage,
            Energize,
            Drain,
            Ambush,
            Stun,
            Poison,
            Heal,
            FastAttacker,
            MultipleAttackDirections
        }

        private const string RarityKey = "rarity";
        private const string SpriteIdentifierKey = "spriteIdentifier";
        private const string EnergyCostKey = "energyCost";
        private const string MaxLevelKey = "maxLevel";
        private const string UnlockTerritoryKey = "unlockTerritory";
        private const string AttackKey = "attack";
        private const string HealthKey = "health";
        private const string DeployTimeKey = "deployTime";
        private const string AttackSpeedKey = "attackSpeed";
        private const string AttackDurationKey = "attackDuration";
        private const string UpgradeCostKey = "upgradeCost";
        private const string CardsRequiredKey = "cardsRequired";
        private const string XpGainKey = "xpGain";
        private const string TraitsKey = "traits";
        private const string AttackDirectionsKey = "attackDirections";
        private const string HealDirectionsKey = "healDirections";
        private const string HealAmountKey = "healAmount";
        private const string ReviveAmountKey = "reviveAmount";
        private const string PoisonDamageKey = "poisonDamage";
        private const string PoisonTicksKey = "poisonTicks";
        private const string PoisonTickDurationKey = "poisonTickDuration";
        private const string StunDurationKey = "stunDuration";
        private const string EnergizeDurationKey = "energizeDuration";
        private const string DrainAmountKey = "drainAmount";

        public CardProperties(string name) : base(name)
        {
        }

        /// <summary>
        /// The names of all cards in the bundled properties, in file order.
        /// </summary>
        public static List<string> AllCardNames
        {
            get
            {
                var names = new List<string>();
                var suffix = "." + RarityKey;
                foreach (var key in PropsManager.Keys)
                {
                    if (key.EndsWith(suffix, StringComparison.Ordinal) && key.IndexOf('.') == key.Length - suffix.Length)
                    {
                        names.Add(key.Substring(0, key.Length - suffix.Length));
                    }
                }
                return names;
            }
        }

        public static IList<CardProperties> AllCardProperties
        {
            get
            {
                var cards = new List<CardProperties>();
                foreach (var name in AllCardNames)
                {
                    cards.Add(new CardProperties(name));
                }
                return cards;
            }
        }

        public bool Exists
        {
            get { return HasProperty(RarityKey); }
        }

        [BalanceProperty(RarityKey)]
        public CardRarity Rarity
        {
            get { return GetProperty(RarityKey, CardRarity.Common); }
        }

        /// <summary>
        /// Names the card's textures (Resources "CardTextures/&lt;SpriteIdentifier&gt;").
        /// </summary>
        [BalanceProperty(SpriteIdentifierKey)]
        public string SpriteIdentifier
        {
            get { return GetProperty(SpriteIdentifierKey, BaseKey); }
        }

        [BalanceProperty(EnergyCostKey)]
        public int EnergyCost
        {
            get { return GetProperty(EnergyCostKey, 1); }
        }

        [BalanceProperty(MaxLevelKey)]
        public int MaxLevel
        {
            get { return GetProperty(MaxLevelKey, 1); }
        }

        /// <summary>
        /// The 1-based territory from which the card can be found.
        /// </summary>
        [BalanceProperty(UnlockTerritoryKey)]
        public int UnlockTerritory
        {
            get { return GetProperty(UnlockTerritoryKey, 1); }
        }

        /// <summary>
        /// Seconds from one attack of the card to its next.
        /// </summary>
        [BalanceProperty(AttackSpeedKey)]
        public float AttackSpeedInSeconds
        {
            get { return GetProperty(AttackSpeedKey, 1f); }
        }

        /// <summary>
        /// Seconds from the start of an attack to its impact.
        /// </summary>
        [BalanceProperty(AttackDurationKey)]
        public float AttackDurationInSeconds
        {
            get { return GetProperty(AttackDurationKey, 0.5f); }
        }

        [BalanceProperty(PoisonTicksKey, RequiredKey = false)]
        public int PoisonTicks
        {
            get { return GetOptionalProperty(PoisonTicksKey, 0); }
        }

        [BalanceProperty(PoisonTickDurationKey, RequiredKey = false)]
        public float PoisonTickDurationInSeconds
        {
            get { return GetOptionalProperty(PoisonTickDurationKey, 1f); }
        }

        [BalanceProperty(StunDurationKey, RequiredKey = false)]
        public float StunDurationInSeconds
        {
            get { return GetOptionalProperty(StunDurationKey, 0f); }
        }

        [BalanceProperty(EnergizeDurationKey, RequiredKey = false)]
        public float EnergizeDurationInSeconds
        {
            get { return GetOptionalProperty(EnergizeDurationKey, 0f); }
        }

        /// <summary>
        /// Energy the card takes from the opponent.
        /// </summary>
        [BalanceProperty(DrainAmountKey, RequiredKey = false)]
        public float DrainAmount
        {
            get { return GetOptionalProperty(DrainAmountKey, 0f); }
        }

        public int GetAttackAtLevel(int level)
        {
            return (int)GetValueAtLevel(AttackKey, level, true);
        }

        public int GetHealthAtLevel(int level)
        {
            return (int)GetValueAtLevel(HealthKey, level, true);
        }

        public float GetDeployTimeAtLevel(int level)
        {
            return GetValueAtLevel(DeployTimeKey, level, true);
        }

        public float GetDamagePerSecondAtLevel(int level)
        {
            var attackSpeed = AttackSpeedInSeconds;
            return attackSpeed > 0f ? GetAttackAtLevel(level) / attackSpeed : 0f;
        }

        /// <summary>
        /// Coins to pay for the upgrade from the given level to the next.
        /// </summary>
        public int GetUpgradeCostAtLevel(int level)
        {
            return (int)GetValueAtLevel(UpgradeCostKey, level, true);
        }

        /// <summary>
        /// Copies of the card needed to go from the level before to the given level.
        /// </summary>
        public int GetCardsRequiredForLevel(int level)
        {
            return (int)GetValueAtLevel(CardsRequiredKey, level, true);
        }

        /// <summary>
        /// XP the player gains when upgrading the card to the given level.
        /// </summary>
        public int GetXPGainAtLevel(int level)
        {
            return (int)GetValueAtLevel(XpGainKey, level, true);
        }

        public float GetHealAmountAtLevel(int level)
        {
            return GetValueAtLevel(HealAmountKey, level, false);
        }

        /// <summary>
        /// Health the card's player regains when the card revives.
        /// </summary>
        public float GetReviveAmountAtLevel(int level)
        {
            return GetValueAtLevel(ReviveAmountKey, level, false);
        }

        /// <summary>
        /// Damage of each poison tick.
        /// </summary>
        public float GetPoisonDamageAtLevel(int level)
        {
            return GetValueAtLevel(PoisonDamageKey, level, false);
        }

        public List<Trait> GetTraitsAtLevel(int level)
        {
            return GetUnlockedAtLevel<Trait>(TraitsKey, level);
        }

        public bool HasTraitAtLevel(Trait trait, int level)
        {
            return GetTraitsAtLevel(level).Contains(trait);
        }

        public List<Direction> GetAttackDirectionsAtLevel(int level)
        {
            return GetUnlockedAtLevel<Direction>(AttackDirectionsKey, level);
        }

        public bool CanAttackDirectionAtLevel(Direction direction, int level)
        {
            return GetAttackDirectionsAtLevel(level).Contains(direction);
        }

        public List<Direction> GetHealDirectionsAtLevel(int level)
        {
            return GetUnlockedAtLevel<Direction>(HealDirectionsKey, level);
        }

        public bool CanHealDirectionAtLevel(Direction direction, int level)
        {
            return GetHealDirectionsAtLevel(level).Contains(direction);
        }

        private float GetValueAtLevel(string key, int level, bool required)
        {
            var values = required
                ? GetProperty(key, new List<float>())
                : GetOptionalProperty(key, new List<float>());
            if (values.Count == 0)
            {
                return 0f;
            }
            return values[Mathf.Clamp(level, 1, values.Count) - 1];
        }

        private List<T> GetUnlockedAtLevel<T>(string key, int level) where T : struct
        {
            var result = new List<T>();
            foreach (var entry in GetUnlockLevels<T>(key))
            {
                if (entry.Value <= level)
                {
                    result.Add(entry.Key);
                }
            }
            return result;
        }

        private Dictionary<T, int> GetUnlockLevels<T>(string key) where T : struct
        {
            var result = new Dictionary<T, int>();
            foreach (var entry in GetOptionalProperty(key, new List<string>()))
            {
                var parts = entry.Split(':');
                T value;
                int unlockLevel = 1;
                if (!Enum.TryParse(parts[0].Trim(), true, out value)
                    || (parts.Length > 1 && !int.TryParse(parts[1].Trim(), out unlockLevel)))
                {
                    Debug.LogErrorFormat("Invalid entry '{0}' in {1}.{2}.", entry, BaseKey, key);
                    continue;
                }
                result[value] = unlockLevel;
            }
            return result;
        }
    }
}
