/*
 * Exercises the card pack slots, from winning a pack promise to opening it. The wooden pack's
 * opening time is overridden to one second, so a timed unlock can finish during a real thread
 * sleep. AssertOpeningCredits snapshots the player's coins, diamonds and card progress, then runs
 * the given open call. It checks every effect of the returned pack against those changes.
 */
using System.Collections.Generic;
using System.Threading;
using TCG.CardPacks;
using TCG.Controller;
using TCG.Model;
using UnityEngine;
using Xunit;

namespace TCG.Tests.Battle
{
    public class CardPackTests : GameTest
    {
        [Fact]
        public void WonPacksWaitInSlotsUnlockInTimeOrForDiamondsAndOpeningCreditsThem()
        {
            RootController.Create(BundledProperties);
            UnityEngine.Random.InitState(11);
            var root = RootController.Instance;
            // This shortens the wooden pack's opening time to one second through the override set
            // named quanotro, so the 1100 ms sleep below covers it.
            root.PropertiesManager.GetOverriddenProperties("quanotro").ReplaceProperties(
                new Dictionary<string, string> { { "cardPack_Wooden.openingTimeSeconds", "1" } });
            var packs = root.CardPackController;
            var player = root.Player;
            var opened = new List<int>();
            packs.CardPackOpenedEvent += (slot, pack) => opened.Add(slot);

            // The two promises fill slots 0 and 1 in the order they are added.
            Assert.True(packs.AddCardPackPromise(CardPackType.Wooden, 1));
            Assert.True(packs.AddCardPackPromise(CardPackType.Gold, 1));
            var wooden = packs.GetPromise(0);
            var gold = packs.GetPromise(1);
            Assert.Equal(CardPackType.Gold, gold.Type);
            Assert.False(wooden.IsAvailable);
            // A promise that has not unlocked is not available, and opening it returns null.
            Assert.Null(packs.OpenPack(0));

            // One promise unlocks at a time, over its pack's opening time.
            Assert.True(packs.StartUnlocking(0));
            // Only one slot unlocks at a time, so a second StartUnlocking is refused while slot 0
            // is unlocking.
            Assert.False(packs.StartUnlocking(1));
            Assert.Same(wooden, packs.CurrentlyUnlockingSlot);
            // The 1100 ms sleep leaves 100 ms beyond the one-second opening time.
            Thread.Sleep(1100);
            Assert.True(wooden.IsAvailable);
            AssertOpeningCredits(player, () => packs.OpenPack(0), 0);
            Assert.Null(packs.GetPromise(0));

            // The gold pack, not yet unlocking, opens at once for diamonds by its whole opening time.
            Assert.Equal(Mathf.CeilToInt(8f * 6f), gold.UpSpeedCostDiamonds);
            AssertOpeningCredits(player, () => packs.OpenPackWithDiamonds(1), gold.UpSpeedCostDiamonds);
            // The opened event reports slot 0 first, then slot 1, in the order the packs were
            // opened.
            Assert.Equal(new List<int> { 0, 1 }, opened);
            Assert.True(packs.AllSlotsEmpty);
            // Slot 1 is now empty, so opening it again yields null.
            Assert.Null(packs.OpenPackWithDiamonds(1));

            // Four slots: a fifth promise is refused.
            for (int i = 0; i < CardPackRootController.SlotCount; i++)
            {
                // The loop adds exactly SlotCount bronze promises, filling every slot.
                Assert.True(packs.AddCardPackPromise(CardPackType.Bronze, 1));
            }
            Assert.True(packs.AllSlotsFull);
            Assert.False(packs.AddCardPackPromise(CardPackType.Silver, 1));
        }

        /// <summary>
        /// Opening credits each card's copies, the coins and the diamonds of the pack, less the
        /// diamonds paid.
        /// </summary>
        private static void AssertOpeningCredits(Player player, System.Func<CardPack> open, int diamondsPaid)
        {
            // These are snapshots taken before opening. Afterwards, each value must equal its
            // snapshot plus the pack's effects.
            long coins = player.Coins;
            long diamonds = player.Diamonds;
            var progress = new Dictionary<string, int>();
            foreach (var card in player.FoundCardCollection)
            {
                progress[card.Name] = card.Progress;
            }

            var pack = open();

            long packCoins = 0, packDiamonds = 0;
            foreach (var effect in pack.Effects)
            {
                var card = effect as CardEffect;
                if (card != null)
                {
                    int before;
                    // A failed lookup means the player did not own the card before, and that must
                    // match IsNew. In that case before is 0, so the expected progress is just the
                    // effect's amount.
                    Assert.Equal(!progress.TryGetValue(card.Name, out before), card.IsNew);
                    Assert.Equal(before + card.Amount, player.GetCardByName(card.Name).Progress);
                }
                // Coin and diamond effects are summed across the pack. Card effects add 0 to both
                // sums.
                packCoins += effect is CoinEffect ? effect.Amount : 0;
                packDiamonds += effect is DiamondEffect ? effect.Amount : 0;
            }
            Assert.Contains(pack.Effects, effect => effect is CardEffect);
            Assert.True(packCoins > 0);
            Assert.Equal(coins + packCoins, player.Coins);
            // Worked example: with 100 diamonds, 48 paid and 5 in the pack, 57 diamonds are
            // expected.
            Assert.Equal(diamonds - diamondsPaid + packDiamonds, player.Diamonds);
        }
    }
}
