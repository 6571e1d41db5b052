/*
 * Leaderboard tab that fetches rows only for signed-in players and otherwise shows a sign-in
 * prompt. It refreshes on sign-in, registration and sign-out.
 */
using IXBERO.AlertSystem;
using UnityEngine;

namespace TCG.UI
{
	public class LogInLeaderboardView : LeaderboardView
	{
		[SerializeField]
		GameObject pleaseLogInText;

		protected override void OnEnable()
		{
			base.OnEnable();
			
			Authenticator.LoggedInEvent += OnLoginChanged;
			Authenticator.RegisteredEvent += OnLoginChanged;
			Authenticator.LoggedOutEvent += OnLoginChanged;
		}
		
		protected override void OnDisable()
        {
	        base.OnDisable();

	        Authenticator.LoggedInEvent -= OnLoginChanged;
	        Authenticator.RegisteredEvent -= OnLoginChanged;
	        Authenticator.LoggedOutEvent -= OnLoginChanged;
        }

        protected override bool ShouldPresentLeaderboard()
        {
	        // When the player is not signed in, UpdateLeaderboard takes the clear path, whose
	        // OnEntriesCleared shows the prompt.
	        return base.ShouldPresentLeaderboard() && Authenticator.IsLoggedIn;
        }
        
        protected override void OnEntriesSet()
        {
	        ShowPleaseLogInText(!Authenticator.IsLoggedIn);
        }

        protected override void OnEntriesCleared()
        {
	        // The prompt also requires the tab to be shown, because clearing runs for hidden tabs
	        // too.
	        ShowPleaseLogInText(IsShown && !Authenticator.IsLoggedIn);
        }

        public void OnLoginClicked()
        {
	        AlertController.Instance.Show<ALDEFENLoginAlert>();
        }

        void ShowPleaseLogInText(bool show)
        {
	        pleaseLogInText.SetActive(show);
        }

        void OnLoginChanged()
        {
	        if (IsShown)
	        {
		        UpdateLeaderboard();
	        }
        }
	}
}
