/*
 * A keyed UI animation of a fixed Duration (seconds). While enabled it advances each frame,
 * fading an optional CanvasGroup and scaling an optional target along its curve, and at the end
 * it disables itself and fires AnimationCompletedEvent. Alerts pick their show and hide
 * animations by Key ("Alert.Show", "Alert.Hide.Fade", ...); views use one as open transition.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace IXBERO.AlertSystem.Animation
{
    public class UIAnimation : MonoBehaviour
    {
        public delegate void AnimationEventHandler(UIAnimation animation);

        public event AnimationEventHandler AnimationCompletedEvent;

        [SerializeField]
        private string key;

        [SerializeField]
        private float duration = 0.3f;

        [SerializeField]
        private AnimationCurve curve = EaseInOutCurve();

        [SerializeField]
        private CanvasGroup canvasGroup;

        [SerializeField]
        private float fromAlpha = 0f;

        [SerializeField]
        private float toAlpha = 1f;

        [SerializeField]
        private Transform scaleTarget;

        [SerializeField]
        private Vector3 fromScale = Vector3.one;

        [SerializeField]
        private Vector3 toScale = Vector3.one;

        private float _time;

        public string Key
        {
            get { return key; }
        }

        public float Duration
        {
            get { return duration; }
        }

        public static AnimationCurve EaseInOutCurve()
        {
            return AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        }

        /// <summary>
        /// The enabled and disabled animations below the object whose key matches the pattern.
        /// </summary>
        public static UIAnimation[] GetAllAnimations(GameObject root, string keyPattern)
        {
            if (root == null)
            {
                return new UIAnimation[0];
            }

            Regex regex = new Regex("^" + keyPattern + "$");
            List<UIAnimation> matching = new List<UIAnimation>();
            foreach (UIAnimation animation in root.GetComponentsInChildren<UIAnimation>(true))
            {
                if (animation.Key != null && regex.IsMatch(animation.Key))
                {
                    matching.Add(animation);
                }
            }
            return matching.ToArray();
        }

        /// <summary>
        /// Puts the animated values at their start and plays from there.
        /// </summary>
        public void ResetToBegin()
        {
            _time = 0f;
            Apply(0f);
        }

        /// <summary>
        /// Jumps to the end values and completes now.
        /// </summary>
        public void FastForwardToEnd()
        {
            if (!enabled)
            {
                return;
            }

            _time = duration;
            Complete();
        }

        private void Update()
        {
            _time += Time.deltaTime;
            if (_time >= duration)
            {
                Complete();
            }
            else
            {
                Apply(_time / duration);
            }
        }

        private void Complete()
        {
            Apply(1f);
            enabled = false;
            if (AnimationCompletedEvent != null)
            {
                AnimationCompletedEvent(this);
            }
        }

        private void Apply(float progress)
        {
            float value = curve != null ? curve.Evaluate(progress) : progress;
            if (canvasGroup != null)
            {
                canvasGroup.alpha = Mathf.LerpUnclamped(fromAlpha, toAlpha, value);
            }
            if (scaleTarget != null)
            {
                scaleTarget.localScale = Vector3.LerpUnclamped(fromScale, toScale, value);
            }
        }
    }
}
