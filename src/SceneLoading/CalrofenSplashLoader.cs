/*
 * Splash loading screen used for the main and locked scenes, plus the scene data that tells the
 * locked view why play is blocked. Scene activation is held back until _canContinue is set after
 * the minimum wait has passed. That happens at once in most cases. For an unlocked scene with an
 * optional update available, it happens only after the player answers the update alert.
 */
using System.Collections;
using UnityEngine;
using TCG.Controller;
using IXBERO.AlertSystem;
using IXBERO.Localization;

namespace TCG.SceneLoading {
	
	public class LockedGameSceneData : ISceneData {
		public LockReason Reason { get; set; }

		public static LockedGameSceneData BetaEnded () {
			return new LockedGameSceneData () { Reason = LockReason.BetaEnded };
		}

		public static LockedGameSceneData UpdateRequired () {
			return new LockedGameSceneData () { Reason = LockReason.NewVersionAvailable };
		}
	}

	public class CalrofenSplashLoader : LoaderWithEventSystem {
		private const string SCENE_LOADING = "CalrofenSplashLoadingScreen";
		private const float MinimumWaitTime = 4f;

		[SerializeField] private WelcomeScreenPresenter presenter = null;
		private bool _canContinue;
		
		public static void LoadScene(string scene, ISceneData data) {
			LoadSceneWithScene(scene, data, SCENE_LOADING);
		}

		protected override float MinWaitTime { get { return MinimumWaitTime; } }

		/// <summary>
		/// Both the base condition and _canContinue must hold, so the loaded scene cannot activate
		/// while the update alert is still unanswered.
		/// </summary>
		protected override bool AllowSceneActivation
		{
			get { return base.AllowSceneActivation && _canContinue; }
		}

		protected override IEnumerator Fade (bool fadeIn)
		{
			if (fadeIn) {
				yield return presenter.FadeInFromBlack ();
			} else {
				yield return presenter.FadeOutToBlack ();
			}
		}

		protected override void OnLoadStarted ()
		{
			base.OnLoadStarted ();
			presenter.FadeInBackground ();
		}

		protected override void OnWaitTimePassed()
		{
			base.OnWaitTimePassed();
			// The optional update prompt is skipped whenever LockedGameSceneData is being passed
			// on.
			if ((_dataToPass is LockedGameSceneData)==false && RootController.Instance.VersionUpdateController.UpdateAvailable) {
				AlertController.Instance.Show<GenericAlert>(alert => {
					alert.LookLikeYesNoAlert("update_new_version_available".Key(),()=>{
						// Both Yes and No let loading continue; Yes also opens the store page
						// first.
						Application.OpenURL(Constants.AppStoreURL);
						// if the player clicks on yes, the alert will stay open and he will be redirected to the store
						// if he returns, the introsplash will show but he continues playing the game
						_canContinue = true;
					},()=>{
						_canContinue = true;
					});
				});
			} else {
				_canContinue = true;
			}
		}

		protected override void OnProgressChanged (float progress)
		{
			presenter.SetLoadProgress(NormalizeSceneLoadingProgress (progress));
		}
	}
}
