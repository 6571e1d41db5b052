/*
 * Shows one league of a tournament: its icon, trophy threshold, diamond reward and card pack
 * rewards. Collected rewards use the checked material, and the highest awarded league gets the
 * selected background sprites. The parent list calls SetAnimationData once after creating the
 * presenter and then calls SetData. Later it runs AwardDiamonds, AwardCardPacks and FlipAndUpdate
 * in that order to pay out pending rewards: diamonds fly to the HUD, each card pack flies to a
 * target and is opened in the card pack view, and a half-turn flip refreshes the display while the
 * panel is edge-on. Card pack presenters are pooled and reused across refreshes.
 */
using System;
using System.Collections;
using IXBERO.Localization;
using TCG.CardPacks;
using TCG.Controller;
using TCG.Model;
using IXBERO.AlertSystem.Animation;
using IXBERO.UI;
using TCG.Effects;
using TCG.ExtensionMethods;
using TCG.GameSparks;
using Tweening;
using UnityEngine;
using Image = UnityEngine.UI.Image;
using TMPro;

namespace TCG.UI
{
    /// <summary>
    /// SetAnimationData must run before SetData, because UpdateData assigns the checked and
    /// unchecked materials and FillCardPackList gives each new pack its move target from fields
    /// that SetAnimationData fills.
    /// </summary>
    public class LeaguePresenter : MonoBehaviour
    {
        [SerializeField, Header("Backgrounds")]
        private Image backgroundImage;

        [SerializeField]
        private Sprite selectedSprite;

        [SerializeField]
        private Sprite nonSelectedSprite;

        /// <summary>
        /// All inset images switch together between the selected and non-selected inset sprites.
        /// </summary>
        [SerializeField]
        private Image[] insetImages;

        [SerializeField]
        private Sprite selectedInsetSprite;

        [SerializeField]
        private Sprite nonSelectedInsetSprite;

        [SerializeField, Header("League elements")]
        private Image leagueIcon;

        /// <summary>
        /// This array is indexed by the tournament's icon index for the league, clamped to its
        /// bounds.
        /// </summary>
        [SerializeField]
        private SpriteArray leagueIcons;
        
        [SerializeField]
        private Image trophyIcon;

        [SerializeField]
        private TextMeshProUGUI trophyBoundary;

        [SerializeField]
        private Image diamondsIcon;

        [SerializeField]
        private TextMeshProUGUI diamondsReward;

        [SerializeField]
        private RectTransform cardPackList;

        [SerializeField]
        private CardPackRewardPromisePresenter cardPackRewardPrefab;

        /// <summary>
        /// This object is shown only when the league has both a diamond reward and card pack
        /// rewards.
        /// </summary>
        [SerializeField]
        private GameObject rewardOffset;

        [SerializeField]
        private GameObject rewardsCheckmark;

        [SerializeField, Header("Animations")]
        private GameObject animationRoot;

        [SerializeField]
        private GameObject particleRoot;

        /// <summary>
        /// The track's end point is the diamond HUD position passed to SetAnimationData, and its
        /// Duration also sets how long AwardDiamonds waits for diamonds to land.
        /// </summary>
        [SerializeField]
        private TransformToTargetTweenerTrack flyingDiamondTrack;

        [SerializeField]
        private CoinToGUISpawner flyingDiamondsSpawner;

        /// <summary>
        /// Seconds the spawner stays active, which is also the length of the profile bar's diamond
        /// count-up.
        /// </summary>
        [SerializeField]
        private float flyingDiamondsSpawnDuration;

        /// <summary>
        /// Maps normalized time 0..1 to a flip angle in degrees; values above 90 are mirrored back
        /// by FlipAndUpdate.
        /// </summary>
        [SerializeField]
        private AnimationCurve flipCurve;

        [SerializeField]
        private float flipDuration;

        /// <summary>
        /// After a flip with particles, the routine waits for each of these systems to stop before
        /// it hides particleRoot.
        /// </summary>
        [SerializeField]
        private ParticleSystem[] flipParticles;

