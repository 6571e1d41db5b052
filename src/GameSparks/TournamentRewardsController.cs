/*
 * Keeps the tournament rewards the player has earned but not yet collected: league rewards, owed
 * when the player's trophies reach a higher league, and tournament rewards, sent by the server
 * when a tournament ends. Each Apply method grants one kind and removes it from the pending list.
 */
using System;
using System.Collections.Generic;
using TCG.CardPacks;
using TCG.Controller;
using TCG.Model;
using TCG.Utilities;

namespace TCG.GameSparks
{
    public class TournamentRewardsController
    {
        private const string PendingLeagueRewardsKey = "PendingLeagueRewards";
        private const string PendingTournamentRewardsKey = "PendingTournamentRewards";
        private const string HighestAwardedLeagueKey = "HighestAwardedLeague";

        public event Action PendingRewardsChangedEvent;

        /// <summary>
        /// Rewards owed for leagues reached, held until an Apply method takes them, and saved and
        /// restored with this controller's storage.
        /// </summary>
        private List<Reward> _pendingLeagueRewards;
        private List<Reward> _pendingTournamentRewards;

        public TournamentRewardsController(Dictionary<string, object> storage)
        {
            _pendingLeagueRewards = Reward.DeserializeRewardsList(storage, PendingLeagueRewardsKey);
            _pendingTournamentRewards = Reward.DeserializeRewardsList(storage, PendingTournamentRewardsKey);
            // -1 means no league has been awarded yet, so the first award starts from league 0.
            HighestAwardedLeague = StorageHelpers.DictionaryField.Get(storage, -1, HighestAwardedLeagueKey);
        }

        /// <summary>
        /// Index of the highest league whose rewards have been owed in the current tournament;
        /// ResetLeagues sets it back to -1.
        /// </summary>
        public int HighestAwardedLeague { get; private set; }

        public bool HasPendingRewards
        {
            get { return _pendingLeagueRewards.Count > 0 || _pendingTournamentRewards.Count > 0; }
        }

        public List<Reward> PendingTournamentRewards
        {
            // Returns the live list, not a copy, so changes made through it alter what is pending.
            get { return _pendingTournamentRewards; }
        }

        /// <summary>
        /// Owes the rewards of every league above the highest awarded one, up to the given league.
        /// </summary>
        public void AwardLeaguesUpTo(Tournament tournament, int leagueIndex)
        {
            // An index at or below the highest awarded one, including -1, owes nothing and fires
            // no event.
            if (leagueIndex <= HighestAwardedLeague)
            {
                return;
            }
            // The loop also stops at the end of the league list, and HighestAwardedLeague becomes
            // leagueIndex either way. Example: highest 0, leagueIndex 2 and three leagues adds the
            // rewards of leagues 1 and 2 and sets highest to 2.
            for (int i = HighestAwardedLeague + 1; i <= leagueIndex && i < tournament.Leagues.Count; i++)
            {
                _pendingLeagueRewards.AddRange(tournament.Leagues[i].Rewards);
            }
            HighestAwardedLeague = leagueIndex;
            PendingRewardsChangedEvent.Fire();
        }

        public void AddTournamentRewards(List<Reward> rewards)
        {
            // Tournament rewards are owed independently of league awards, and ResetLeagues leaves
            // them untouched.
            _pendingTournamentRewards.AddRange(rewards);
            PendingRewardsChangedEvent.Fire();
        }

        /// <summary>
        /// A new tournament starts the leagues from the bottom again.
        /// </summary>
        public void ResetLeagues()
        {
            // Rewards already owed stay pending; only the league counter starts again, and no
            // event fires.
            HighestAwardedLeague = -1;
        }

        public int ApplyPendingDiamondLeagueRewards()
        {
            // Takes every pending league diamond reward at once and adds their sum. With none
            // pending it returns 0 and adds 0 diamonds.
            int amount = TakeAmount<DiamondReward>(_pendingLeagueRewards, r => r.Amount);
            RootController.Instance.Player.AddDiamonds(amount);
            return amount;
        }

        public int ApplyPendingCoinTournamentRewards()
        {
            int amount = TakeAmount<CoinReward>(_pendingTournamentRewards, r => r.Amount);
            RootController.Instance.Player.AddCoins(amount);
            return amount;
        }

        public int ApplyPendingDiamondTournamentRewards()
        {
            int amount = TakeAmount<DiamondReward>(_pendingTournamentRewards, r => r.Amount);
            RootController.Instance.Player.AddDiamonds(amount);
            return amount;
        }

        public CardPack ApplyPendingCardPackLeagueReward(CardPackType type)
        {
            // One call takes one pack of the given type. It returns null and grants nothing when
            // no such pack is pending.
            return TakeCardPack(_pendingLeagueRewards, type);
        }

        public CardPack ApplyPendingCardPackTournamentReward(CardPackType type)
        {
            return TakeCardPack(_pendingTournamentRewards, type);
        }

        public void ApplyPendingCardTournamentReward(string cardName)
        {
            int amount = 0;
            // All card rewards with that name are taken together and their amounts summed.
            _pendingTournamentRewards.RemoveAll(reward =>
            {
                var card = reward as CardReward;
                if (card == null || card.Name != cardName)
                {
                    return false;
                }
                amount += card.Amount;
                return true;
            });
            if (amount > 0)
            {
                RootController.Instance.Player.AddCard(cardName, amount, CardFoundSource.Tournament);
                PendingRewardsChangedEvent.Fire();
            }
        }

        public Dictionary<string, object> Serialize()
        {
            var storage = new Dictionary<string, object>();
            StorageHelpers.DictionaryField.Set(storage, PendingLeagueRewardsKey, Reward.SerializeRewardsList(_pendingLeagueRewards));
            StorageHelpers.DictionaryField.Set(storage, PendingTournamentRewardsKey, Reward.SerializeRewardsList(_pendingTournamentRewards));
            StorageHelpers.DictionaryField.Set(storage, HighestAwardedLeagueKey, HighestAwardedLeague);
            return storage;
        }

        private int TakeAmount<T>(List<Reward> rewards, Func<T, int> amountOf) where T : Reward
        {
            int amount = 0;
            // Removes every reward of type T and sums their amounts in one pass. Example: pending
            // Diamond 10, Coin 50 and Diamond 5 gives 15 for DiamondReward and leaves Coin 50.
            int removed = rewards.RemoveAll(reward =>
            {
                var typed = reward as T;
                if (typed == null)
                {
                    return false;
                }
                amount += amountOf(typed);
                return true;
            });
            // The event fires only when something was removed.
            if (removed > 0)
            {
                PendingRewardsChangedEvent.Fire();
            }
            return amount;
        }

        private CardPack TakeCardPack(List<Reward> rewards, CardPackType type)
        {
            // Only the first matching pack is removed, so two pending packs of one type need two
            // calls.
            int index = rewards.FindIndex(reward => reward is CardPackReward && ((CardPackReward)reward).PackType == type);
            if (index < 0)
            {
                return null;
            }
            rewards.RemoveAt(index);
            // The pending list changes, and the event fires, before the pack is opened.
            PendingRewardsChangedEvent.Fire();
            return RootController.Instance.CardPackController.OpenPackImmediately(type, CardFoundSource.Tournament);
        }
    }
}
