/*
 * Fades the CanvasGroup on its object: FadeIn runs the alpha along Curve (curve time 0 to 1) over
 * the duration and fires FadeInCompletedEvent at the end; FadeOut runs the same curve backwards.
 * A negative duration takes the inspector's fadeDuration. A new fade stops the running one.
 */
using System.Collections;
using UnityEngine;

namespace TCG.Effects
{
    [RequireComponent(typeof(CanvasGroup))]
    public class CanvasGroupFader : MonoBehaviour
    {
        public delegate void FadeCompletedEventHandler(CanvasGroupFader sender);

        public event FadeCompletedEventHandler FadeInCompletedEvent;

        [SerializeField]
        private float fadeDuration = 0.5f;

        [SerializeField]
        private AnimationCurve curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        private CanvasGroup _canvasGroup;

        private IEnumerator _fadeRoutine;

        public AnimationCurve Curve
        {
            get { return curve; }
        }

        public CanvasGroup CanvasGroup
        {
            get
            {
                if (_canvasGroup == null)
                {
                    _canvasGroup = GetComponent<CanvasGroup>();
                }
                return _canvasGroup;
            }
        }

        public void FadeIn(float duration = -1f)
        {
            StartFade(true, duration);
        }

        public void FadeOut(float duration = -1f)
        {
            StartFade(false, duration);
        }

        /// <summary>
        /// Stops any fade and shows the faded-in (curve end) or faded-out (curve start) alpha.
        /// </summary>
        public void SetFadeImmediately(bool fadedIn)
        {
            StopFade();
            CanvasGroup.alpha = curve.Evaluate(fadedIn ? 1f : 0f);
        }

        private void StartFade(bool fadeIn, float duration)
        {
            StopFade();
            StartCoroutine(_fadeRoutine = Fade(fadeIn, duration < 0f ? fadeDuration : duration));
        }

        private void StopFade()
        {
            if (_fadeRoutine != null)
            {
                StopCoroutine(_fadeRoutine);
                _fadeRoutine = null;
            }
        }

        private IEnumerator Fade(bool fadeIn, float duration)
        {
            float time = 0f;
            while (time < duration)
            {
                float progress = time / duration;
                CanvasGroup.alpha = curve.Evaluate(fadeIn ? progress : 1f - progress);
                yield return null;
                time += Time.deltaTime;
            }

            CanvasGroup.alpha = curve.Evaluate(fadeIn ? 1f : 0f);
            _fadeRoutine = null;

            if (fadeIn && FadeInCompletedEvent != null)
            {
                FadeInCompletedEvent(this);
            }
        }
    }
}