        /// <summary>
        /// The league this presenter represents
        /// </summary>
        private League _league;

        /// <summary>
        /// The tournament controller
        /// </summary>
        private TournamentController _tournamentController;

        /// <summary>
        /// The transform that holds the position where card packs should end
        /// </summary>
        private Transform _cardPackEndPosition;

        /// <summary>
        /// The container for flying animations
        /// </summary>
        private RectTransform _flyingEffectsParent;

        /// <summary>
        /// The view of the card pack
        /// </summary>
        private CardPackView _cardPackView;

        /// <summary>
        /// The material used when the reward is collected
        /// </summary>
        private Material _checkedMaterial;

        /// <summary>
        /// The material used for non-collected rewards
        /// </summary>
        private Material _uncheckedMaterial;

        /// <summary>
        /// The presenters of the card pack rewards
        /// </summary>
        private readonly System.Collections.Generic.List<CardPackRewardPromisePresenter> _cardPackPresenters = new System.Collections.Generic.List<CardPackRewardPromisePresenter>();

        /// <summary>
        /// The controller managing the turn based rewards
        /// </summary>
        private TournamentController TournamentController
        {
            get
            {
                if (_tournamentController == null)
                {
                    // The controller is fetched on first use, so it does not have to exist when
                    // the presenter is created.
                    _tournamentController = RootController.Instance.GameSparksControllerGame.TournamentController;
                }
                return _tournamentController;
            }
        }

        private void Awake()
        {
            // The card pack view is looked up once here, and OpenCardPack reuses it for every
            // pack.
            _cardPackView = UIBehaviourSingleton<NavigationController>.Instance.GetViewOfType<CardPackView>();
        }

        private void OnEnable()
        {
            // The spawner and particles start hidden, so they appear only while an award or flip
            // animation runs.
            flyingDiamondsSpawner.gameObject.SetActive(false);
            particleRoot.SetActive(false);
        }

        /// <summary>
        /// Set the animation objects that are used for flying animations
        /// </summary>
        /// <param name="diamondEndPosition"> The position to which the diamonds should move at the end </param>
        /// <param name="flyingEffectsParent"> The container for flying animations </param>
        /// <param name="cardPackEndPosition"> The position to which the cardpacks should move to at the end </param>
        /// <param name="checkedMaterial"> The material used when the reward is collected </param>
        /// <param name="uncheckedMaterial"> The material used for non-collected rewards </param>
        public void SetAnimationData(Transform diamondEndPosition, RectTransform flyingEffectsParent,
            Transform cardPackEndPosition, Material checkedMaterial, Material uncheckedMaterial)
        {
            _flyingEffectsParent = flyingEffectsParent;
            _cardPackEndPosition = cardPackEndPosition;
            _checkedMaterial = checkedMaterial;
            _uncheckedMaterial = uncheckedMaterial;

            // Diamonds fly to the HUD position, and the spawned diamonds are parented under the
            // shared flying effects container.
            flyingDiamondTrack.SetToValue(diamondEndPosition);
            flyingDiamondsSpawner.SetTargetParent(_flyingEffectsParent);
        }

        /// <summary>
        /// Set the tournament league this presenter presents
        /// </summary>
        /// <param name="league"> The tournament league the presenter will show </param>
        /// <param name="isLoggedInAndEntered"> Whether the player is logged in and has entered the tournament </param>
        public void SetData(League league, bool isLoggedInAndEntered)
        {
            _league = league;
            // When isLoggedInAndEntered is false, no reward is drawn as collected and the league
            // is never drawn as selected.
            UpdateData(isLoggedInAndEntered);
        }

