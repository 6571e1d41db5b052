/*
 * Progress bar widget that sizes a fill RectTransform to the progress value, leaving pixel padding
 * at both ends, and can show localized text. Setting Progress or enabling the component, also in
 * edit mode, recalculates the fill. When the fill reference changes, its anchors are stretched,
 * its pivot moves to the left edge and those properties are registered as driven, so the size
 * delta alone sets the fill width.
 */
using UnityEngine.EventSystems;
using UnityEngine;
using TMPro;
using UnityEngine.Serialization;
using IXBERO.Localization;

namespace TCG.UI
{
    [RequireComponent(typeof(RectTransform))]
    [ExecuteInEditMode]
    public class ProgressBar : UIBehaviour
    {
        [Range(0f, 1f)]
        [SerializeField]
        [Space(8)]
        private float progress;

        [SerializeField]
        private TextMeshProUGUI text;

        [SerializeField]
        private RectTransform fill;

        [SerializeField]
        private Padding padding;

        private RectTransform _fill;
        private RectTransform _rectTransform;

        private DrivenRectTransformTracker _drivenTracker = new DrivenRectTransformTracker();

        [System.Serializable]
        public class Padding
        {
            public float start;
            public float end;

            public float Total => start + end;
        }

        #region Public Methods

        /// <summary>
        /// The setter doesn't clamp. The Range attribute limits only the inspector, while
        /// SetProgress clamps before assigning.
        /// </summary>
        public float Progress
        {
            get { return progress; }
            set
            {
                progress = value;
                UpdateFill();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateFill();
        }

        public void SetProgress(int current, int max)
        {
            // A zero or negative maximum is replaced so the division works. For example, current 3
            // with max 0 gives max 3 and full progress, and current 0 with max 0 gives max 1 and
            // empty progress.
            if (max <= 0)
            {
                Debug.LogWarningFormat("Setting invalid maximum progress {0}", max);
                max = current > 0 ? current : 1;
            }

            SetText(Localization.Format(Localization.Key("progress"), Localization.Integer(current), Localization.Integer(max)));
            Progress = Mathf.Clamp01((float) current / max);
        }

        public void SetText(Localization.RawString text)
        {
            if (this.text != null)
            {
                IXBERO.Localization.TextLocalizer.SetOriginalText(this.text, text);
            }
        }

        #endregion

        private void UpdateFill()
        {
            // Runs on the first call and whenever the serialized fill is swapped. Caching the fill
            // in _fill first makes the nested Update calls skip their own refresh.
            if (_fill != fill)
            {
                _fill = fill;
                UpdateAnchors();
                UpdatePivot();
                UpdateDrivenProperties();
            }

            if(_fill == null)
                return;

            if (_rectTransform == null)
                _rectTransform = transform as RectTransform;

            // We need to scale the size of the progress bar, because the padding is set in pixels, is independent
            // of its width and is not synced with the progress value.
            float paddingStartProgress = padding.start / _rectTransform.rect.width;
            float paddingEndProgress = padding.end / _rectTransform.rect.width;
            // Example: width 200 with padding 10 and 10 gives 0.05 at each end. Progress 0.5 maps
            // to 0.5 × 0.9 + 0.05 = 0.5, progress 0 maps to 0.05 and progress 1 maps to 0.95.
            float totalProgress = progress * (1 - (paddingStartProgress + paddingEndProgress)) +
                                  paddingStartProgress;

            float inverseProgress = -(1 - totalProgress);
            // With the anchors stretched over the bar, a negative size delta shrinks the fill from
            // its right edge. An inverse of -0.5 at width 200 gives -100, leaving a 100-pixel fill
            // from the left edge.
            _fill.sizeDelta = new Vector2(_rectTransform.rect.width * inverseProgress, 0);
        }

        private void UpdateAnchors()
        {
            if (_fill != fill)
            {
                _fill = fill;
                UpdateDrivenProperties();
            }

            if (_fill == null)
                return;

            _fill.anchorMin = Vector2.zero;
            _fill.anchorMax = Vector2.one;
            _fill.anchoredPosition = Vector2.zero;
        }

        private void UpdatePivot()
        {
            if (_fill != fill)
            {
                _fill = fill;
                UpdateDrivenProperties();
            }

            if (_fill == null)
                return;

            _fill.pivot = new Vector2(0, 0.5f);
        }

        private void UpdateDrivenProperties()
        {
            // Clearing first releases the previous fill, so only the current one stays locked in
            // the inspector.
            _drivenTracker.Clear();

            if (_fill != null)
            {
                _drivenTracker.Add(this, _fill,
                    DrivenTransformProperties.Anchors | DrivenTransformProperties.AnchoredPosition |
                    DrivenTransformProperties.Pivot | DrivenTransformProperties.SizeDeltaY | DrivenTransformProperties.SizeDeltaX);
            }
        }
    }
}
