/*
 * Builds a scrolling list of league presenters for a tournament, with the highest league at the
 * top. It also runs the end-of-league sequence: scroll to a league, pay out its diamonds and card
 * packs, flip it, then flip and scroll to the next league. Awake makes two copies of the grayscale
 * material, one with the GRAYSCALE keyword on for collected rewards and one with it off, and every
 * league presenter shares them. SetData reuses existing presenters, creates missing ones and then
 * sets the scroll position. League index i sits at list position Leagues.Count - 1 - i.
 */
using System.Collections;
using System.Collections.Generic;
using TCG.Controller;
using TCG.ExtensionMethods;
using TCG.GameSparks;
using TCG.Model;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.UI
{
    /// <summary>
    /// _leaguePresenters is kept in list order, so position 0 holds the last league; GetPresenter
    /// and FillLeaguesList both rely on this reversed mapping.
    /// </summary>
    public class LeaguesPresenter : MonoBehaviour
    {

        /// <summary>
        /// The parent object for the league presenters
        /// </summary>
        [SerializeField]
        private RectTransform leagueList;
        /// <summary>
        /// The league prefab to create the list from
        /// </summary>
        [SerializeField]
        private LeaguePresenter leaguePrefab;

        [SerializeField]
        private Material grayscaleMaterial;

        [SerializeField]
        private ScrollToPosition scroller;

        [SerializeField]
        private Transform diamondHudPosition;

        [SerializeField]
        private RectTransform flyingCurrenciesTransform;

        /// <summary>
        /// The position of the screen center
        /// </summary>
        [SerializeField]
        private Transform screenCenterPosition;
             
        /// <summary>
        /// The maximum duration of the scroll to league animation.
        /// </summary>
        [SerializeField]
        private float scrollToRewardsMaxDuration;
        
        /// <summary>
        /// The maximum duration of the scroll after flipping animation.
        /// </summary>
        [SerializeField]
        private float scrollToNextLeagueMaxDuration;

        /// <summary>
        /// Seconds between starting the scroll to the next league and flipping it.
        /// </summary>
        [SerializeField]
        private float flipDelay;

        /// <summary>
        /// The material used for rewards collected
        /// </summary>
        private Material _checkedMaterial;

        /// <summary>
        /// The material used for rewards not collected
        /// </summary>
        private Material _uncheckedMaterial;

        /// <summary>
        /// The displayed tournament
        /// </summary>
        private Tournament _tournament;

        /// <summary>
        /// The tournament controller
        /// </summary>
        private TournamentController _tournamentController;
        
        /// <summary>
        /// The presenters of the league rewards
        /// </summary>
        private readonly System.Collections.Generic.List<LeaguePresenter> _leaguePresenters = new System.Collections.Generic.List<LeaguePresenter>();

        /// <summary>
        /// The tournament controller gets initialized the first time it's accessed
        /// </summary>
        private TournamentController TournamentController
        {
            get
            {
                if (_tournamentController == null)
                {
                    _tournamentController = RootController.Instance.GameSparksControllerGame.TournamentController;
                }
                return _tournamentController;
            }
        }

        /// <summary>
        /// Coroutine that runs the scroll to league animation
        /// </summary>
        private IEnumerator _scrollToLeagueRoutine;

        private void Awake()
        {
            // Initialize color manipulation materials based on the given "Grayscale" material
            _checkedMaterial = new Material(grayscaleMaterial);
            // Each material is a new copy, so toggling the keyword leaves the shared asset
            // untouched.
            _checkedMaterial.EnableKeyword("GRAYSCALE");

            _uncheckedMaterial = new Material(grayscaleMaterial);
            _uncheckedMaterial.DisableKeyword("GRAYSCALE");
        }

        /// <summary>
        /// Resets the tournament in presenter and destroys the league presenters
        /// </summary>
        public void Reset()
        {
            _tournament = null;
            // Every child of the list is destroyed and the list is cleared, so the next SetData
            // creates all presenters fresh.
            leagueList.DestroyChildren();
            _leaguePresenters.Clear();
        }

        /// <summary>
        /// Sets the data of the tournament to be presented
        /// </summary>
        /// <param name="tournament"> The tournament that is being presented </param>
        public void SetData(Tournament tournament)
        {
            _tournament = tournament;
            FillLeaguesList();
        }

        /// <summary>
        /// Scrolls the league list to the given league followed by awarding the diamonds and card packs.
        /// </summary>
        /// <param name="leagueIndex"> The league to scroll to </param>
        public IEnumerator FinishLeague(int leagueIndex)
        {
            LeaguePresenter presenter = GetPresenter(leagueIndex);
            // This is null when leagueIndex is the top league, which skips the scroll-to-next
            // part.
            LeaguePresenter nextPresenter = GetPresenter(leagueIndex + 1);
            
            // Stop coroutine that might be trying to scroll somewhere else
            if (_scrollToLeagueRoutine != null)
            {
                // A still pending initial scroll from FillLeaguesList is stopped so it does not
                // compete with the scroll below.
                StopCoroutine(_scrollToLeagueRoutine);
            }
            
            // Wait for the scrolling animation
            yield return ScrollToLeague(presenter, scrollToRewardsMaxDuration);
            
            // Animate the diamonds
            yield return presenter.AwardDiamonds();

            // Animate the card pack rewards
            yield return presenter.AwardCardPacks();

            // Flip animation
            StartCoroutine(presenter.FlipAndUpdate(false));

            // Scroll to next league
            if (nextPresenter != null)
            {
                // The scroll and the next league's flip run together: the scroll starts, the flip
                // follows after flipDelay, and the routine then waits for the scroll to end. The
                // finished league's own flip is not awaited.
                Coroutine scrollRoutine = StartCoroutine(ScrollToLeague(nextPresenter, scrollToNextLeagueMaxDuration));
                yield return new WaitForSeconds(flipDelay);
                yield return nextPresenter.FlipAndUpdate(true);
                yield return scrollRoutine;
            }
        }

        /// <summary>
        /// Scrolls the league list over time to the given league presenter's midpoint in the scroll frame
        /// </summary>
        /// <param name="presenter"> The league presenter to scroll to </param>
        /// <param name="maxDuration"> The maximum time of the scroll animation </param>
        public IEnumerator ScrollToLeague(LeaguePresenter presenter, float maxDuration)
        {
            // User scrolling cannot cancel this animated scroll, and the previous setting is
            // restored after the wait.
            bool oldValue = scroller.CancelOnUserScroll;
            scroller.CancelOnUserScroll = false;

            // Figure out the difference between the current and target normalized position on Y-axis
            Vector2 target = scroller.Clamp(scroller.GetCenterTarget(presenter.transform as RectTransform));
            Vector2 current = scroller.GetComponent<ScrollRect>().normalizedPosition;
            // Normalized positions lie in [0,1], so diff is the distance minus 1 and falls in
            // [-1,0].
            float diff = Mathf.Abs(target.y - current.y) - 1;
            
            // Transform the difference to scroll animation time: 
            //   magnitude of the diff has significant effect (distance * duration = constant velocity) and
            //   shave off velocity at close distances by exponentiating the diff. 
            float duration = (diff * diff * diff + 1) * maxDuration;
            
            // Duration works out to (1 - (1 - d)³) × maxDuration for distance d. For example, d =
            // 0.5 gives 0.875 × max, d = 1 gives max and d = 0 gives 0.
            scroller.ScrollTo(target, duration);
            // The routine waits the computed time rather than for a completion signal from the
            // scroller.
            yield return new WaitForSeconds(duration);

            scroller.CancelOnUserScroll = oldValue;
        }

        /// <summary>
        /// Retrieves the league presenter based on its index in the tournament
        /// </summary>
        /// <param name="leagueIndex"> The index of the league. 0 being the first </param>
        /// <returns> The corresponding league presenter. Null if out of bounds </returns>
        private LeaguePresenter GetPresenter(int leagueIndex)
        {
            // With 5 leagues, index 0 maps to position 4 at the bottom, index 4 maps to position
            // 0, and index 5 maps to -1 and returns null.
            int index = _tournament.Leagues.Count - leagueIndex - 1;
            if (index < 0 || index >= _leaguePresenters.Count)
            {
                return null;
            }
            return _leaguePresenters[index];
        }

        /// <summary>
        /// Spawns all the leagues from the tournament and sorts them in correct order.
        /// </summary>
        private void FillLeaguesList()
        {
            System.Collections.Generic.List<League> leagues = _tournament.Leagues;

            int leaguesCount = leagues.Count;

            // Destroy extra presenters
            int lastIndex = leaguesCount - 1;
            for (int i = _leaguePresenters.Count - 1; i > lastIndex; i--)
            {
                Destroy(_leaguePresenters[i].gameObject);
                _leaguePresenters.RemoveAt(i);
            }

            LeaguePresenter leagueToScrollTo = null;
            // Collected and selected states are shown only when the player is both logged in and
            // entered in this tournament.
            bool isLoggedInAndEntered = RootController.Instance.GameSparksControllerForever.Authenticator.IsLoggedIn &&
                                        _tournament.Entered;
            // Create new presenters if needed
            for (int i = 0, n = _leaguePresenters.Count; i < leaguesCount; i++)
            {
                if (i >= n)
                {
                    var newPresenter = Instantiate(leaguePrefab);
                    _leaguePresenters.Add(newPresenter);
                    newPresenter.transform.SetParent(leagueList, false);
                    // New presenters get their animation data before SetData below, because
                    // SetData already needs the materials and the card pack target.
                    newPresenter.SetAnimationData(
                        diamondHudPosition, 
                        flyingCurrenciesTransform, 
                        screenCenterPosition, 
                        _checkedMaterial,
                        _uncheckedMaterial
                    );
                }

                // Position i shows league lastIndex - i, which puts the highest league at the top.
                _leaguePresenters[i].SetData(leagues[lastIndex - i], isLoggedInAndEntered);

                // Determine which presenter to scroll to, preferring to scroll to the highest awarded league. 
                // If no leagues have been awarded yet, then scroll to the bottom league.
                if (lastIndex - i == TournamentController.RewardsController.HighestAwardedLeague ||
                    (i == lastIndex && leagueToScrollTo == null))
                {
                    // A league matching HighestAwardedLeague is chosen when it is reached. The
                    // bottom league is used only on the last iteration and only if nothing was
                    // chosen; for example, a highest value outside the league range falls back to
                    // the bottom league.
                    leagueToScrollTo = _leaguePresenters[i];
                }
            }

            if (isLoggedInAndEntered)
            {
                // The handle is stored so FinishLeague can stop a pending scroll, and it is
                // cleared once the action has run.
                StartCoroutine(
                    _scrollToLeagueRoutine = Invoker.ActionRoutine.InvokeActionNextFrame(
                        () =>
                        {
                            scroller.ScrollToCenter(leagueToScrollTo.transform as RectTransform);
                            _scrollToLeagueRoutine = null;
                        }));
            }
            else
            {
                // A normalized position of (0, 1) is the top of the list, where the highest league
                // sits, and the zero duration jumps there.
                scroller.ScrollTo(Vector2.up, 0);
            }
        }
    }
}