        /// <summary>
        /// Animate & award the diamonds if the player has diamond league rewards
        /// </summary>
        public IEnumerator AwardDiamonds()
        {
            // This call returns how many diamonds were added; zero or fewer skips the animation
            // and leaves the display unchanged.
            int diamondsAdded = TournamentController.RewardsController.ApplyPendingDiamondLeagueRewards();
            if (diamondsAdded <= 0)
            {
                yield break;
            }
            // The player's balance already includes the added diamonds, so the count-up starts
            // below it: a balance of 150 with 50 added animates from 100 to 150.
            long to = RootController.Instance.Player.Diamonds;
            long from = to - diamondsAdded;

            flyingDiamondsSpawner.gameObject.SetActive(true);

            // Animate flying diamonds & increased currency
            float flyTime = flyingDiamondTrack.Duration;
            // The profile bar count-up runs in a separate coroutine that gets the flight duration,
            // so it proceeds alongside the spawning and waiting below.
            StartCoroutine(Invoker.ActionRoutine.InvokeAction(
                () =>
                {
                    UIBehaviourSingleton<ProfileBarPresenter>.Instance.AnimateDiamonds(from, to, flyingDiamondsSpawnDuration);
                },
                flyTime));

            flyingDiamondsSpawner.gameObject.SetActive(true);

            // Diamonds spawn for flyingDiamondsSpawnDuration, and then the routine waits one
            // flight duration so the last ones can land before the reward is marked collected.
            yield return new WaitForSeconds(flyingDiamondsSpawnDuration);

            flyingDiamondsSpawner.gameObject.SetActive(false);

            yield return new WaitForSeconds(flyTime);

            // The collected look is a checked icon with the amount text hidden, the same as
            // UpdateData shows for an already collected league.
            diamondsIcon.material = _checkedMaterial;
            diamondsReward.gameObject.SetActive(false);
        }

        /// <summary>
        /// Animate & award any card pack rewards
        /// </summary>
        public IEnumerator AwardCardPacks()
        {
            // Packs are handled one at a time: each is moved, awarded, opened and reset before the
            // next one starts.
            foreach (var cardPack in _cardPackPresenters)
            {
                // Wait for card pack moving animation
                {
                    // The handler is declared as null first so the lambda can refer to itself and
                    // unsubscribe, which leaves no subscription behind for the next play of this
                    // tweener.
                    Tweener.FinishedPlayingEventHandler handler = null;
                    bool animationFinished = false;
                    handler = tweener =>
                    {
                        cardPack.Tweener.FinishedPlaying -= handler;
                        animationFinished = true;
                    };

                    cardPack.Tweener.FinishedPlaying += handler;

                    // The pack image is moved under the flying effects container and keeps its
                    // world position, so the tween starts from where the pack sits in the list.
                    cardPack.CardPackImage.transform.SetParent(_flyingEffectsParent, true);
                    cardPack.Tweener.gameObject.SetActive(true);
                    cardPack.Tweener.Play();
                    yield return new WaitUntil(() => animationFinished);
                }

                // Award card pack & wait for it to open
                CardPack pack = TournamentController.RewardsController.ApplyPendingCardPackLeagueReward(cardPack.Reward.PackType);
                // If the controller returns no pack, OpenCardPack ends at once and the reset below
                // still runs.
                yield return OpenCardPack(pack);

                // Reset card pack
                cardPack.Tweener.gameObject.SetActive(false);
                // The image is returned to its own presenter, and its local position and scale are
                // zeroed and reset to undo the tween before it is marked collected.
                cardPack.CardPackImage.transform.SetParent(cardPack.transform, true);
                cardPack.CardPackImage.transform.localPosition = Vector3.zero;
                cardPack.CardPackImage.transform.localScale = Vector3.one;
                cardPack.CardPackImage.material = _checkedMaterial;
            }
        }

