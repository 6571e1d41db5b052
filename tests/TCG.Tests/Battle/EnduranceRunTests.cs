using System.Collections.Generic;
using TCG.CardPacks;
using TCG.Controller;
using TCG.EndOfBattle;
using TCG.Model;
using TCG.SceneLoading;
using TCG.Tests.UIFoundation;
using TCG.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TCG.Tests.Battle
{
    public class EnduranceRunTests : GameTest
    {
        [Fact]
        public void WonTiersGiveTheirRewardsUseUpTheirCardsAndTheRunEndsAndResets()
        {
            RootController.Create(BundledProperties);
            UnityEngine.Random.InitState(5);
            var root = RootController.Instance;
            var player = root.Player;
            var endurance = root.EnduranceController;
            player.AddXP(10000);
            PlayerCard.LevelupCards(player.FoundCardCollection, 4);
            foreach (var card in player.FoundCardCollection)
            {
                endurance.EnduranceBattleDeck.SwapCards(card, null);
            }
            Assert.True(endurance.DeckIsValid());

            // Tier 1 (uneven): its pack goes into a slot as a promise.
            var scene = PlayTier(endurance);
            Assert.Equal(1, endurance.CurrentTierIndex);
            Assert.Equal(endurance.UnevenPackTypeReward, root.CardPackController.GetPromise(0).Type);
            Assert.True(scene.EndOfBattle.GetComponentInChildren<EnduranceVictoryScreenUnevenPresenter>(true).gameObject.activeSelf);

            // The cards played in the won battle are used up: the deck is no longer valid until
            // they are swapped for others.
            var used = endurance.EnduranceBattleDeck.FindAll(endurance.CardIsUsed);
            Assert.NotEmpty(used);
            Assert.False(endurance.DeckIsValid());
            var others = new Queue<string>(new[] { "Guardian", "Alchemist", "Hunter", "Monk", "Sorceress", "Bard", "Dragon", "Phoenix" });
            foreach (var card in used)
            {
                var other = player.AddCard(others.Dequeue(), 1, CardFoundSource.Campaign);
                PlayerCard.LevelupCards(new List<PlayerCard> { other }, 4);
                endurance.EnduranceBattleDeck.SwapCards(other, card);
            }
            Assert.True(endurance.DeckIsValid());
            scene.Destroy();

            // Tier 2 (even): its pack waits on the victory screen and can be rerolled for
            // diamonds into one at least as good; continuing collects it.
            scene = PlayTier(endurance);
            Assert.True(endurance.Completed);
            var even = scene.EndOfBattle.GetComponentInChildren<EnduranceVictoryScreenEvenPresenter>(true);
            Assert.True(even.gameObject.activeSelf);
            var won = endurance.EvenPackReward;
            long diamonds = player.Diamonds;
            even.OnRerollClicked();
            var rerolled = endurance.EvenPackReward;
            Assert.NotSame(won, rerolled);
            Assert.True(rerolled.Properties.PackType >= won.Properties.PackType);
            Assert.Equal(diamonds - 10, player.Diamonds);
            EngineLoop.Run(1.5f);

            var firstCard = (CardEffect)rerolled.Effects[0];
            var owned = player.GetCardByName(firstCard.Name);
            int progressBefore = owned != null ? owned.Progress : 0;
            even.OnContinueButtonClicked();
            Assert.Null(endurance.EvenPackReward);
            Assert.Equal(progressBefore + firstCard.Amount, player.GetCardByName(firstCard.Name).Progress);
            Assert.True(scene.EndOfBattle.GetComponentInChildren<EnduranceUsedCardsScreenPresenter>(true).gameObject.activeSelf);

            // Ending the run starts a new one from the first tier with every card usable again.
            endurance.EndRun();
            Assert.Equal(0, endurance.CurrentTierIndex);
            Assert.False(endurance.Completed);
            Assert.True(endurance.DeckIsValid());
            Assert.True(endurance.HasStarted);
        }

        /// <summary>
        /// The endurance view starts a battle against the tier's bot with the run's deck; the
        /// player plays what the energy allows until the result shows.
        /// </summary>
        private static BattleScene<BattleControllerEndurance> PlayTier(EnduranceController endurance)
        {
            var scene = new BattleScene<BattleControllerEndurance>(EnduranceEndOfBattle);
            var opponent = endurance.StartBattle();
            var player = BattlePlayer.CreateFromDeck(endurance.EnduranceBattleDeck, RootController.Instance.Player.MaxHealth, true);
            scene.Controller.Reset();
            scene.Controller.SetupBattle(new EnduranceBattleSceneData(player, opponent));
            scene.Controller.StartBattleAfterCountdown();
            Assert.True(EngineLoop.RunUntil(() => scene.Controller.IsStarted, 6f));
            Assert.True(EngineLoop.RunUntil(() =>
            {
                scene.PlayAffordableCard();
                return scene.Controller.IsEnded;
            }, scene.Controller.BattleDurationInSeconds + 1f));
            Assert.True(scene.RunToResult(10f));
            return scene;
        }

        private static EndOfBattlePresenter EnduranceEndOfBattle(GameObject parent, BattleControllerEndurance controller)
        {
            var presenter = parent.AddComponent<EnduranceEndOfBattlePresenter>();
            var prefabs = BattleScene<BattleControllerEndurance>.Child(parent.transform, "Prefabs");
            prefabs.SetActive(false);

            var usedCards = Screen<EnduranceUsedCardsScreenPresenter>(parent, "UsedCards");
            var cardPrefab = BattleScene<BattleControllerEndurance>.Child(prefabs.transform, "BareCard").AddComponent<UIBareCardPresenter>();
            Set(cardPrefab, "cardRarityImages", ScriptableObject.CreateInstance<CardFrameImages>());
            Set(cardPrefab, "frame", cardPrefab.gameObject.AddComponent<Image>());
            Set(cardPrefab, "frontImage", BattleScene<BattleControllerEndurance>.Child(cardPrefab.transform, "Front").AddComponent<Image>());
            Set(usedCards, "cardPrefab", cardPrefab);
            Set(usedCards, "cardParent", BattleScene<BattleControllerEndurance>.Child(usedCards.transform, "Cards").transform);

            var uneven = Screen<EnduranceVictoryScreenUnevenPresenter>(parent, "Uneven");
            Set(uneven, "animator", uneven.gameObject.AddComponent<Animator>());
            Set(uneven, "usedCardsPresenter", usedCards);
            Set(uneven, "cardPackImage", BattleScene<BattleControllerEndurance>.Child(uneven.transform, "Pack").AddComponent<Image>());
            Set(uneven, "cardPackAnimationRoot", BattleScene<BattleControllerEndurance>.Child(uneven.transform, "PackAnimation"));
            Set(uneven, "cardPackRoot", BattleScene<BattleControllerEndurance>.Child(uneven.transform, "PackRoot"));
            Set(uneven, "cardPackImages", ScriptableObject.CreateInstance<CardPackImages>());

            var even = Screen<EnduranceVictoryScreenEvenPresenter>(parent, "Even");
            Set(even, "animator", even.gameObject.AddComponent<Animator>());
            Set(even, "usedCardsPresenter", usedCards);
            Set(even, "rerollButton", BattleScene<BattleControllerEndurance>.Child(even.transform, "Reroll").AddComponent<Button>());
            Set(even, "rerollCostText", BattleScene<BattleControllerEndurance>.Child(even.transform, "RerollCost").AddComponent<TextMeshProUGUI>());
            var rewardCard = BattleScene<BattleControllerEndurance>.Child(prefabs.transform, "RewardCard").AddComponent<EnduranceVictoryRewardCardPresenter>();
            Set(rewardCard, "cardImage", rewardCard.gameObject.AddComponent<Image>());
            Set(rewardCard, "nameText", BattleScene<BattleControllerEndurance>.Child(rewardCard.transform, "Name").AddComponent<TextMeshProUGUI>());
            Set(rewardCard, "amountText", BattleScene<BattleControllerEndurance>.Child(rewardCard.transform, "Amount").AddComponent<TextMeshProUGUI>());
            Set(rewardCard, "newCardIndicator", BattleScene<BattleControllerEndurance>.Child(rewardCard.transform, "New"));
            Set(rewardCard, "animator", rewardCard.gameObject.AddComponent<Animator>());
            Set(even, "cardPresenterPrefab", rewardCard);
            Set(even, "cardPresenterParent", BattleScene<BattleControllerEndurance>.Child(even.transform, "Cards").transform);

            var defeat = Screen<EnduranceDefeatScreenPresenter>(parent, "Defeat");
            Set(defeat, "battleControllerEndurance", controller);
            Set(defeat, "animator", defeat.gameObject.AddComponent<Animator>());

            Set(presenter, "victoryScreenUneven", uneven);
            Set(presenter, "victoryScreenEven", even);
            Set(presenter, "defeatScreen", defeat);

            var profileBar = BattleScene<BattleControllerEndurance>.Child(parent.transform, "ProfileBar").AddComponent<ProfileBarPresenter>();
            Set(profileBar, "coins", Counter(profileBar.transform, "Coins"));
            Set(profileBar, "diamonds", Counter(profileBar.transform, "Diamonds"));
            Set(profileBar, "animator", profileBar.gameObject.AddComponent<Animator>());
            Set(profileBar, "canvasGroup", profileBar.gameObject.AddComponent<CanvasGroup>());
            return presenter;
        }

        private static T Screen<T>(GameObject parent, string name) where T : MonoBehaviour
        {
            var screen = BattleScene<BattleControllerEndurance>.Child(parent.transform, name);
            screen.SetActive(false);
            return screen.AddComponent<T>();
        }

        private static NumberChangeAnimator Counter(Transform parent, string name)
        {
            var counter = BattleScene<BattleControllerEndurance>.Child(parent, name).AddComponent<NumberChangeAnimator>();
            Set(counter, "label", counter.gameObject.AddComponent<TextMeshProUGUI>());
            return counter;
        }

        private static void Set(object target, string field, object value)
        {
            SceneKit.Set(target, field, value);
        }
    }
}
