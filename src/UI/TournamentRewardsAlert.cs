/*
 * Shows a tournament's reward summary and, on continue, hands those rewards to the player with
 * animations. SetData must run first: it stores the reward list and tournament controller and
 * builds the summary rows. OnContinueClicked then starts one coroutine chain that blocks input,
 * claims pending coins and diamonds, and animates them into the profile bar. It then opens each
 * awarded pack one at a time, claims card rewards, restores input and hides the popup. Coins and
 * diamonds share one animation path, parameterised by AnimationInfo.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IXBERO.AlertSystem;
using IXBERO.AlertSystem.Animation;
using IXBERO.UI;
using TCG.CardPacks;
using TCG.Controller;
using TCG.Effects;
using TCG.ExtensionMethods;
using TCG.GameSparks;
using TCG.Model;
using TMPro;
using Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.UI
{
    public class TournamentRewardsAlert : Alert
    {
        [Header("Currency rewards")]
        [SerializeField] private GameObject coinsRoot;
        [SerializeField] private GameObject diamondsRoot;
        [SerializeField] private GameObject victoryPointsRoot;

        [Header("Card(pack) rewards")]
        [SerializeField] private Transform container;
        [SerializeField] private CardPackPresenter cardPackPrefab;
        [SerializeField] private RewardCardPresenter cardPrefab;

        [Header("Animations")]
        [SerializeField] private NumberChangeAnimator coinsField;
        [SerializeField] private NumberChangeAnimator diamondsField;
        [SerializeField] private NumberChangeAnimator victoryPointsField;
        [SerializeField] private CoinToGUISpawner flyingCoinsSpawner;
        [SerializeField] private CoinToGUISpawner flyingDiamondsSpawner;
        [SerializeField] private TweenerTrackBase flyingCoinTweener;
        [SerializeField] private TweenerTrackBase flyingDiamondTweener;
        [SerializeField] private ParticleSystem coinSparkles;
        [SerializeField] private ParticleSystem diamondSparkles;

        [Tooltip("The time it takes to award one currency type, from the moment the first flying currency is spawned till the moment the last flying currency reaches its destination.")]
        [SerializeField] private float awardCurrencyDuration;
        [Tooltip("The time between the start moments of currency animations. If smaller then awardCurrencyDuration, animations will animate concurrently.")]
        [SerializeField] private float awardCurrencyInterval;

        /// <summary>
        /// Looked up once in Awake; AwardRewards toggles its raycast blocking.
        /// </summary>
        private TournamentViewController _tournamentView;
        /// <summary>
        /// Shared card pack view that OpenCardPack shows over this popup for each awarded pack.
        /// </summary>
        private CardPackView _cardPackView;
        private TournamentController _controller;
        private Tournament _tournament;
        /// <summary>
        /// Set by SetData and read again when awarding, so SetData must run before
        /// OnContinueClicked.
        /// </summary>
        private List<Reward> _rewards;
        private AnimationInfo _coinAnimation;
        private AnimationInfo _diamondAnimation;

        /// <summary>
        /// Bundles what differs between coins and diamonds, so one
        /// StartCurrencyAnimation/AnimateCurrency path serves both. PlayerValue is a delegate, so
        /// every call reads the player's current total rather than a snapshot.
        /// </summary>
        private class AnimationInfo
        {
            public AnimationInfo() { }
            public System.Func<long> PlayerValue { get; set; }
            public System.Action<ProfileBarPresenter, long, long, float> AnimateProfileBar { get; set; }
            public System.Action<ProfileBarPresenter, bool> IgnoreUpdates { get; set; }
            public CoinToGUISpawner FlySpawner { get; set; }
            public TweenerTrackBase FlyTweener { get; set; }
            public NumberChangeAnimator ValueAnimator { get; set; }
        }

        /// <summary>
        /// The popup can't be dismissed except through the continue flow, which ends in Hide.
        /// </summary>
        public override bool Cancellable => false;

        protected override void Awake()
        {
            base.Awake();

            // Cached here because every later step that shows a pack or blocks input uses these
            // views.
            _cardPackView = NavigationController.Instance.GetViewOfType<CardPackView>();
            _tournamentView = NavigationController.Instance.GetViewOfType<TournamentViewController>();

            _coinAnimation = new AnimationInfo()
            {
                PlayerValue = () => RootController.Instance.Player.Coins,
                AnimateProfileBar = (ProfileBarPresenter bar, long from, long to, float duration) => bar.AnimateCoins(from, to, duration),
                IgnoreUpdates = (ProfileBarPresenter bar, bool value) => bar.IgnoreCoinUpdates = value,
                FlySpawner = flyingCoinsSpawner,
                FlyTweener = flyingCoinTweener,
                ValueAnimator = coinsField
            };

            _diamondAnimation = new AnimationInfo()
            {
                PlayerValue = () => RootController.Instance.Player.Diamonds,
                AnimateProfileBar = (ProfileBarPresenter bar, long from, long to, float duration) => bar.AnimateDiamonds(from, to, duration),
                IgnoreUpdates = (ProfileBarPresenter bar, bool value) => bar.IgnoreDiamondUpdates = value,
                FlySpawner = flyingDiamondsSpawner,
                FlyTweener = flyingDiamondTweener,
                ValueAnimator = diamondsField
            };
        }

        /// <summary>
        /// rewards.Key is the reward list and rewards.Value is the victory point amount, which is
        /// only displayed.
        /// </summary>
        public void SetData(KeyValuePair<List<Reward>, int> rewards)
        {
            _controller = RootController.Instance.GameSparksControllerGame.TournamentController;
            _rewards = rewards.Key;

            var coins = _rewards.TotalCoinReward();
            var diamonds = _rewards.TotalDiamondReward();
            var cards = _rewards.CardRewards();
            var cardPacks = _rewards.CardPackRewards();

            // Only fills the popup's fields; nothing is claimed until continue is clicked.
            SetCurrencyRewards(coins, diamonds, rewards.Value);
            SetCardPackAndCardRewards(cardPacks, cards);
        }

        public void OnContinueClicked()
        {
            StartCoroutine(AwardRewards());
        }

        private void SetCurrencyRewards(int rewardedCoins, int rewardedDiamonds, int rewardedVictoryPoints)
        {
            // A currency row is hidden when its amount is zero or negative.
            coinsRoot.SetActive(rewardedCoins > 0);
            diamondsRoot.SetActive(rewardedDiamonds > 0);
            victoryPointsRoot.SetActive(rewardedVictoryPoints > 0);

            // A duration of 0 makes each field show its reward total at once, with no count-up.
            coinsField.SetNumberChange(0f, rewardedCoins, 0f);
            diamondsField.SetNumberChange(0f, rewardedDiamonds, 0f);
            victoryPointsField.SetNumberChange(0f, rewardedVictoryPoints, 0f);
        }

        private void SetCardPackAndCardRewards(List<CardPackReward> rewardedCardPacks, List<CardReward> rewardedCards)
        {
            // Clears entries from an earlier SetData call so rows don't pile up when the popup is
            // reused.
            container.DestroyChildren();

            foreach (var rewardedCardPack in rewardedCardPacks)
            {
                var cardPackEntry = Instantiate(cardPackPrefab.gameObject);
                // Passing false keeps the prefab's local layout values under the container instead
                // of preserving world position.
                cardPackEntry.transform.SetParent(container, false);
                cardPackEntry.GetComponent<CardPackPresenter>().SetData(rewardedCardPack.PackType);
            }

            foreach (var rewardedCard in rewardedCards)
            {
                var cardPackEntry = Instantiate(cardPrefab.gameObject);
                cardPackEntry.transform.SetParent(container, false);
                cardPackEntry.GetComponent<RewardCardPresenter>().SetCard(rewardedCard.Card);
            }
        }

        private IEnumerator AwardRewards()
        {
            // Disable raycasts
            _tournamentView.CanvasGroup.blocksRaycasts = false;
            CanvasGroup.blocksRaycasts = false;
            UIBehaviourSingleton<TabBarController>.DoWith(bar => bar.CanvasGroup.blocksRaycasts = false);
            UIBehaviourSingleton<ProfileBarPresenter>.DoWith(bar => bar.CanvasGroup.blocksRaycasts = false);

            // The three steps run strictly in order, so packs open only after both currency
            // animations have finished.
            yield return AwardCurrencies();
            yield return AwardCardPacks();
            yield return AwardCards();

            // Enable raycasts
            UIBehaviourSingleton<ProfileBarPresenter>.DoWith(bar => bar.CanvasGroup.blocksRaycasts = true);
            UIBehaviourSingleton<TabBarController>.DoWith(bar => bar.CanvasGroup.blocksRaycasts = true);
            CanvasGroup.blocksRaycasts = true;
            _tournamentView.CanvasGroup.blocksRaycasts = true;

            // Hidden only after the last pack view has exited.
            Hide();
        }

        private IEnumerator AwardCurrencies()
        {
            // Each stays null when its currency added nothing; yielding null below just waits one
            // frame.
            Coroutine coinsAnimation = null, diamondsAnimation = null;
            var isFirst = true;

            // Claiming first means the player's total already includes the award when the
            // animation reads it. The returned count drives the animation.
            int coinsAdded = _controller.RewardsController.ApplyPendingCoinTournamentRewards();
            if (coinsAdded > 0)
            {
                // Whichever currency starts first runs at once, and the second waits
                // awardCurrencyInterval. So diamonds alone start without delay.
                coinsAnimation = StartCurrencyAnimation(coinsAdded, isFirst, _coinAnimation);
                isFirst = false;
            }

            int diamondsAdded = _controller.RewardsController.ApplyPendingDiamondTournamentRewards();
            if (diamondsAdded > 0)
            {
                diamondsAnimation = StartCurrencyAnimation(diamondsAdded, isFirst, _diamondAnimation);
                isFirst = false;
            }

            // Both animations were started before this point, so they can overlap, and this waits
            // for both to end.
            yield return coinsAnimation;
            yield return diamondsAnimation;
        }

        private Coroutine StartCurrencyAnimation(int awarded, bool isFirstAnimation, AnimationInfo anim)
        {
            // Rewinds the bar to the pre-reward value. For example, if coins are 500 after
            // claiming 200, the bar shows 300.
            long before = anim.PlayerValue() - awarded;
            // Temporary silence 'UpdateCoins'
            UIBehaviourSingleton<ProfileBarPresenter>.DoWith(
                bar =>
                {
                    // Silences the bar's own updates so it doesn't jump to the new total before
                    // the flying currency lands.
                    anim.IgnoreUpdates(bar, true);
                    anim.AnimateProfileBar(bar, before, before, 0f);
                });

            return StartCoroutine(AnimateCurrency(awarded, !isFirstAnimation, anim));
        }

        private IEnumerator AnimateCurrency(int awarded, bool delay, AnimationInfo anim)
        {
            // Same arithmetic as in StartCurrencyAnimation. With a total of 500 and 200 awarded,
            // it counts from 300 to 500.
            long to = anim.PlayerValue(), from = to - awarded;

            if (delay)
            {
                yield return new WaitForSeconds(awardCurrencyInterval);
            }

            // <fly duration>
            float flyDuration = anim.FlyTweener.Delay + anim.FlyTweener.Duration;
            // Started, not yielded, so spawning and the popup field's count run alongside the
            // waits below.
            StartCoroutine(SpawnAndCountDownCurrency(awarded, anim));
            yield return new WaitForSeconds(flyDuration);
            UIBehaviourSingleton<ProfileBarPresenter>.DoWith(bar => anim.AnimateProfileBar(bar, from, to, awardCurrencyDuration));
            yield return new WaitForSeconds(awardCurrencyDuration);
            // </fly duration>

            UIBehaviourSingleton<ProfileBarPresenter>.DoWith(
                bar =>
                {
                    // Re-reads the total in case it changed during the animation, then re-enables
                    // updates and snaps the bar to that value.
                    to = anim.PlayerValue();
                    anim.IgnoreUpdates(bar, false);
                    anim.AnimateProfileBar(bar, to, to, 0f);
                });
        }

        /// <summary>
        /// Keeps the spawner active for exactly as long as the popup field's animation runs
        /// (awardCurrencyDuration), then deactivates it.
        /// </summary>
        private IEnumerator SpawnAndCountDownCurrency(int awarded, AnimationInfo anim)
        {
            // The coin spawner spawns coins for X amount of seconds and manages them itself
            anim.FlySpawner.gameObject.SetActive(true);
            anim.ValueAnimator.SetNumberChange(awarded, 0f);
            yield return anim.ValueAnimator.Animate(awardCurrencyDuration, null);
            anim.FlySpawner.gameObject.SetActive(false);
        }

        /// <summary>
        /// Each pack reward is claimed and fully opened before the next is claimed. A null result
        /// from the claim is skipped by OpenCardPack.
        /// </summary>
        public IEnumerator AwardCardPacks()
        {
            foreach (var cardPackReward in _rewards.CardPackRewards())
            {
                var pack = _controller.RewardsController.ApplyPendingCardPackTournamentReward(cardPackReward.PackType);
                yield return OpenCardPack(pack);
            }
        }

        public IEnumerator AwardCards()
        {
            // Sums amounts per card name. For example, rewards ("X", 2) and ("X", 1) give X → 3.
            var cardAmounts = _rewards.CardRewards()
                .Fold(new Dictionary<string, int>(),
                    (reward, dict) =>
                    {
                        if (dict.ContainsKey(reward.Name))
                        {
                            dict[reward.Name] += reward.Amount;
                        }
                        else
                        {
                            dict[reward.Name] = reward.Amount;
                        }

                        return dict;
                    });
            // Only the names are used, so each distinct card name is claimed once.
            foreach (var cardName in cardAmounts.Keys)
            {
                _controller.RewardsController.ApplyPendingCardTournamentReward(cardName);
            }
            // Claims happen synchronously; the coroutine form just lets AwardRewards yield it like
            // the other steps.
            yield break;
        }

        public IEnumerator OpenCardPack(CardPack cardPack)
        {
            if (cardPack == null)
            {
                yield break;
            }

            var done = false;

            // Sparkles pause while the pack view covers the popup and resume when it closes.
            coinSparkles.Stop();
            diamondSparkles.Stop();

            _cardPackView.gameObject.SetActive(true);
            _cardPackView.SetViewStatus(ViewStatus.Showing);
            // The callback hides the popup (alpha 0) and the alert overlay only after the open
            // transition finishes. It leaves the view marked Shown.
            _cardPackView.ShowOpenTransition(animation =>
            {
                CanvasGroup.alpha = 0f;
                AlertController.Instance.Overlay.SetActive(false);
                _cardPackView.SetViewStatus(ViewStatus.Shown);
            });

            _cardPackView.OpenPack(cardPack);
            // The exit action is the only thing that sets done, so the wait below lasts until the
            // user leaves the pack view.
            _cardPackView.SetActionAfterExit(() => { done = true; });

            yield return new WaitUntil(() => done);

            // Steps through Hiding to Hidden at once, with no hide transition, before deactivating
            // the view.
            _cardPackView.SetViewStatus(ViewStatus.Hiding);
            _cardPackView.SetViewStatus(ViewStatus.Hidden);
            _cardPackView.gameObject.SetActive(false);

            CanvasGroup.alpha = 1f;

            coinSparkles.Play();
            diamondSparkles.Play();

            // Restores the overlay that the open-transition callback turned off.
            AlertController.Instance.Overlay.SetActive(true);
        }
    }
}
