/*
 * Passes a card preview's events on to its parent collection view: a finished use animation closes
 * the preview and refreshes the presenters, and cancel undoes the use and plays a button click.
 */
using IXBERO.Localization;
using TCG.UI;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TCG.Audio;

namespace TCG.UI
{
    public class PreviewCard : MonoBehaviour
    {
        /// <summary>
        /// The parent collection view controller
        /// </summary>
        [SerializeField]
        private BaseCardCollectionViewController collectionView;

        public void OnUseAnimationFinish()
        {
            collectionView.TurnOffPreview();
            collectionView.UpdatePresentersAfterSwitch();
        }

        public void OnCancelClicked()
        {
            collectionView.CancelUseCard();
            // The click sound plays after the cancel has been passed to the collection view.
            AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.ButtonClick);
        }
    }
}
