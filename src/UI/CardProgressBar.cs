/*
 * Shows a card's progress toward its next level. SetCard stores the card and decides visibility on
 * its own: the bar is shown only when a card is set and its required progress is not negative.
 * SetProgressBar(bool) lets callers force the bar hidden, or shown. When shown, the fill ratio and
 * a localized "progress" label with current and maximum values are set. Full and not-full fills,
 * icons and the highlight are swapped by comparing progress with the maximum.
 */
using TCG.Effects;
using TCG.Model;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.UI
{
    public class CardProgressBar : MonoBehaviour
    {
        [SerializeField] private GameObject progressBarRoot;
        [SerializeField] private PeriodicHighlight progressBarHighlight;
        [SerializeField] private Image progressBarFillFull;
        [SerializeField] private Image progressBarFillNotFull;
        [SerializeField] private TextMeshProUGUI progressBarLabel;

        [SerializeField] private Image progressBarIcon;
        [SerializeField] private Sprite incompleteProgressIcon;
        [SerializeField] private Sprite completeProgressIcon;

        public PlayerCard Card { get; private set; }

        public void SetCard(PlayerCard card)
        {
            Card = card;

            SetProgressBar();
        }

        public void SetProgressBar()
        {
            var showProgress = ShouldShowProgressBar();
            SetProgressBar(showProgress);
        }

        /// <summary>
        /// Passing true requires Card to be set, because the card's progress is read below.
        /// </summary>
        public void SetProgressBar(bool showProgress)
        {
            progressBarRoot.SetActive(showProgress);

            if (showProgress)
            {
                var barMax = Card.RequiredProgressForNextLevel;
                SetProgress(Card.Progress, barMax);
                // A value of -1 never counts as full. Otherwise progress at or above the maximum
                // does, so 12 of 10 shows the full fill, the complete icon and the highlight.
                SetProgressBarState(barMax != -1 && Card.Progress >= barMax);
            }
        }

        private bool ShouldShowProgressBar()
        {
            return Card != null && Card.RequiredProgressForNextLevel >= 0;
        }

        private void SetProgress(long current, long nextMax)
        {
            // A maximum of zero or less is replaced by the current value. For example, current 5
            // with maximum 0 shows 5 of 5 and a full fill.
            if (nextMax <= 0)
            {
                nextMax = current;
            }

            // Clamp01 caps over-progress, so 15 of 10 fills the bar exactly to 1.
            progressBarFillNotFull.fillAmount = Mathf.Clamp01((float)current / nextMax);
            IXBERO.Localization.TextLocalizer.SetOriginalText(progressBarLabel, 
                IXBERO.Localization.Localization.Format(IXBERO.Localization.Localization.Key("progress"), IXBERO.Localization.Localization.Integer(current), IXBERO.Localization.Localization.Integer(nextMax)));
        }

        private void SetProgressBarState(bool barIsFull)
        {
            progressBarFillNotFull.gameObject.SetActive(!barIsFull);
            progressBarFillFull.gameObject.SetActive(barIsFull);
            progressBarIcon.sprite = barIsFull ? completeProgressIcon : incompleteProgressIcon;
            progressBarHighlight.enabled = barIsFull;
        }
    }
}
