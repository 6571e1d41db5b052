/*
 * Holds the state of one endurance run: the chosen deck, the cards already spent, the current and
 * previous tier, the difficulty, the run's end time and pending card pack rewards. All of it is
 * saved to and restored from a storage dictionary. A run begins on the first StartBattle, which
 * fixes the end time; after that, difficulty no longer follows the size of the player's
 * collection. Each won battle goes through BattleWon and AwardRewardsForTier, which draw a pack
 * from the tier's allowed types and move the tier forward. EndRun resets everything and starts a
 * new run at once.
 */
using System;
using System.Collections.Generic;
using TCG.CardPacks;
using TCG.Model;
using TCG.Properties;
using TCG.Utilities;
using UnityEngine;
using IXBERO.Core.Utilities;

namespace TCG.Controller
{
    public class EnduranceController : IController
    {
        public event Action EnduranceSeenByPlayerChanged;

        /// <summary>
        /// Fired by every assignment to CurrentTierIndex, including the one in Deserialize.
        /// </summary>
        public event Action OnCurrentTierChanged;

        private const string KeyCurrentTier = "CurrentTier";
        private const string KeyPreviousTier = "PreviousTier";
        private const string KeyUnlockedSeenByPlayer = "UnlockedSeenByPlayer";
        private const string KeyEnduranceBattleDeck = "EnduranceBattleDeck";
        private const string KeyUsedCards = "UsedCards";
        private const string KeyEndTime = "EndTime";
        private const string KeyHasStarted = "HasStarted";
        private const string KeyEvenPackReward = "EvenPackReward";
        private const string KeyCurrentDifficulty = "Difficulty";

        private readonly EnduranceModeProperties _properties;
        /// <summary>
        /// Names of the cards spent this run; compared against PlayerCard.Name and kept free of
        /// duplicates by SetCardUsed.
        /// </summary>
        private List<string> _usedCards;
        private bool _unlockSeenByPlayer;
        /// <summary>
        /// The time the run ends; it only has meaning once HasStarted is true.
        /// </summary>
        private DateTime _endTime;
        private int _currentTier;
        /// <summary>
        /// Set when RefreshDifficulty raises the difficulty; read, and optionally cleared, by
        /// HasIncreasedDifficultyLevel.
        /// </summary>
        private bool _hasIncreasedDifficultyLevel;

        public EnduranceController(Dictionary<string, object> storage)
        {
            // Deserialize runs before _properties is created, so it only restores stored values.
            Deserialize(storage);

            _properties = new EnduranceModeProperties();

            // A pending even-tier pack saved in an earlier session is applied now and cleared.
            CollectEvenPackReward();
            // RefreshDifficulty and InitializeRewards run after _properties is set because tier
            // counts and rewards are looked up per difficulty.
            RefreshDifficulty();

            // Collection growth between runs can raise the difficulty of the next run.
            RootController.Instance.Player.CardsChangedEvent += RefreshDifficulty;

            InitializeRewards();
        }

        /// <summary>
        /// True once the tier index passes the last tier, for example index 5 with 5 tiers.
        /// </summary>
        public bool Completed { get { return CurrentTierIndex >= TierCount; } }

        public int CurrentTierIndex
        {
            get { return _currentTier; }
            private set
            {
                _currentTier = value;
                EventTools.Fire(OnCurrentTierChanged);
            }
        }

        public int CurrentTierNumber { get { return _currentTier + 1; } }

        public int PreviousTierIndex { get; private set; }

        /// <summary>
        /// True when a tier has been won since HasGivenTierRewardsForTier last brought
        /// PreviousTierIndex up to date.
        /// </summary>
        public bool HasIncreasedTiers { get { return CurrentTierIndex > PreviousTierIndex; } }

        public int TierCount { get { return _properties.TierCount(CurrentDifficulty); } }

        public bool IsUnlocked { get { return IsFeatureEnabled && _properties.IsUnlocked(RootController.Instance.Player.Level); } }

        public bool IsFeatureEnabled { get { return new FeatureProperties().IsEnduranceModeEnabled; } }

        public int UnlockLevel { get { return _properties.EnduranceUnlockLevel; } }

        public bool UnlockedSeenByPlayer
        {
            get { return _unlockSeenByPlayer; }
            set
            {
                if (_unlockSeenByPlayer != value)
                {
                    _unlockSeenByPlayer = value;
                    EventTools.Fire(EnduranceSeenByPlayerChanged);
                }
            }
        }

        public BattleDeck EnduranceBattleDeck { get; private set; }

