/*
 * Shows a number on a label and counts it from one value to another. SetNumberChange with a
 * duration starts counting at once (0, or a hidden label, shows the end value immediately);
 * without one it shows the start value and waits for Animate, which a caller can yield.
 */
using System;
using System.Collections;
using IXBERO.Localization;
using TCG.Utilities;
using TMPro;
using UnityEngine;

namespace TCG.UI
{
    public class NumberChangeAnimator : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI label;

        private float _from;
        private float _to;
        private IEnumerator _routine;

        public void SetNumberChange(float from, float to)
        {
            Stop();
            _from = from;
            _to = to;
            ShowValue(from);
        }

        public void SetNumberChange(float from, float to, float duration)
        {
            SetNumberChange(from, to);
            if (duration <= 0f || !isActiveAndEnabled)
            {
                ShowValue(to);
            }
            else
            {
                StartCoroutine(_routine = Animate(duration, null));
            }
        }

        public IEnumerator Animate(float duration, Action onDone)
        {
            float elapsed = 0f;
            while (elapsed < duration)
            {
                ShowValue(Mathf.Lerp(_from, _to, elapsed / duration));
                yield return null;
                elapsed += Time.deltaTime;
            }

            ShowValue(_to);
            _routine = null;
            onDone.Fire();
        }

        private void Stop()
        {
            if (_routine != null)
            {
                StopCoroutine(_routine);
                _routine = null;
            }
        }

        private void ShowValue(float value)
        {
            TextLocalizer.SetOriginalText(label, Localization.Integer(Mathf.RoundToInt(value)));
        }
    }
}
