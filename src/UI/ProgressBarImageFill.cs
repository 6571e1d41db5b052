/*
 * Sets a filled Image's fillAmount from a progress value in [0,1]. Partial progress is mapped into
 * the span left between a start padding and an end padding. Setting Progress clamps the value and
 * redraws at once, and enabling redraws too, so inspector values show up. Subclasses override
 * UpdateView and reach the image through FillImage to add more visuals.
 */
using System;
using TCG.ExtensionMethods;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TCG.UI
{
    /// <summary>
    /// Filling progress of Image by changing its fillAmount based on given progress value in [0;1].<br/>
    /// Also has added horizontal padding, where, for example, you want fillAmount = 0 to be at offset by 100 pixels on a 768-pixels-wide progress bar (to the right, from its leftmost pixel).<br/>
    /// There you'd set progress padding's start to 100 / 768.
    /// </summary>
    public class ProgressBarImageFill : UIBehaviour
    {
        [SerializeField]
        private Image fillImage;

        /// <summary>
        /// Current progress value from 0 for not progressed to 1 for fully progressed
        /// </summary>
        [SerializeField, Range(0, 1)]
        private float progress;

        /// <summary>
        /// Start is a fraction of the full fill measured from its start, and End is a fraction
        /// measured back from its far end.
        /// </summary>
        [Serializable]
        public class Padding
        {
            public float Start;
            public float End;
        }

        [Space(8)]
        [SerializeField]
        private Padding progressPadding;

        public float Progress
        {
            get { return progress; }
            set
            {
                // Out-of-range values are clamped, so 1.3 shows a full bar and -0.2 an empty one.
                progress = Mathf.Clamp01(value); 
                UpdateView();
            }
        }

        protected Image FillImage
        {
            get { return fillImage; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            UpdateView();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
        }

        /// <summary>
        /// Updates the displayed image fill
        /// </summary>
        protected virtual void UpdateView()
        {
            // With no image assigned, updates do nothing, including the type warning.
            if (fillImage == null)
            {
                return;
            }

            WarnIfNecessary();

            // Exactly 0 and exactly 1 bypass the padding, so an empty bar is truly empty and a
            // full bar truly full instead of stopping at the padded edges.
            if (progress == 1)
            {
                fillImage.fillAmount = 1;
            }
            else if (progress == 0)
            {
                fillImage.fillAmount = 0;
            }
            else
            {
                float end = 1 - progressPadding.End;
                // For example, Start = 100/768 (about 0.130), End = 0.1 and progress 0.5 give end
                // = 0.9 and a fill of 0.130 + 0.5 × 0.770 ≈ 0.515.
                fillImage.fillAmount = progressPadding.Start + progress * (end - progressPadding.Start);
            }
        }

        private void WarnIfNecessary()
        {
            if (fillImage == null)
            {
                return;
            }

            // This check runs on every redraw, so a wrong image type logs a warning each time
            // progress changes.
            if (fillImage.type != Image.Type.Filled)
            {
                Debug.LogWarningFormat("The type of fill image is {0}. It should be {1} for the progress bar to work.", fillImage.type, Image.Type.Filled);
            }
        }
    }
}
