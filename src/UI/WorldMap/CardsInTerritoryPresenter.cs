/*
 * The strip of cards under a focused territory: the cards that can be found there. Moving to
 * another territory fades the strip out and back in over the given duration, refilling it at the
 * midpoint; a duration of 0 refills it at once.
 */
using System.Collections;
using TCG.ExtensionMethods;
using TCG.Properties;
using UnityEngine;

namespace TCG.UI.WorldMap
{
    public class CardsInTerritoryPresenter : MonoBehaviour
    {
        [SerializeField] private Transform cardParent;
        [SerializeField] private RewardCardPresenter cardPrefab;
        [SerializeField] private CanvasGroup canvasGroup;

        public void SetTerritory(int territoryIndex, float transitionDuration)
        {
            StopAllCoroutines();

            if (transitionDuration <= 0f || !isActiveAndEnabled)
            {
                Fill(territoryIndex);
                canvasGroup.alpha = 1f;
            }
            else
            {
                StartCoroutine(Transition(territoryIndex, transitionDuration));
            }
        }

        private IEnumerator Transition(int territoryIndex, float duration)
        {
            float half = duration * 0.5f;
            for (float t = 0f; t < half; t += Time.deltaTime)
            {
                canvasGroup.alpha = 1f - t / half;
                yield return null;
            }

            Fill(territoryIndex);
            for (float t = 0f; t < half; t += Time.deltaTime)
            {
                canvasGroup.alpha = t / half;
                yield return null;
            }

            canvasGroup.alpha = 1f;
        }

        private void Fill(int territoryIndex)
        {
            cardParent.DestroyChildren();
            foreach (var card in CardProperties.AllCardProperties)
            {
                // UnlockTerritory is 1-based, territory indices 0-based.
                if (card.UnlockTerritory == territoryIndex + 1)
                {
                    var instance = Instantiate(cardPrefab.gameObject);
                    instance.transform.SetParent(cardParent, false);
                    instance.GetComponent<RewardCardPresenter>().SetCard(card);
                }
            }
        }
    }
}