        /// <summary>
        /// Animate the card pack opening
        /// </summary>
        /// <param name="cardPack"> The card pack to be opened </param>
        public IEnumerator OpenCardPack(CardPack cardPack)
        {
            // A null pack shows nothing and returns at once.
            if (cardPack == null)
            {
                yield break;
            }

            bool cardPackOpened = false;

            _cardPackView.gameObject.SetActive(true);
            _cardPackView.SetViewStatus(ViewStatus.Showing);
            // The status moves to Shown only when the open transition reports completion.
            _cardPackView.ShowOpenTransition(animation => { _cardPackView.SetViewStatus(ViewStatus.Shown); });
            _cardPackView.OpenPack(cardPack);
            // The routine resumes only when the view fires its exit action; the flag is local, so
            // each call waits on its own pack.
            _cardPackView.SetActionAfterExit(() => { cardPackOpened = true; });
            yield return new WaitUntil(() => cardPackOpened);

            // Hiding and Hidden are set back to back and the view is deactivated at once, without
            // a hide transition.
            _cardPackView.SetViewStatus(ViewStatus.Hiding);
            _cardPackView.SetViewStatus(ViewStatus.Hidden);
            _cardPackView.gameObject.SetActive(false);
        }

        /// <summary>
        /// Rotates the object 180 degree around the x-axis and activates the particleRoot & updates data 
        /// if specified.
        /// </summary>
        /// <param name="triggerParticles"> If true, activate the particleRoot. </param>
        public IEnumerator FlipAndUpdate(bool triggerParticles)
        {
            // Particles are shown only when the caller asks for them; FinishLeague asks for them
            // on the next league's flip.
            if(triggerParticles)
            {
                particleRoot.SetActive(true);
            }

            float normalizedTime = 0;
            // Progress is measured with Time.time and divided by flipDuration, so the flip length
            // does not depend on frame rate.
            float start = Time.time;
            bool updated = false;
            while (normalizedTime < 1)
            {
                float rot;
                float x;
                
                // The curve value is the angle. Past 90 it is mirrored as 180 - x, so as x goes
                // from 0 to 180 the root turns edge-on and back; x = 120 gives a rotation of 60.
                rot = x = flipCurve.Evaluate(normalizedTime);

                if (x > 90)
                {
                    rot = 180 - x;
                }
                animationRoot.transform.localRotation = Quaternion.Euler(rot, 0, 0);
                // The data is refreshed once, at the edge-on point, so the change is hidden from
                // view. If the curve never reaches 90, no refresh happens.
                if (x >= 90 && !updated)
                {
                    UpdateData(true);
                    updated = true;
                }

                yield return null;
                // Time is sampled after the yield and the loop stops once it reaches 1, so the
                // curve's final value may never be applied; the rotation reset below covers that.
                normalizedTime = (Time.time - start) / flipDuration;
            }

            animationRoot.transform.localRotation = Quaternion.Euler(0, 0, 0);

            if (triggerParticles)
            {
                for (int i = 0, n = flipParticles.Length; i < n; ++i)
                {
                    // The systems are awaited in array order, and each must stop before the next
                    // is checked.
                    yield return new WaitUntil(() => flipParticles[i].isStopped);
                }

                particleRoot.SetActive(false);
            }
        }

