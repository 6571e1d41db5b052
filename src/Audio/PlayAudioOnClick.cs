/*
 * Plays the configured clip through AudioPlayer.PlayIfAvailable on every pointer click, with no
 * interactable check.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace TCG.Audio
{
    public class PlayAudioOnClick : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        private AudioPlayer.Clip clip;

        public void OnPointerClick(PointerEventData eventData)
        {
            AudioPlayer.PlayIfAvailable(clip);
        }
    }
}
