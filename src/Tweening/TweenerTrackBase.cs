/*
 * One animated value of a Tweener. It waits Delay seconds, then runs for Duration seconds, feeding
 * the curve's value at the elapsed share of the duration (0 to 1) to UpdateComponentValue.
 */
using UnityEngine;

namespace Tweening
{
    public abstract class TweenerTrackBase : MonoBehaviour
    {
        [SerializeField]
        private float delay;

        [SerializeField]
        private float duration = 1f;

        [SerializeField]
        private AnimationCurve curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        public float Delay
        {
            get { return delay; }
        }

        public float Duration
        {
            get { return duration; }
        }

        /// <summary>
        /// Takes the start value before the track plays.
        /// </summary>
        public abstract void InitializeComponentValue();

        /// <summary>
        /// Puts the component back at the start value.
        /// </summary>
        public abstract void ResetComponentValue();

        public abstract void UpdateComponentValue(float evaluatedTime);

        /// <summary>
        /// Sets the value for a time in seconds since the tweener started.
        /// </summary>
        public void Evaluate(float time)
        {
            float progress = duration > 0f ? Mathf.Clamp01((time - delay) / duration) : (time >= delay ? 1f : 0f);
            UpdateComponentValue(curve != null ? curve.Evaluate(progress) : progress);
        }
    }
}
