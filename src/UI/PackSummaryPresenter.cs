/*
 * Shows the opened-pack summary. ShowSummary activates the screen and adds one
 * PackCardSummaryPresenter tile per reward. It then orders the tiles by rarity, highest first, and
 * locks the continue button for EnableContinueDelay seconds. HideSummary hides the screen and
 * destroys the tiles, so the next summary starts with an empty parent.
 */
using System.Collections;
using System.Collections.Generic;
using IXBERO.Localization;
using TCG.CardPacks;
using TCG.ExtensionMethods;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.UI
{
    public class PackSummaryPresenter : MonoBehaviour
    {
        [SerializeField] private GameObject cardSummaryCardPrefab;
        [SerializeField] private Transform cardSummaryParent;
        
        [SerializeField] private Button continueButton;

        private const float EnableContinueDelay = 1.5f;

        public void ShowSummary(List<CardPackEffect> effects)
        {
            gameObject.SetActive(true);

            foreach (var effect in effects)
            {
                var instance = Instantiate(cardSummaryCardPrefab);
                instance.transform.SetParent(cardSummaryParent);
				// SetParent keeps world position by default, so the scale is reset to one after
				// parenting.
				instance.transform.localScale = Vector3.one;
				
                var presenter = instance.GetComponent<PackCardSummaryPresenter>();
                presenter.SetData(effect);
            }

            SortChildren();

            StartCoroutine(EnableContinueButton(EnableContinueDelay));
        }

        /// <summary>
        /// Selection sort by rarity, highest first. Each pass moves the highest remaining tile to
        /// position i. For example, [0, 2, 1] becomes [2, 0, 1] and then [2, 1, 0]. Because the
        /// comparison is strictly greater, the first of equal rarities wins, and ties keep their
        /// order.
        /// </summary>
        private void SortChildren()
        {
            // Starts below any rarity value so the first child scanned always becomes the
            // candidate. It is reset to this value after each pass.
            var highestRarity = -1;
            for (var i = 0; i < cardSummaryParent.childCount; i++)
            {
                var highestI = i;
                for (var j = i; j < cardSummaryParent.childCount; j++)
                {
                    // Every child of cardSummaryParent must carry a PackCardSummaryPresenter.
                    var rarity = (int) cardSummaryParent.GetChild(j).GetComponent<PackCardSummaryPresenter>().Rarity;
                    
                    if (rarity > highestRarity)
                    {
                        highestRarity = rarity;
                        highestI = j;
                    }
                }
                cardSummaryParent.GetChild(highestI).SetSiblingIndex(i);
                highestRarity = -1;
            }
        }

        public void HideSummary()
        {
            gameObject.SetActive(false);
            cardSummaryParent.DestroyChildren();
        }

        private IEnumerator EnableContinueButton(float delay)
        {
            // The button stays locked for the delay, which is 1.5 s when called from ShowSummary.
            continueButton.interactable = false;

            yield return new WaitForSeconds(delay);

            continueButton.interactable = true;
        }
    }
}
