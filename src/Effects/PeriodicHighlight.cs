/*
 * Cycles a CanvasGroup's alpha. It plays highlightCurve over highlightDuration, holds for
 * pauseDuration, then starts again. startTime marks the beginning of the current phase, and
 * disabling the component hides the highlight.
 */
using UnityEngine;

namespace TCG.Effects
{
    public class PeriodicHighlight : MonoBehaviour
    {
        [SerializeField] private AnimationCurve highlightCurve;
        [SerializeField] private float highlightDuration;
        [SerializeField] private float pauseDuration;
        [SerializeField] private CanvasGroup highlight;

        /// <summary>
        /// startTime begins at 0, so the first highlight is timed from the start of the game clock.
        /// </summary>
        private float startTime;
        private bool animating = true;

        protected void OnDisable()
        {
            highlight.alpha = 0;
        }

        protected void Update()
        {
            if (animating)
            {
                float timeElapsed = Time.time - startTime;
                // The curve is sampled on normalized time. With highlightDuration 2, one second in
                // reads curve(0.5). The last frame of a phase can sample slightly past 1.
                highlight.alpha = highlightCurve.Evaluate(timeElapsed / highlightDuration);
                if (timeElapsed >= highlightDuration)
                {
                    StartPausing();
                }
            }
            else
            {
                if (Time.time - startTime >= pauseDuration)
                {
                    StartAnimating();
                }
            }
        }

        private void StartAnimating()
        {
            animating = true;
            startTime = Time.time;
        }

        private void StartPausing()
        {
            animating = false;
            startTime = Time.time;
        }
    }
}
