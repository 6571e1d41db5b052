/*
 * Plays endurance runs through scenes built in code. StartSession creates the root controller with
 * every tutorial stored as finished and raises the player to level 4. It also registers the
 * content of the loading screen, Main, EnduranceMode and BattleView. Each EnduranceMode load
 * rebuilds the tiers and deck views into the fields the tests click. Each BattleView load builds a
 * fresh battle, wires its end-of-battle screens through EnduranceEndOfBattle and hands its
 * controller to the battle entry point. The tests follow tiers, deck swaps, resets and difficulty
 * through the endurance controller and these views.
 */
using System.Collections.Generic;
using System.Linq;
using IXBERO.AlertSystem;
using IXBERO.UI;
using TCG.CardPacks;
using TCG.Controller;
using TCG.EndOfBattle;
using TCG.Model;
using TCG.SceneLoading;
using TCG.Tests.Screens;
using TCG.Tests.Tutorial;
using TCG.Tests.UIFoundation;
using TCG.Tutorial;
using TCG.UI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace TCG.Tests.Battle
{
    public class EnduranceRunTests : ScreenTest
    {
        /// <summary>
        /// These fields are reassigned every time EnduranceMode loads, so after a reload they point
        /// at the new views.
        /// </summary>
        private EnduranceTiersViewController _tiers;
        private EnduranceCardCollectionViewController _deck;
        private PreviewCard _preview;
        private Button _battleButton, _resetButton, _deckButton;
        /// <summary>
        /// This is replaced every time BattleView loads, so it refers to the most recently loaded
        /// battle.
        /// </summary>
        private BattleScene<BattleControllerEndurance> _battle;

        /// <summary>
        /// A level 4 player with the eight cards of the default deck, past the tutorials, and the
        /// scenes the run goes through: the loading screen, Main, EnduranceMode and BattleView.
        /// </summary>
        private EnduranceController StartSession()
        {
            // Every name in TutorialController.Tutorials is written into the starting storage as a
            // finished tutorial.
            var tutorials = new Dictionary<string, object> { { "FinishedTutorials", StorageHelpers.SubList<string>.ToStorage(TutorialController.Tutorials) } };
            RootController.Create(BundledProperties, new Dictionary<string, object> { { "TutorialController", tutorials } });
            // This object is marked to survive scene loads and carries a web client component.
            var initializers = new GameObject("Initializers");
            initializers.AddComponent<DontDestroyOnLoad>();
            initializers.AddComponent<TCG.Webservice.WebClient>();
            UnityEngine.Random.InitState(5);
            var player = RootController.Instance.Player;
            // The assert on the next line pins 90 XP to level 4.
            player.AddXP(90);
            Assert.Equal(4, player.Level);
            // The owned cards are levelled to 4 because PlayTier expects every tier battle to be
            // won.
            PlayerCard.LevelupCards(player.FoundCardCollection, 4);

            TutorialScenes.LoadingScreens();
            TutorialScenes.MainView(data => { }, typeof(CampaignViewController));
            // The registered delegates run when the scene of that name is loaded, so each load
            // builds new objects.
            SceneManager.SceneContent["EnduranceMode"] = EnduranceModeScene;
            SceneManager.SceneContent["BattleView"] = () =>
            {
                _battle = new BattleScene<BattleControllerEndurance>(EnduranceEndOfBattle);
                // The controller object is set inactive and given to the entry point through its
                // _enduranceBattleController field. The entry object is activated only after that
                // field is set.
                _battle.Controller.gameObject.SetActive(false);
                var entry = SceneKit.Inactive("EntryPoint");
                entry.AddComponent<BattleSceneEntryPoint>().Set("_enduranceBattleController", _battle.Controller);
                entry.SetActive(true);
            };
            return RootController.Instance.EnduranceController;
        }

        private void EnduranceModeScene()
        {
            // The scene root stays inactive until every component and field below is in place.
            var scene = SceneKit.Inactive("EnduranceMode");
            var prefabs = SceneKit.Child(scene, "Prefabs");
            // The inactive Prefabs child keeps the templates, such as the tier prefab, out of the
            // visible views.
            prefabs.SetActive(false);
            _tiers = ScreenKit.Build<EnduranceTiersViewController>(scene, "Tiers")
                .Set("tierPrefab", ScreenKit.Build<EnduranceTierPresenter>(prefabs, "Tier"));
            // Each button is bound to its tiers-view handler. The returned buttons let the tests
            // check interactable and click them.
            _battleButton = ScreenKit.Bind(_tiers, "battleButton", _tiers.OnBattleClicked);
            _resetButton = ScreenKit.Bind(_tiers, "resetButton", _tiers.OnResetClicked);
            _deckButton = ScreenKit.Bind(_tiers, "deckButton", _tiers.OnDeckClicked);
            // This also hands out the preview card that confirms a use in the deck view.
            _deck = ScreenKit.CollectionView<EnduranceCardCollectionViewController>(scene, prefabs, out _preview);
            ScreenKit.Navigation(scene, _tiers, _deck);
            scene.AddComponent<EnduranceSceneEntryPoint>();
            scene.SetActive(true);
        }

        [Fact]
        public void FromTheUnlockAlertTwoTiersAreWonWithTheUsedCardsSwappedForUnusedOnesBetweenThem()
        {
            var endurance = StartSession();
            var player = RootController.Instance.Player;
            // The run begins in Main, whose campaign view leads to the endurance unlock alert.
            TutorialTest.WaitForLoad(() => RegularLoader.LoadScene("Main"));
            NavigationController.Instance.Show(ViewController.ViewType.Campaign);
            var unlocked = AlertController.Instance.GetAlert<EnduranceUnlockedAlert>();
            Assert.True(EngineLoop.RunUntil(() => unlocked.Status == AlertStatus.Shown, 5f));
            // Playing from the alert loads EnduranceMode, whose tiers view must then be shown with
            // one entry per tier.
            TutorialTest.WaitForLoad(unlocked.OnPlayClicked);
            Assert.Equal(ViewStatus.Shown, _tiers.ViewStatus);
            Assert.Equal(endurance.TierCount, _tiers.Tiers.Count);
            // The deck cannot be edited before the first tier is played.
            Assert.False(_deckButton.interactable);

            // Tier 1 (uneven): its pack goes into a slot; the victory screen, then the used cards.
            PlayTier();
            // After the first win the run moves to tier index 1. The uneven tier's pack lands in
            // card pack slot 0.
            Assert.Equal(1, endurance.CurrentTierIndex);
            Assert.Equal(endurance.UnevenPackTypeReward, RootController.Instance.CardPackController.GetPromise(0).Type);
            _battle.EndOfBattle.GetComponentInChildren<EnduranceVictoryScreenUnevenPresenter>().OnContinueButtonClicked();
            var usedCards = _battle.EndOfBattle.GetComponentInChildren<EnduranceUsedCardsScreenPresenter>();
            // The used-cards screen shows one bare card for each deck card the controller marks as
            // used.
            var used = endurance.EnduranceBattleDeck.FindAll(endurance.CardIsUsed);
            Assert.NotEmpty(used);
            Assert.Equal(used.Count, usedCards.GetComponentsInChildren<UIBareCardPresenter>().Length);

            // With a free slot the run goes to Main, where the pack is; the player comes back.
            TutorialTest.WaitForLoad(usedCards.OnContinueButtonClicked);
            TutorialTest.WaitForLoad(NavigationController.Instance.GetViewOfType<CampaignViewController>().OnEnduranceClicked);
            Assert.Equal(ViewStatus.Shown, _tiers.ViewStatus);
            // The battle stays off while the deck still holds used cards.
            Assert.False(_battleButton.interactable);

            // In the run's deck, each used card is swapped for an unused owned one; a used card
            // can't be chosen back into it.
            foreach (var name in new[] { "Guardian", "Alchemist", "Hunter", "Monk", "Sorceress", "Bard", "Dragon", "Phoenix" })
            {
                PlayerCard.LevelupCards(new List<PlayerCard> { player.AddCard(name, 1, CardFoundSource.Campaign) }, 4);
            }
            ScreenKit.Click(_deckButton);
            EngineLoop.Run(1f);
            Assert.Equal(ViewStatus.Shown, _deck.ViewStatus);
            foreach (var card in used)
            {
                // For each used card, an unused card that is not yet in the deck is selected and
                // Use is pressed. Clicking the used card then chooses it as the one to replace.
                // Finishing the preview's use animation applies the swap.
                var fresh = Presenters().First(p => !endurance.EnduranceBattleDeck.Contains(p.Card) && !endurance.CardIsUsed(p.Card));
                var freshCard = fresh.Card;
                fresh.OnCardClicked();
                fresh.OnUseClicked();
                Presenters().Single(p => p.Card == card).OnCardClicked();
                _preview.OnUseAnimationFinish();
                Assert.Contains(freshCard, endurance.EnduranceBattleDeck);
            }
            var usedInList = Presenters().First(p => p.Card == used[0]);
            usedInList.OnCardClicked();
            // A used card's use button stays hidden, so it cannot be put back into the deck.
            Assert.False(SceneKit.Get<GameObject>(usedInList, "useButton").activeSelf);
            Assert.DoesNotContain(used[0], endurance.EnduranceBattleDeck);
            _deck.OnBackClicked();
            EngineLoop.Run(1f);
            // Once every used card is swapped out, the deck is valid again and the battle button
            // is enabled.
            Assert.True(_battleButton.interactable);

            // Tier 2 (even): its pack can be rerolled for diamonds into one at least as good;
            // continuing collects it and the run returns to the tiers view.
            PlayTier();
            Assert.True(endurance.Completed);
            var even = _battle.EndOfBattle.GetComponentInChildren<EnduranceVictoryScreenEvenPresenter>();
            var won = endurance.EvenPackReward;
            long diamonds = player.Diamonds;
            // The reroll replaces the even reward with a new pack whose PackType is not lower and
            // costs 10 diamonds.
            even.OnRerollClicked();
            var rerolled = endurance.EvenPackReward;
            Assert.NotSame(won, rerolled);
            Assert.True(rerolled.Properties.PackType >= won.Properties.PackType);
            Assert.Equal(diamonds - 10, player.Diamonds);
            // The engine runs 1.5 seconds before the rerolled pack's first card effect is read and
            // the reward is collected.
            EngineLoop.Run(1.5f);
            var firstCard = (CardEffect)rerolled.Effects[0];
            var owned = player.GetCardByName(firstCard.Name);
            // If the card was not owned before, the baseline is 0, so afterwards its progress
            // equals the effect's amount.
            int progressBefore = owned != null ? owned.Progress : 0;
            even.OnContinueButtonClicked();
            // Continuing credits the pack and clears the even reward.
            Assert.Null(endurance.EvenPackReward);
            Assert.Equal(progressBefore + firstCard.Amount, player.GetCardByName(firstCard.Name).Progress);
            TutorialTest.WaitForLoad(_battle.EndOfBattle.GetComponentInChildren<EnduranceUsedCardsScreenPresenter>().OnContinueButtonClicked);
            Assert.Equal(ViewStatus.Shown, _tiers.ViewStatus);
            // After the last tier the run is completed and the battle button stays off.
            Assert.False(_battleButton.interactable);
            AssertNoExceptionLogged();
        }

        [Fact]
        public void AResetWithEnoughDiamondsStartsANewRunWithNoUsedCards_WithTooFewNothingIsSpent()
        {
            var endurance = StartSession();
            var player = RootController.Instance.Player;
            // Tier 1 won with a card used; leaving the scene for it destroyed that tiers view.
            TutorialTest.WaitForLoad(() => RegularLoader.LoadScene("EnduranceMode"));
            // The tier is won directly through the controller with the first deck card marked as
            // used. No battle scene is played.
            endurance.StartBattle();
            endurance.SetCardUsed(endurance.EnduranceBattleDeck[0].Name);
            endurance.BattleWon();
            TutorialTest.WaitForLoad(() => RegularLoader.LoadScene("EnduranceMode"));

            int cost = endurance.ResetCost;
            Assert.True(cost > 0);
            // Worked example: with D diamonds, spending D − cost + 1 leaves cost − 1, one short of
            // the reset.
            player.SpendDiamonds(player.Diamonds - cost + 1);
            ScreenKit.Click(_resetButton);
            // The refused reset spends nothing and keeps the run at tier 1 with its used card, so
            // the deck is still invalid.
            Assert.Equal(cost - 1, player.Diamonds);
            Assert.Equal(1, endurance.CurrentTierIndex);
            Assert.False(endurance.DeckIsValid());

            // Adding one diamond makes the balance exactly equal to the cost, so the reset spends
            // down to 0.
            player.AddDiamonds(1);
            ScreenKit.Click(_resetButton);
            Assert.Equal(0, player.Diamonds);
            Assert.Equal(0, endurance.CurrentTierIndex);
            Assert.True(endurance.HasStarted);
            // The reset starts a new run at tier 0 whose deck holds no used cards.
            Assert.True(endurance.DeckIsValid());
            Assert.True(_battleButton.interactable);
            AssertNoExceptionLogged();
        }

        [Fact]
        public void CardsFoundBeforeTheFirstBattleRaiseTheDifficultyAndTheTierRewardsWithIt()
        {
            var endurance = StartSession();
            // The run's difficulty is 0 before any card is added.
            Assert.Equal(0, endurance.CurrentDifficulty);
            // Twelve found cards open the second difficulty, whose first tier gives a silver pack.
            foreach (var name in new[] { "Guardian", "Alchemist", "Hunter", "Monk" })
            {
                RootController.Instance.Player.AddCard(name, 1, CardFoundSource.Campaign);
            }
            // Adding these four cards before the first battle raises the difficulty to 1.
            Assert.Equal(1, endurance.CurrentDifficulty);
            endurance.StartBattle();
            endurance.BattleWon();
            // At difficulty 1, winning the first tier rewards an EnduranceSilver pack.
            Assert.Equal(CardPackType.EnduranceSilver, endurance.UnevenPackTypeReward);
            AssertNoExceptionLogged();
        }

        private static List<BaseCollectionCardPresenter> Presenters()
        {
            // Only active presenters showing a card are kept, which skips the prefab templates and
            // empty presenters.
            return Object.FindObjectsOfType<BaseCollectionCardPresenter>().Where(p => p.gameObject.activeInHierarchy && p.Card != null).ToList();
        }

        /// <summary>
        /// The battle button loads the battle; the player plays what the energy allows until the
        /// victory screen shows.
        /// </summary>
        private void PlayTier()
        {
            // The click loads BattleView, and the new battle waits out its countdown before
            // IsStarted turns true.
            TutorialTest.WaitForLoad(() => ScreenKit.Click(_battleButton));
            Assert.True(EngineLoop.RunUntil(() => _battle.Controller.IsStarted, 6f));
            // Each step plays a card the energy allows until the battle ends, within its length
            // plus one second.
            Assert.True(EngineLoop.RunUntil(() =>
            {
                _battle.PlayAffordableCard();
                return _battle.Controller.IsEnded;
            }, _battle.Controller.BattleDurationInSeconds + 1f));
            Assert.True(_battle.RunToResult(10f));
            // Any of the endurance victory screens counts, so PlayTier serves both uneven and even
            // tiers.
            Assert.True(_battle.EndOfBattle.GetComponentInChildren<EnduranceVictoryScreenBasePresenter>() != null);
        }

        private static EndOfBattlePresenter EnduranceEndOfBattle(GameObject parent, BattleControllerEndurance controller)
        {
            // Builds the endurance end-of-battle hierarchy under the given parent and fills each
            // presenter's fields by name through Set. The same used-cards presenter is given to
            // both victory screens, and the controller is given to the defeat screen.
            var presenter = parent.AddComponent<EnduranceEndOfBattlePresenter>();
            var prefabs = BattleScene<BattleControllerEndurance>.Child(parent.transform, "Prefabs");
            // The inactive Prefabs child holds the bare card and reward card templates that the
            // screens copy.
            prefabs.SetActive(false);

            var usedCards = Screen<EnduranceUsedCardsScreenPresenter>(parent, "UsedCards");
            var cardPrefab = BattleScene<BattleControllerEndurance>.Child(prefabs.transform, "BareCard").AddComponent<UIBareCardPresenter>();
            // The frame and pack image sets are created as empty ScriptableObject instances.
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

            // The root presenter receives the uneven, even and defeat screens built above.
            Set(presenter, "victoryScreenUneven", uneven);
            Set(presenter, "victoryScreenEven", even);
            Set(presenter, "defeatScreen", defeat);

            // The profile bar gets animated coin and diamond counters, each with its own text
            // label.
            var profileBar = BattleScene<BattleControllerEndurance>.Child(parent.transform, "ProfileBar").AddComponent<ProfileBarPresenter>();
            Set(profileBar, "coins", Counter(profileBar.transform, "Coins"));
            Set(profileBar, "diamonds", Counter(profileBar.transform, "Diamonds"));
            Set(profileBar, "animator", profileBar.gameObject.AddComponent<Animator>());
            Set(profileBar, "canvasGroup", profileBar.gameObject.AddComponent<CanvasGroup>());
            return presenter;
        }

        /// <summary>
        /// Each screen object is set inactive before its component is added, so Unity defers that
        /// component's Awake until activation, after its fields are set.
        /// </summary>
        private static T Screen<T>(GameObject parent, string name) where T : MonoBehaviour
        {
            var screen = BattleScene<BattleControllerEndurance>.Child(parent.transform, name);
            screen.SetActive(false);
            return screen.AddComponent<T>();
        }

        /// <summary>
        /// Each counter is a NumberChangeAnimator whose label field gets a TextMeshProUGUI on the
        /// same object.
        /// </summary>
        private static NumberChangeAnimator Counter(Transform parent, string name)
        {
            var counter = BattleScene<BattleControllerEndurance>.Child(parent, name).AddComponent<NumberChangeAnimator>();
            Set(counter, "label", counter.gameObject.AddComponent<TextMeshProUGUI>());
            return counter;
        }

        /// <summary>
        /// Set forwards to SceneKit.Set, which assigns a named field on the target.
        /// </summary>
        private static void Set(object target, string field, object value)
        {
            SceneKit.Set(target, field, value);
        }
    }
}
