/*
 * Fills a scrolling list with leaderboard rows fetched through the GameSparks leaderboards
 * controller. A fetch starts when the view is enabled or shown, when it is told the board changed,
 * and when the tournament changes. UpdateLeaderboard either starts a single fetch or clears the
 * rows when ShouldPresentLeaderboard says no. The fetch waits for GameSparks to be available and
 * then requests entryCount rows. Row objects come from a pool and are reused between fetches, and
 * subclasses hook OnEntriesSet, OnEntriesCleared and ShouldPresentLeaderboard.
 */
using System.Collections;
using Invoker;
using IXBERO.Localization;
using IXBERO.UI;
using TCG.Controller;
using TCG.GameSparks;
using TCG.UI.TabSystem;
using UnityEngine;
using UnityEngine.UI;
using static IXBERO.Localization.Localization;

namespace TCG.UI
{
	public class LeaderboardView : TabContentView
	{
		[SerializeField]
		int entryCount = 100;

		[SerializeField]
		bool aroundMe;

		[SerializeField]
		bool friendsOnly;
		
		[SerializeField]
		GameObject entryPresenterPrefab;
		
		[SerializeField]
		ScrollRect scrollRect;
		
		[SerializeField]
		Transform content;

		GameSparksControllerForever _gs;

		protected GameSparksControllerForever GameSparksController
		{
			get
			{
				if (_gs == null)
				{
					_gs = RootController.Instance.GameSparksControllerForever;
				}

				return _gs;
			}
		}

		global::GameSparks.GameSparksAuthenticator _auth;

		protected global::GameSparks.GameSparksAuthenticator Authenticator
		{
			get
			{
				if (_auth == null)
				{
					_auth = GameSparksController.Authenticator;
				}

				return _auth;
			}
		}

		/// <summary>
		/// Blocks a second request while one is in flight; the callback resets it before any early
		/// return, so later fetches still run.
		/// </summary>
		bool _isFetchingCurrentLeaderboard;

		/// <summary>
		/// Row index of the signed-in player in the last board shown, or -1 when that player is
		/// absent; it drives the scroll position.
		/// </summary>
		int _lastPlayerIndex = -1;

		int _entryCount;

		global::IXBERO.Pool<LeaderboardEntryPresenter> _entriesPool;

		public LeaderboardView()
			: base()
		{
			// Rows are built on demand by InstantiateEntry and parented under content.
			_entriesPool = new global::IXBERO.Pool<LeaderboardEntryPresenter>(InstantiateEntry);
		}

		protected virtual void OnEntriesSet()
		{
		}

		protected virtual void OnEntriesCleared()
		{
		}

		protected virtual bool ShouldPresentLeaderboard()
		{
			return IsShown;
		}

		protected virtual void OnEnable()
        {
	        UpdateLeaderboard();
	        GameSparksControllerGame gsg = RootController.Instance.GameSparksControllerGame;
	        gsg.TournamentController.TournamentChangedEvent += OnTournamentEnded;
        }

		protected virtual void OnDisable()
		{
			GameSparksControllerGame gsg = RootController.Instance.GameSparksControllerGame;
			gsg.TournamentController.TournamentChangedEvent -= OnTournamentEnded;
			// Disabling stops a fetch still waiting for GameSparks, so a later enable may fetch.
			_isFetchingCurrentLeaderboard = false;
		}

        public override void ShowContent(bool show)
        {
	        base.ShowContent(show);
	        if (show)
	        {
		        UpdateLeaderboard();
	        }
        }

        public void NotifyLeaderboardChanged()
        {
	        if (IsShown)
	        {
		        UpdateLeaderboard();
	        }
        }

        protected void PresentCurrentLeaderboard()
        {
	        if (!_isFetchingCurrentLeaderboard)
	        {
		        _isFetchingCurrentLeaderboard = true;
		        StartCoroutine(PresentCurrentLeaderboardCo());
	        }
        }