        /// <summary>
        /// Update the visual representation for the current state.
        /// </summary>
        private void UpdateData(bool isLoggedInAndEntered)
        {
            Tournament currentTournament = TournamentController.CurrentTournament;
            // A league counts as collected when its index is below HighestAwardedLeague and the
            // player is entered; with a highest value of 2, leagues 0 and 1 are collected and
            // league 2 is selected.
            bool isRewardCollected = _league.Index < TournamentController.RewardsController.HighestAwardedLeague &&
                                     isLoggedInAndEntered;

            // The icon index is clamped, so an out-of-range index shows the first or last sprite
            // instead of throwing.
            leagueIcon.sprite = leagueIcons[Mathf.Clamp(currentTournament.LeagueIconIndex(_league), 0, leagueIcons.Length - 1)];
            leagueIcon.material = isRewardCollected ? _checkedMaterial : _uncheckedMaterial;

            // Set the trophy boundary
            TextLocalizer.SetOriginalText(trophyBoundary, Localization.Integer(_league.MinimumTrophies));
            trophyIcon.material = isRewardCollected ? _checkedMaterial : _uncheckedMaterial;

            // Update background images based on the state of the league
            if (_league.Index == TournamentController.RewardsController.HighestAwardedLeague
                && isLoggedInAndEntered)
            {
                // Only the league whose index equals HighestAwardedLeague gets the selected
                // sprites.
                backgroundImage.sprite = selectedSprite;

                foreach (var insetImage in insetImages)
                {
                    insetImage.sprite = selectedInsetSprite;
                }
            }
            else
            {
                backgroundImage.sprite = nonSelectedSprite;
                foreach (var insetImage in insetImages)
                {
                    insetImage.sprite = nonSelectedInsetSprite;
                }
            }

            // Set rewards
            bool hasDiamonds = SetDiamondReward(isRewardCollected);
            bool hasCardPacks = FillCardPackList(isRewardCollected);

            // Don't show offset if there's only diamonds but no card pack rewards
            rewardOffset.SetActive(hasDiamonds && hasCardPacks);
            
            // The checkmark uses the same collected test as the materials above.
            rewardsCheckmark.SetActive(isRewardCollected);
        }

        /// <summary>
        /// Sets the data for the league diamond reward
        /// </summary>
        /// <param name="isChecked"> If true, the rewards have been already collected </param>
        /// <returns> Whether the reward has diamonds or not </returns>
        private bool SetDiamondReward(bool isChecked)
        {
            // A reward of zero or less hides the diamond icon and reports that there is no diamond
            // reward.
            int diamondReward = _league.DiamondReward;
            diamondsIcon.gameObject.SetActive(diamondReward > 0);
            if (diamondReward > 0)
            {
                // The amount text is hidden once collected and is written only while it is
                // visible.
                diamondsReward.gameObject.SetActive(!isChecked);
                if (!isChecked)
                {
                    TextLocalizer.SetOriginalText(diamondsReward, Localization.Integer(diamondReward));
                }
                diamondsIcon.material = isChecked ? _checkedMaterial : _uncheckedMaterial;
            }
            return diamondReward > 0;
        }

        /// <summary>
        /// Creates the correct amount of card pack prefabs and assigns their data from the league
        /// </summary>
        /// <param name="isChecked"> If true, the rewards have been already collected </param>
        /// <returns> Whether there are any card packs </returns>
        private bool FillCardPackList(bool isChecked)
        {
            System.Collections.Generic.List<CardPackReward> rewards = _league.CardPackRewards;

            int rewardsCount = rewards.Count;

            // Destroy extra presenters
            for (int i = _cardPackPresenters.Count - 1; i >= rewardsCount; i--)
            {
                // Trimming from the end keeps the remaining presenters lined up with the reward
                // indices.
                Destroy(_cardPackPresenters[i].gameObject);
                _cardPackPresenters.RemoveAt(i);
            }

            // Create new presenters if needed
            for (int i = 0, n = _cardPackPresenters.Count; i < rewardsCount; i++)
            {
                // n is the count after trimming, so only indices past it create new presenters.
                // Every presenter, new or reused, then gets its reward and material.
                if (i >= n)
                {
                    var newPresenter = Instantiate(cardPackRewardPrefab);
                    _cardPackPresenters.Add(newPresenter);
                    // This uses _cardPackEndPosition, so it relies on SetAnimationData having
                    // already run.
                    newPresenter.MoveTrack.SetToValue(_cardPackEndPosition);
                    // Passing false for worldPositionStays lets the list layout place the new
                    // pack.
                    newPresenter.transform.SetParent(cardPackList, false);
                }

                _cardPackPresenters[i].SetReward(rewards[i]);
                _cardPackPresenters[i].CardPackImage.material = isChecked ? _checkedMaterial : _uncheckedMaterial;
            }

            return rewardsCount > 0;
        }

        public override string ToString()
        {
            // The trophy boundary text tells presenters apart when they are logged.
            return "LeaguePresenter " + trophyBoundary.text;
        }
    }
}
