/*
 * Plays feedback sounds for a Button. The configured clip plays when onClick fires, and
 * notInteractableClip plays when the pointer clicks the Button while it isn't interactable,
 * because onClick doesn't fire in that case.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TCG.Audio
{
    [RequireComponent(typeof(Button))]
    public class PlayAudioOnButtonClick : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        private AudioPlayer.Clip clip;

        [SerializeField]
        private AudioPlayer.Clip notInteractableClip = AudioPlayer.Clip.ClickNotAllowed;

        private Button _button;

        protected void Awake()
        {
            _button = GetComponent<Button>();
            if (_button == null)
            {
                Debug.LogErrorFormat("{0} doesn't have a Button component attached!", gameObject.name);
            }
        }

        /// <summary>
        /// The listener is added on enable and removed on disable, so a disabled component plays
        /// nothing and re-enabling doesn't register it twice.
        /// </summary>
        protected void OnEnable()
        {
            _button.onClick.AddListener(OnButtonClick);
        }

        protected void OnDisable()
        {
            _button.onClick.RemoveListener(OnButtonClick);
        }

        private void OnButtonClick()
        {
            AudioPlayer.PlayIfAvailable(clip);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!_button.interactable)
            {
                AudioPlayer.PlayIfAvailable(notInteractableClip);
            }
        }
    }
}
