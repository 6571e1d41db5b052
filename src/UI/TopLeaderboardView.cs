/*
 * Leaderboard view that adds nothing to LeaderboardView's fetching and display.
 */
using UnityEngine;

namespace TCG.UI
{
	public class TopLeaderboardView : LeaderboardView
	{
		public TopLeaderboardView() : base()
		{
			
		}
	}
}
