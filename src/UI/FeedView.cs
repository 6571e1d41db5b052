/*
 * Shows the friends' feed tab and keeps its card request button and donated-card claims current.
 * RefreshFeed runs from Start, from each enable after Start and from NotifyFeedChanged; a flag
 * lets only one cache update run at a time, and its callback refreshes the button, claims
 * unclaimed requests and tells the adapter. Claiming first notifies the feed controller, then
 * synchronizes the cloud save before adding donated amounts to owned cards and showing one alert
 * per entry.
 */
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Core;
using TCG.Controller;
using TCG.GameSparks;
using TCG.Properties;
using TCG.UI.Social;
using IXBERO.UI;
using IXBERO.AlertSystem;
using GameSparksFeedEntry = global::GameSparks.FeedController.Entry;

namespace TCG.UI
{
    public class FeedView : TabSystem.TabContentView
    {
        [SerializeField] private FeedAdapter adapter;
        [SerializeField] private Button requestButton;

        /// <summary>
        /// Set before the cache update and cleared in its callback; while it is true, further
        /// refresh calls are dropped, not queued.
        /// </summary>
        private bool _feedIsRefreshing = false;
        /// <summary>
        /// OnEnable runs before Start on first activation, so this flag turns that first call into
        /// a no-op and the first refresh comes from Start.
        /// </summary>
        private bool _started = false;

        protected TCGFeedController FeedController
        {
            get
            {
                // Looked up lazily on first use and then reused.
                if(_feedController == null){
                    _feedController = RootController.Instance.GameSparksControllerForever.FeedController;
                }

                return _feedController;
            }

        }
        private TCGFeedController _feedController;

        #region Unity Methods

        protected void OnEnable()
        {
            RefreshFeed();
        }

        protected void Start()
        {
            _started = true;

            RefreshFeed();
        }

        #endregion

        public void NotifyFeedChanged()
        {
            RefreshFeed();
        }

        private void RefreshFeed()
        {
            if(!_started || _feedIsRefreshing){
                return;
            }

            // The button is set from the current cache before the request, and again after a
            // successful update.
            UpdateRequestButton();

            _feedIsRefreshing = true;
            FeedController.UpdateFriendsFeedCaches(System.DateTime.UtcNow, 25, result => {
                if(this == null){
                    // view was destroyed in the meantime
                    return;
                }

                // Cleared on failure too, so a later call can retry.
                _feedIsRefreshing = false;

                if(result.Success && _started){
                    UpdateRequestButton();
                    UpdateUnclaimedRequests();

                    adapter.NotifyFeedChanged();
                }
            });
        }

        private void UpdateRequestButton()
        {
            var requests = FeedController.RequestCache;

            var properties = new CardRequestProperties();

            // Starting at int.MaxValue makes an empty cache count as never requested. Example:
            // requests made 600 and 90 seconds ago give 90; with a 300-second minimum gap the
            // button stays disabled.
            int mostRecentRequestSecondsAgo = int.MaxValue;
            for(int i = 0; i < requests.Count; i++){
                int requestTime = (int) System.DateTime.UtcNow.Subtract(requests[i].TimeCreatedUtc).TotalSeconds;

                if(requestTime < mostRecentRequestSecondsAgo){
                    mostRecentRequestSecondsAgo = requestTime;
                }
            }

            bool requestedRecently = mostRecentRequestSecondsAgo < properties.MinTimeBetweenRequests.TotalSeconds;
            bool hasRequestableCards = FeedController.RequestableCards.Count > 0;

            // Enabled only when the last request is old enough, some card can be requested and no
            // request response is pending.
            requestButton.interactable = !requestedRecently && hasRequestableCards && !FeedController.PendingRequestResponse;
        }

        private void UpdateUnclaimedRequests()
        {
            var unclaimedRequests = FeedController.GetUnclaimedRequests();
            // With nothing unclaimed, no claim notice is sent.
            if(unclaimedRequests.Count == 0){
                return;
            }

            FeedController.NotifyCardRequestsClaimed(unclaimedRequests, response => {
                if(!response.Success){
                    return;
                }

                // Runs only after a successful claim notice; each id is looked up in the request
                // cache and cast to a card request entry.
                System.Action claimCards = () => {
                    for(int i = 0, c = unclaimedRequests.Count; i < c; i++){
                        var entryId = unclaimedRequests[i];
                        var entry = FeedController.RequestCache.Find(x => x.EntryId == entryId);
                        var unclaimedRequestEntry = (TCGFeedController.CardRequestEntry) entry;

                        var cardInCollection = RootController.Instance.Player.FoundCardCollection.Find(x => x.Name == unclaimedRequestEntry.CardName);
                        // Cards the player doesn't own are skipped with a warning, and no progress
                        // is added for them.
                        if(cardInCollection == null){
                            Debug.LogWarningFormat("Trying to claim card request '{0}' while the user doesn't own this card. Card request shouldn't exist for cards that aren't owned.", unclaimedRequestEntry.CardName);
                            continue;
                        }

                        cardInCollection.AddProgress(unclaimedRequestEntry.AmountDonated);

                        // Each alert's hidden handler calls UpdateUnclaimedRequests again, which
                        // fetches whatever is still unclaimed.
                        ShowFulfilledRequestAlert(unclaimedRequestEntry, alert => {
                            UpdateUnclaimedRequests();
                        });
                    }
                };

                // Donations are credited only inside the cloud save sync callback.
                RootController.Instance.GameSparksControllerGame.CloudSaveController.SynchronizeCloudSaveBeforeCallback(claimCards);
            });
        }

        private void ShowFulfilledRequestAlert(TCGFeedController.CardRequestEntry entry, Alert.HiddenEventHandler onAlertHidden)
        {
            AlertController.Instance.Show<CardRequestFulfilledAlert>(alert => {
                alert.SetData(entry);
                alert.AddOnHiddenEvent(onAlertHidden);
            });
        }
    }
}