		IEnumerator PresentCurrentLeaderboardCo()
		{
			// Polls every 0.1 seconds until the GameSparks connection is available.
			while (!global::GameSparks.Core.GS.Available)
			{
				yield return new WaitForSeconds(0.1f);
			}

            GetLeaderboard();
        }

		void GetLeaderboard()
        {
	        GameSparksController.LeaderboardsController.GetLeaderboardData(entryCount, 0, aroundMe, friendsOnly, result =>
	        {
		        _isFetchingCurrentLeaderboard = false;

		        // The callback can arrive after this object is destroyed or disabled; Unity's
		        // overloaded null check catches the destroyed case.
		        if (this == null || !isActiveAndEnabled)
		        {
			        return;
		        }

		        if (result.Success)
		        {
			        SetEntries(result.Leaderboard);
		        }

		        OnEntriesSet();

		        // Runs on the next frame, after the rows were placed. The player's row maps to a
		        // normalized position measured from the top: index 25 with 101 rows shown
		        // gives 1 - 25/100 = 0.75. With no player row the list scrolls to the top.
		        StartCoroutine(ActionRoutine.InvokeActionNextFrame(() =>
		        {
			        float verticalNormalizedPosition;
			        if (_lastPlayerIndex < 0)
			        {
				        verticalNormalizedPosition = 1.0f;
			        }
			        else
			        {
				        verticalNormalizedPosition = 1.0f - (_lastPlayerIndex / Mathf.Max(1.0f, _entryCount - 1.0f));
			        }
			        scrollRect.verticalNormalizedPosition = verticalNormalizedPosition;
		        }));
	        });
        }

        void SetEntries(LeaderboardsController.Leaderboard board)
        {
	        var count = board == null ? 0 : board.Count;
	        var playerIsLoggedIn = Authenticator.IsLoggedIn;
	        var playerName = playerIsLoggedIn ? Authenticator.DisplayName : Key("ALDEFEN_MENU_YOU").Translate();
	        
	        // All rows return to the pool first. The rows taken below are reactivated and moved to
	        // the end in board order, and any rows still left in the pool afterwards are hidden.
	        _lastPlayerIndex = -1;
	        _entryCount = count;
	        _entriesPool.ReturnAll();
	        for (int i = 0; i < count; i++)
	        {
		        var e = board.Entries[i];
		        bool selected = e.UserId == Authenticator.UserId;
		        
		        if (selected)
		        {
			        _lastPlayerIndex = i;
		        }

		        var view = _entriesPool.Take();
		        view.gameObject.SetActive(true);
		        view.transform.SetAsLastSibling();
		        // The player's own row shows "?" as its rank when not logged in, uses the local
		        // name and shows the player's active battle deck instead of the board's copy.
		        view.Selected = selected;
		        view.PrimaryScore = (int)e.Primary;
		        view.Rank = view.Selected && !playerIsLoggedIn ? "?" : global::IXBERO.Localization.Localization.Integer(e.Rank).Translate();
		        view.PlayerName = view.Selected ? playerName : e.DisplayName;
		        view.LoggedIn = playerIsLoggedIn;
		        view.Deck = e.UserId == Authenticator.UserId ? RootController.Instance.Player.ActiveBattleDeck : e.Deck;
	        }

	        foreach (var alreadyOut in _entriesPool.Available)
	        {
		        alreadyOut.gameObject.SetActive(false);
	        }
        }

		LeaderboardEntryPresenter InstantiateEntry()
		{
			var go = Instantiate(entryPresenterPrefab);
			go.transform.SetParent(content, false);

			LeaderboardEntryPresenter presenter =
				go.GetComponent<LeaderboardEntryPresenter>();

			return presenter;
		}

		protected void ClearEntries()
		{
			_entriesPool.ReturnAll(item => item.gameObject.SetActive(false));
		}

		protected void UpdateLeaderboard()
		{
			if (ShouldPresentLeaderboard())
			{
				PresentCurrentLeaderboard();
			}
			else
			{
				ClearEntries();
				OnEntriesCleared();
			}
		}

		void OnTournamentEnded()
		{
			NotifyLeaderboardChanged();
		}
	}
}
