/*
 * One tier of the endurance ladder: its number, the packs it rewards, and whether it is done or
 * the tier to fight next.
 */
using IXBERO.Localization;
using TCG.CardPacks;
using TCG.ExtensionMethods;
using TMPro;
using UnityEngine;

namespace TCG.UI
{
    public class EnduranceTierPresenter : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI tierNumberLabel;
        [SerializeField] private Transform rewardParent;
        [SerializeField] private CardPackPresenter rewardPrefab;
        [SerializeField] private GameObject completedCheckmark;
        [SerializeField] private GameObject currentHighlight;

        /// <summary>
        /// tierIndex is zero-based and is shown one higher, so index 0 reads "1". The completed and
        /// current flags are set independently of each other, so the caller decides which tier gets
        /// which.
        /// </summary>
        public void SetData(int tierIndex, CardPackType[] rewards, bool completed, bool current)
        {
            TextLocalizer.SetOriginalText(tierNumberLabel, Localization.Integer(tierIndex + 1));
            completedCheckmark.SetActive(completed);
            currentHighlight.SetActive(current);

            // The previous reward icons are destroyed first so that a reused row doesn't pile them
            // up. A null rewards array leaves the row with no packs.
            rewardParent.DestroyChildren();
            if (rewards == null)
            {
                return;
            }

            // Each pack type gets its own presenter in array order, so a repeated type shows as
            // repeated icons.
            foreach (var reward in rewards)
            {
                var instance = Instantiate(rewardPrefab.gameObject);
                instance.transform.SetParent(rewardParent, false);
                instance.GetComponent<CardPackPresenter>().SetData(reward);
            }
        }
    }
}
