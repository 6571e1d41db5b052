/*
 * The campaign screen's "watch a video for a pack" button. It shows only while a video can be
 * played; its click goes to the campaign view.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TCG.UI
{
    public class VideoButtonPresenter : MonoBehaviour
    {
        [SerializeField] private Button button;
        [SerializeField] private GameObject root;

        public void SetActive(bool active)
        {
            var target = root != null ? root : gameObject;
            target.SetActive(active);
            if (button != null)
            {
                button.interactable = active;
            }
        }
    }
}