        public TimeSpan TimeRemaining
        {
            get
            {
                // Before the first battle the full duration is returned, so the timer does not run
                // down.
                if (!HasStarted)
                    return _properties.DurationInHours;

                return _endTime - DateTime.UtcNow;
            }
        }

        public bool HasStarted { get; private set; }

        public List<CardPackType[]> CardPackRewards { get; private set; }
        public CardPack EvenPackReward { get; private set; }
        public CardPackType UnevenPackTypeReward { get; private set; }

        public int ResetCost
        {
            get
            {
                // Once completed, the tier index equals TierCount, so the last real tier is used
                // for pricing.
                int tierWeight = Completed ? TierCount - 1 : CurrentTierIndex;

                int resetCost = _properties.GetResetCostDiamonds(CurrentDifficulty, tierWeight);

                // Example: a base cost of 40 with 6 of 24 hours left gives a ratio of 0.25 and a
                // cost of 10. Before the run starts, the ratio is 1 and the full cost applies.
                float ratioRemaining = (float)TimeRemaining.Ticks / (float)_properties.DurationInHours.Ticks;

                return Mathf.CeilToInt(resetCost * ratioRemaining);
            }
        }

        public int CurrentDifficulty { get; private set; }

        public void Delete()
        {
        }

        private void Reset()
        {
            // HasStarted is cleared first so RefreshDifficulty is allowed to recompute the
            // difficulty for the new run.
            HasStarted = false;

            RefreshDifficulty();

            CurrentTierIndex = 0;
            PreviousTierIndex = 0;
            _usedCards.Clear();

            // Rebuilt after the difficulty refresh because the number of tiers and their rewards
            // depend on the difficulty. EvenPackReward is left unchanged.
            InitializeRewards();
        }

        public Dictionary<string, object> Serialize()
        {
            var storage = new Dictionary<string, object>();

            StorageHelpers.DictionaryField.Set(storage, KeyCurrentTier, CurrentTierIndex);
            StorageHelpers.DictionaryField.Set(storage, KeyPreviousTier, PreviousTierIndex);
            StorageHelpers.DictionaryField.Set(storage, KeyEnduranceBattleDeck,
                StorageHelpers.SubList<string>.ToStorage(EnduranceBattleDeck.ToCardNames()));

            StorageHelpers.DictionaryField.Set(storage, KeyUsedCards,
                StorageHelpers.SubList<string>.ToStorage(_usedCards));

            StorageHelpers.DictionaryField.Set(storage, KeyUnlockedSeenByPlayer, UnlockedSeenByPlayer);

            // Stored as DateTime.ToBinary and read back with FromBinary.
            StorageHelpers.DictionaryField.Set(storage, KeyEndTime, _endTime.ToBinary());
            StorageHelpers.DictionaryField.Set(storage, KeyHasStarted, HasStarted);

            StorageHelpers.DictionaryField.Set(storage, KeyCurrentDifficulty, CurrentDifficulty);
            // A null pending pack is stored as null and comes back as an empty dictionary, which
            // Deserialize treats as no pack.
            StorageHelpers.SubDictionary.Set(storage, KeyEvenPackReward, EvenPackReward == null ? null : CardPack.Serialize(EvenPackReward));

            return storage;
        }

        private void Deserialize(Dictionary<string, object> storage)
        {
            CurrentTierIndex = StorageHelpers.DictionaryField.Get(storage, 0, KeyCurrentTier);
            PreviousTierIndex = StorageHelpers.DictionaryField.Get(storage, 0, KeyPreviousTier);
            // Card names are resolved against the player's found card collection.
            EnduranceBattleDeck = new BattleDeck(
                StorageHelpers.SubList<string>.DeserializeOrCreateList(storage, KeyEnduranceBattleDeck),
                RootController.Instance.Player.FoundCardCollection);

            _usedCards = StorageHelpers.SubList<string>.DeserializeOrCreateList(storage, KeyUsedCards);

            UnlockedSeenByPlayer = StorageHelpers.DictionaryField.Get(storage, false, KeyUnlockedSeenByPlayer);

            // A missing end time falls back to the current time.
            _endTime = DateTime.FromBinary(StorageHelpers.DictionaryField.Get(storage, DateTime.Now.ToBinary(), KeyEndTime));
            HasStarted = StorageHelpers.DictionaryField.Get(storage, false, KeyHasStarted);

            CurrentDifficulty = StorageHelpers.DictionaryField.Get(storage, 0, KeyCurrentDifficulty);

            var even = StorageHelpers.SubDictionary.Get(storage, new Dictionary<string, object>(), KeyEvenPackReward);
            if (even.Count != 0)
            {
                EvenPackReward = CardPack.Deserialize(even);
            }   
        }

