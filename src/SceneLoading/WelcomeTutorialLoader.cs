/*
 * Loading controller for the welcome tutorial screen. LoadScene passes the target scene and its
 * data to the shared loader along with the CalrofenWelcomeLoadingScreen scene. The overrides send
 * fades, load progress and load start to a WelcomeScreenPresenter and give the base class a
 * minimum wait time of 4 seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

namespace TCG.SceneLoading {

	public class WelcomeTutorialLoader : LoaderWithEventSystem {
		private const string SCENE_LOADING = "CalrofenWelcomeLoadingScreen";
		private const float MinimumWaitTime = 4f;

		[SerializeField] private WelcomeScreenPresenter presenter = null;
		
		public static void LoadScene(string scene, ISceneData data)
		{
			LoadSceneWithScene(scene, data, SCENE_LOADING);
		}

		protected override float MinWaitTime { get { return MinimumWaitTime; } }

		protected override IEnumerator Fade (bool fadeIn)
		{
			if (fadeIn)
			{
				yield return presenter.FadeInFromBlack ();
			}
			else
			{
				yield return presenter.FadeOutToBlack ();
			}
		}


		protected override void OnProgressChanged (float progress)
		{
			// The base class normalizes the raw scene progress before the presenter displays it.
			presenter.SetLoadProgress(NormalizeSceneLoadingProgress (progress));
		}

		protected override void OnLoadStarted ()
		{
			base.OnLoadStarted ();
			presenter.FadeInBackground ();
		}
	}
}
