/*
 * A tab that holds the friends feed and the friends leaderboard under a pair of sub-tabs;
 * subclasses drive them.
 */
using TCG.UI.TabSystem;
using UnityEngine;

namespace TCG.UI
{
    public class FeedListView : TabContentView
    {
        [SerializeField] protected FeedView feed;
        [SerializeField] protected LeaderboardView list;
        [SerializeField] protected TabView toggleButtons;
    }
}
