/*
 * Feeds the friends feed into a recycling list: one row per cached feed entry, newest first as
 * the server sends them. Each row's label tells what happened: a card upgraded, unlocked or
 * requested, a league reached, a boss battle won. A request row's button offers donating while
 * TCGFeedController.CanDonate allows it: a donation gives one copy of the player's card to the
 * request. NotifyFeedChanged refills the list.
 */
using IXBERO.Localization;
using TCG.Controller;
using TCG.GameSparks;
using TCG.Properties;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using FeedEntry = global::GameSparks.FeedController.Entry;

namespace TCG.UI.Social
{
    /// <summary>
    /// Shows the friends feed cache in a recycling list and handles donations from it.
    /// NotifyFeedChanged fills one row per entry: Describe picks the label text by checking the
    /// entry's type, and the row's button shows only for a card request that the feed controller
    /// allows donating to. Donate changes the player's card and the request, tells the feed
    /// controller, and then refills the list. Because the button state is worked out again on each
    /// fill, a finished donation can hide the button.
    /// </summary>
    public class FeedAdapter : MonoBehaviour
    {
        [SerializeField] private RecyclingListBase list;

        public void NotifyFeedChanged()
        {
            var feed = RootController.Instance.GameSparksControllerForever.FeedController;
            var entries = feed.FriendsFeedCache;
            // The callback captures this entries list, so rows filled later still index into the
            // cache as it was read here.
            list.Fill(entries.Count, (index, item) =>
            {
                var label = item.GetComponent<TextMeshProUGUI>();
                TextLocalizer.SetOriginalText(label, Describe(entries[index]));
                var request = entries[index] as TCGFeedController.CardRequestEntry;
                // Passing true finds the button even while it is inactive, so a hidden button can
                // be shown again on a later fill.
                var donateButton = item.GetComponentInChildren<Button>(true);
                if (donateButton != null)
                {
                    donateButton.gameObject.SetActive(request != null && feed.CanDonate(request));
                    // Rows are recycled, so the listeners a row got for an earlier entry are
                    // removed before the new one is added. Without this, one click would donate to
                    // several requests.
                    donateButton.onClick.RemoveAllListeners();
                    donateButton.onClick.AddListener(() => Donate(feed, request));
                }
            });
        }

        /// <summary>
        /// Runs in this order: one copy of the card is taken from the player's progress, the
        /// player's user id is recorded on the request, the feed controller gets the entry id and
        /// card name, and the list is refilled so CanDonate is checked again.
        /// </summary>
        private void Donate(TCGFeedController feed, TCGFeedController.CardRequestEntry request)
        {
            RootController.Instance.Player.GetCardByName(request.CardName).AddProgress(-1);
            request.OnCardDonated(feed.Authenticator.UserId);
            feed.NotifyCardDonated(request.EntryId, request.CardName);
            NotifyFeedChanged();
        }

        public static Localization.RawString Describe(FeedEntry entry)
        {
            // The entry kinds are tested one after another with as-casts, and the first match sets
            // the localization key and its arguments.
            var upgrade = entry as TCGFeedController.CardUpgradeEntry;
            if (upgrade != null)
            {
                return Localization.Format(Localization.Key("feed_card_upgraded"), CardName(upgrade.CardName), Localization.Integer(upgrade.CardLevel));
            }

            var unlock = entry as TCGFeedController.CardUnlockEntry;
            if (unlock != null)
            {
                return Localization.Format(Localization.Key("feed_card_unlocked"), CardName(unlock.CardName));
            }

            var request = entry as TCGFeedController.CardRequestEntry;
            if (request != null)
            {
                // The request text takes the card name, the amount donated and the amount needed,
                // for example 2 and 5.
                return Localization.Format(Localization.Key("feed_card_requested"), CardName(request.CardName),
                    Localization.Integer(request.AmountDonated), Localization.Integer(request.AmountNeeded));
            }

            var league = entry as TCGFeedController.LeagueIncreaseEntry;
            if (league != null)
            {
                return Localization.Format(Localization.Key("feed_league_reached"), Localization.Integer(league.LeagueDisplayNumber));
            }

            var boss = entry as TCGFeedController.BossBattleWonEntry;
            if (boss != null)
            {
                // Battleground names are asked for with TerritoryIndex + 1, so territory index 0
                // gives battleground 1.
                return Localization.Format(Localization.Key("feed_boss_battle_won"), CalrofenLocalizations.GetBattlegroundName(boss.TerritoryIndex + 1));
            }

            return Localization.Literal(string.Empty);
        }

        private static Localization.RawString CardName(string cardName)
        {
            return CalrofenLocalizations.GetCardName(new CardProperties(cardName));
        }
    }
}
