/*
 * Drives the welcome screen visuals. Start resets the progress bar and tints the background and
 * eye highlight black. The caller then reports load progress through SetLoadProgress and runs
 * FadeInFromBlack and FadeOutToBlack as coroutines to fade the overlay CanvasGroup.
 * FadeInBackground starts a separate coroutine that tints both images from black toward white over
 * three seconds, each shaped by its own curve.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace TCG
{
    /// <summary>
    /// Controls the look of the welcome screen.
    /// </summary>
    public class WelcomeScreenPresenter : MonoBehaviour
    {
        /// <summary>
        /// The canvas group used to fade the overlay in and out
        /// </summary>
        [SerializeField]
        private CanvasGroup overlayGroup;

        [SerializeField]
        private ParticleSystem particle;

        [SerializeField]
        private UI.ProgressBar progressbar;

        [Space(8)]
        [SerializeField]
        private Image background;

        [SerializeField]
        private Image eyeHighlight;

        [SerializeField]
        private AnimationCurve backgroundFadeInCurve;

        [SerializeField]
        private AnimationCurve eyeHighlightFadeInCurve;

        private const float FadeInDuration = 1;
        private const float FadeOutDuration = 1;
        private const float BackgroundFadeInDuration = 3;
        private const float WindowFadeInDelay = 0.5f;
        private const float WindowFadeInDuration = 0.3f;

        protected void Start()
        {
            progressbar.Progress = 0;
            background.color = Color.black;
            eyeHighlight.color = Color.black;
        }

        public void SetLoadProgress(float progress)
        {
            progressbar.Progress = progress;
        }

        public IEnumerator FadeInFromBlack()
        {
            float time = 0;

            // Time grows by Time.deltaTime, so the fade follows scaled game time. At 60 fps it
            // takes about 60 frames, and the last pass clamps progress to 1, so alpha ends at
            // exactly 0.
            while (time < FadeInDuration)
            {
                time += Time.deltaTime;
                float progress = time / FadeInDuration;
                progress = Mathf.Clamp01(progress);

                overlayGroup.alpha = 1 - progress;

                yield return null;
            }
        }

        public IEnumerator FadeOutToBlack()
        {
            float time = 0;

            while (time < FadeOutDuration)
            {
                time += Time.deltaTime;
                float progress = time / FadeOutDuration;
                progress = Mathf.Clamp01(progress);

                overlayGroup.alpha = progress;

                yield return null;
            }
        }

        public void FadeInBackground()
        {
            StartCoroutine(CoFadeInBackground());
        }

        private IEnumerator CoFadeInBackground()
        {
            // Uses wall-clock time instead of Time.deltaTime, so the three-second fade ignores
            // Time.timeScale, and frame hitches still count toward it.
            DateTime startTime = DateTime.UtcNow;

            background.color = Color.black;
            eyeHighlight.color = Color.black;

            TimeSpan diff = TimeSpan.Zero;
            while (diff.TotalSeconds < BackgroundFadeInDuration)
            {
                // Progress comes from the elapsed time measured at the end of the previous pass,
                // so the first frame evaluates both curves at 0.
                float fadeProgress = (float) (diff.TotalSeconds / BackgroundFadeInDuration);

                background.color =
                    Color.Lerp(Color.black, Color.white, backgroundFadeInCurve.Evaluate(fadeProgress));
                eyeHighlight.color =
                    Color.Lerp(Color.black, Color.white, eyeHighlightFadeInCurve.Evaluate(fadeProgress));

                diff = DateTime.UtcNow - startTime;

                yield return null;
            }

            // The loop exits before evaluating at 1, so the end colours are set explicitly from
            // each curve's value at 1.
            background.color = Color.Lerp(Color.black, Color.white, backgroundFadeInCurve.Evaluate(1));
            eyeHighlight.color = Color.Lerp(Color.black, Color.white, eyeHighlightFadeInCurve.Evaluate(1));
        }
    }
}