        /// <summary>
        /// Returns a random used card from the deck and removes its name from the used list, which
        /// makes it playable again. With no used cards it logs an error and returns null.
        /// </summary>
        public PlayerCard ReviveRandomCardFromDeck()
        {
            List<PlayerCard> list = EnduranceBattleDeck.FindAll(CardIsUsed);

            if (list.Count > 0)
            {
                PlayerCard playerCard = list.PickRandom();
                _usedCards.Remove(playerCard.Name);
                return playerCard;
            }

            Debug.LogError("Revive was clicked, but there are no cards in the deck that can be revived.");
            return null;
        }

        /// <summary>
        /// Returns the tier index stored by the last award, then brings PreviousTierIndex up to the
        /// current tier. Example: after winning tier 0, Previous is 0 and Current is 1; this call
        /// returns 0, sets Previous to 1, and HasIncreasedTiers becomes false.
        /// </summary>
        public int HasGivenTierRewardsForTier()
        {
            int result = PreviousTierIndex;
            PreviousTierIndex = CurrentTierIndex;
            return result;
        }

        /// <summary>
        /// Even refers to the one-based tier number: index 1 (tier 2) is even, index 0 (tier 1) is
        /// not.
        /// </summary>
        public bool IsIndexEvenTierNumber(int tierIndex)
        {
            return (tierIndex + 1) % 2 == 0;
        }
        /// <summary>
        /// Spends the reroll cost in diamonds and redraws the pending even-tier pack;
        /// EvenPackReward must be set.
        /// </summary>
        public void RerollReward()
        {
            RootController.Instance.Player.SpendDiamonds(_properties.RerollCostDiamonds);

            // Uses the allowed types of the tier last awarded, plus EndurancePlatinum as an extra
            // option.
            var existingTypes = CardPackRewards[PreviousTierIndex].ToList(); 
            existingTypes.Add(CardPackType.EndurancePlatinum);

            int minRarity = (int)EvenPackReward.Properties.PackType;
            int weightedRandomPackType = (int)CardPack.GetWeightedRandomPackType(existingTypes);
            // The lower clamp keeps the new pack type at or above the current pack's enum value.
            weightedRandomPackType = Mathf.Clamp(weightedRandomPackType, minRarity, 15);

            // Keeps the original pack's battleground numbers and found-in source.
            EvenPackReward = new CardPack((CardPackType)weightedRandomPackType,
                EvenPackReward.AssociatedBattlegroundNumber,
                true, EvenPackReward.HighestUnlockedBattlegroundNumber,
                EvenPackReward.FoundIn);
        }

        /// <summary>
        /// Works as a read-once flag when consume is true, so a difficulty increase is reported a
        /// single time.
        /// </summary>
        public bool HasIncreasedDifficultyLevel(bool consume)
        {
            bool result = _hasIncreasedDifficultyLevel;

            if (consume)
                _hasIncreasedDifficultyLevel = false;

            return result;
        }

