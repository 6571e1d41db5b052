/*
 * The button of one tab in a TabView. Toggle flips it between active and inactive look; a click
 * (OnClicked, wired to the button) asks the TabView above it to make this tab active. It can be
 * clicked only while interactable.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TCG.UI.TabSystem
{
    public class TabButtonView : MonoBehaviour
    {
        [SerializeField]
        private Button button;

        [SerializeField]
        private GameObject activeGraphics;

        [SerializeField]
        private GameObject inactiveGraphics;

        [SerializeField]
        private bool isActive;

        public bool IsActive
        {
            get { return isActive; }
        }

        public bool interactable
        {
            get { return button == null || button.interactable; }
            set
            {
                if (button != null)
                {
                    button.interactable = value;
                }
            }
        }

        /// <summary>
        /// Flips the active state; animated is false while the TabView sets up its first tab.
        /// </summary>
        public void Toggle(bool animated)
        {
            isActive = !isActive;
            if (activeGraphics != null)
            {
                activeGraphics.SetActive(isActive);
            }
            if (inactiveGraphics != null)
            {
                inactiveGraphics.SetActive(!isActive);
            }
        }

        /// <summary>
        /// UI: the tab's button was clicked.
        /// </summary>
        public void OnClicked()
        {
            if (!interactable)
            {
                return;
            }

            TabView tabView = GetComponentInParent<TabView>();
            if (tabView != null)
            {
                tabView.OnTabButtonClicked(this);
            }
        }
    }
}
