/*
 * The light rays behind a new card in the pack summary. SetEffect tints them by the card's rarity
 * and FadeIn raises their alpha from 0 to 1 over fadeDuration.
 */
using System.Collections;
using TCG.CardPacks;
using TCG.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.UI
{
    public class CardRaysPresenter : MonoBehaviour
    {
        [SerializeField] private Image rays;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private float fadeDuration = 0.5f;

        /// <summary>
        /// Only a CardEffect naming a card the player owns picks a rarity tint. Any other effect,
        /// or a card name that GetCardByName doesn't find, leaves the rays white.
        /// </summary>
        public void SetEffect(CardPackEffect effect)
        {
            var color = Color.white;
            var cardEffect = effect as CardEffect;
            if (cardEffect != null)
            {
                var card = RootController.Instance.Player.GetCardByName(cardEffect.Name);
                if (card != null)
                {
                    color = GlobalUIColors.GetRarityColor(card.Rarity);
                }
            }

            rays.color = color;
        }

        public void FadeIn()
        {
            // Alpha is set to 0 first so that a repeated call restarts from transparent. An
            // inactive object can't start a coroutine, so it jumps straight to full alpha instead.
            canvasGroup.alpha = 0f;
            if (isActiveAndEnabled)
            {
                StartCoroutine(Fade());
            }
            else
            {
                canvasGroup.alpha = 1f;
            }
        }

        private IEnumerator Fade()
        {
            // t grows by each frame's time. With fadeDuration 0.5 and 0.1 s frames, alpha goes
            // roughly 0, 0.2, 0.4, 0.6, 0.8. A fadeDuration of 0 or less skips the loop.
            for (float t = 0f; t < fadeDuration; t += Time.deltaTime)
            {
                canvasGroup.alpha = t / fadeDuration;
                yield return null;
            }

            // The loop always stops short of 1, so the final alpha is set here.
            canvasGroup.alpha = 1f;
        }
    }
}
