/*
 * Loader that switches scenes through the "LoadingScreen" scene. It overrides the base Loader
 * hooks to fade a canvas group's alpha in or out over 0.7 seconds and to push load progress to a
 * progress bar.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using TCG.UI;


namespace TCG.SceneLoading
{
	public class RegularLoader: Loader
	{
		private const string SCENE_LOADING = "LoadingScreen";

		[SerializeField]
		private CanvasGroup uiGroup;

		[SerializeField]
		private ProgressBar progressbar;

		public static void LoadScene(string scene, ISceneData data = null)
		{
			Loader.LoadSceneWithScene(scene, data, SCENE_LOADING);
		}

		protected override IEnumerator Fade(bool fadeIn)
		{
			float fadeDurationInSec = 0.7f;
			float time = 0.0f;
			// Runs once per frame because of yield return null, so the fade length depends on
			// frame timing, not a fixed frame count.
			while (time < fadeDurationInSec)
			{
				time += UnityEngine.Time.deltaTime;
				float progress = time / fadeDurationInSec;
				// Clamping keeps an overshooting last frame at full alpha, e.g. time 0.75 / 0.7 =
				// 1.07 becomes 1 (or 0 when fading out).
				progress = Mathf.Clamp01(progress);
				if (fadeIn == false)
				{
					progress = 1.0f - progress;
				}

				uiGroup.alpha = progress;
				yield return null;
			}
		}

		protected override void OnProgressChanged(float progress)
		{ 
			progressbar.Progress = progress; 		
		}
	}
}
