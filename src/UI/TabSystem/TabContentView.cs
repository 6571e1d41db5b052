/*
 * The content paired with one tab of a TabView: shown (its object active) while its tab is the
 * active one, hidden otherwise.
 */
using UnityEngine;

namespace TCG.UI.TabSystem
{
    public class TabContentView : MonoBehaviour
    {
        public bool IsShown { get; private set; }

        public virtual void ShowContent(bool show)
        {
            IsShown = show;
            gameObject.SetActive(show);
        }
    }
}
