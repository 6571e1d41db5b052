/*
 * Builds on the padded image fill bar and tints the fill image with one colour when progress is
 * exactly full and another colour otherwise. The tint is applied on every redraw, after the base
 * class has set the fill amount.
 */
using System;
using TCG.ExtensionMethods;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TCG.UI
{
    /// <summary>
    /// Filling progress of <see cref="Image"/> by changing its <see cref="Image.fillAmount"/> based on given progress value in <cref>[0;1]</cref>.
    /// Also has added horizontal padding, where, for example, you want to offset fillAmount to 0 by 100 pixels on a 768-pixel-wide 
    /// progress bar from left to right, where leftmost is 0.
    /// In that case you would set <see cref="progressPadding"/> to 100 / 768.
    /// changes its color when progress is full.
    /// </summary>
    public class ProgressBarImageFillWithColor : ProgressBarImageFill
    {
        [SerializeField]
        private Color normalColor;

        [SerializeField]
        private Color colorWhenFull;

        protected override void UpdateView()
        {
            // The base class sets fillAmount first, and the colour is then applied on top of it.
            base.UpdateView();

            if (FillImage == null)
            {
                return;
            }

            // Progress is clamped when it is set, so any value of 1 or above reaches this branch;
            // 0.999 still gets the normal colour.
            if (Progress == 1)
            {
                FillImage.color = colorWhenFull;
            }
            else
            {
                FillImage.color = normalColor;
            }
        }
    }
}
