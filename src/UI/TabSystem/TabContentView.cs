/*
 * The content paired with one tab of a TabView: shown (its object active) while its tab is the
 * active one, hidden otherwise.
 */
using UnityEngine;

namespace TCG.UI.TabSystem
{
    public class TabContentView : MonoBehaviour
    {
        public bool IsShown
        {
            get { return gameObject.activeSelf; }
        }

        public virtual void ShowContent(bool show)
        {
            gameObject.SetActive(show);
        }
    }
}