        /// <summary>
        /// Valid only with at least 8 cards, none of which have been spent in this run.
        /// </summary>
        public bool DeckIsValid()
        {
            int count = EnduranceBattleDeck.Count;
            if (count < 8)
            {
                return false;
            }
            for (int i = 0; i < count; i++)
            {
                if (CardIsUsed(EnduranceBattleDeck[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The new run starts right away, so its timer begins now rather than at the next battle.
        /// </summary>
        public void EndRun()
        {
            Reset();
            TryStartRun();
        }

        /// <summary>
        /// Applies the held even-tier pack once and clears it, so a second call does nothing.
        /// </summary>
        public void CollectEvenPackReward()
        {
            if (EvenPackReward != null)
            {
                EvenPackReward.Apply();
                EvenPackReward = null;
            }
        }

        public void AwardRewardsForTier(int tierIndex)
        {
            // Awarding an earlier tier again is refused, so a tier cannot pay out twice; the
            // current or a later index is accepted.
            if (tierIndex < CurrentTierIndex)
            {
                Debug.LogErrorFormat("Tried to award reward for tier number {0} while the current tier number is {1}!",
                    tierIndex + 1, CurrentTierNumber);
                return;
            }

            AwardCardPack(tierIndex);

            // Example: winning tier index 2 sets Previous to 2 and Current to 3, which fires
            // OnCurrentTierChanged.
            PreviousTierIndex = tierIndex;
            CurrentTierIndex = tierIndex + 1;
        }

        public bool CardIsUsed(PlayerCard card)
        {
            // Matches by card name, so every copy sharing a name counts as used.
            return _usedCards.Contains(card.Name);
        }

        public void SetCardUsed(string name)
        {
            if (!_usedCards.Contains(name))
            {
                _usedCards.Add(name);
            }
        }

        public BattlePlayer StartBattle()
        {
            // The first battle of a run starts its timer.
            TryStartRun();

            int botCount = _properties.GetBotCountFor(CurrentDifficulty, CurrentTierIndex);

            // With no bots configured, an opponent built from the player's own active deck is
            // returned instead.
            if (botCount == 0)
            {
                Debug.LogErrorFormat("The bot count for tier {0} is 0. Returning default battle player.", CurrentTierIndex);
                return BattlePlayer.CreateFromDeck(RootController.Instance.Player.ActiveBattleDeck, RootController.Instance.Player.MaxHealth, false);
            }

            // Random.Range with int bounds excludes the maximum, so botChoice runs from 0 to
            // botCount - 1.
            int botChoice = UnityEngine.Random.Range(0, botCount);
            int level = _properties.GetBotLevel(CurrentDifficulty, CurrentTierIndex, botChoice);
            
            var botCards = _properties.GetBotCards(CurrentDifficulty, CurrentTierIndex, botChoice);

            // The bot's card-and-amount pairs are split into parallel key and amount lists for
            // GetCardListFrom.
            var cardKeys = new List<string>(botCards.Count);
            var amounts = new List<int>(botCards.Count);

            for (int i = 0, l = botCards.Count; i < l; i++)
            {
                var kvp = botCards[i];
                cardKeys.Add(kvp.Key);
                amounts.Add(kvp.Value);
            }

            var playerCards = PlayerCard.GetCardListFrom(cardKeys, amounts);
            
            // Bot health comes from the player health table at the bot's level.
            float playerHealth = new PlayerProperties().GetPlayerHealthAtLevel(level);

            return BattlePlayer.CreateFromDeck(playerCards, playerHealth, false);
        }

        public BattlePlayer RestartBattle()
        {
            return StartBattle();
        }

        public void BattleWon()
        {
            // Prevents advancing past the last tier once the run is completed.
            if (CurrentTierIndex < TierCount)
                AwardRewardsForTier(CurrentTierIndex);
        }

        private void RefreshDifficulty()
        {
            // Difficulty is frozen while a run is in progress; changes only apply before the first
            // battle.
            if (!HasStarted)
            {
                int old = CurrentDifficulty;
                CurrentDifficulty = EnduranceModeProperties.GetDifficultyForCollectionProgress(RootController.Instance.Player.FoundCardCollection.Count);
                // Only a rise sets the flag; an unchanged or lower difficulty clears it.
                _hasIncreasedDifficultyLevel = CurrentDifficulty > old;
                if (CurrentDifficulty != old)
                    InitializeRewards();
            }
        }

        private void TryStartRun()
        {
            // A second call during a run keeps the existing end time.
            if (HasStarted)
                return;

            HasStarted = true;
            _endTime = DateTime.UtcNow + _properties.DurationInHours;
        }

        private void InitializeRewards()
        {
            int tierCount = TierCount;
            CardPackRewards = new List<CardPackType[]>(tierCount);

            // One array of allowed pack types per tier, indexed by tier index.
            for (int i = 0; i < tierCount; i++)
            {
                CardPackRewards.Add(_properties.GetPackRewardsForTier(CurrentDifficulty, i));
            }
        }

        private void AwardCardPack(int tierIndex)
        {
            var pack = GetRandomPackForTier(tierIndex);

            // Even-numbered tiers keep the whole pack pending so it can be rerolled and collected
            // later. Odd-numbered tiers record only the type and add a promise to the card pack
            // controller.
            if (IsIndexEvenTierNumber(tierIndex))
            {
                EvenPackReward = pack;
            }
            else
            {
                UnevenPackTypeReward = pack.Properties.PackType;
                        RootController.Instance.CardPackController.AddCardPackPromise(UnevenPackTypeReward, 1);
            }
        }

        private CardPack GetRandomPackForTier(int tierIndex)
        {
            var allowedTypes = CardPackRewards[tierIndex];
            // A weighted pick among the tier's allowed types; the pack is marked as found in
            // endurance mode.
            var packType = CardPack.GetWeightedRandomPackType(allowedTypes);

            int associatedBattlegroundNumber = CardPack.DetermineFromBattleground(packType, 2);
            return new CardPack(packType, associatedBattlegroundNumber, true, associatedBattlegroundNumber, CardFoundSource.Endurance);
        }
    }
}
