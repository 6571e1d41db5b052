/*
 * The visuals inside a pack slot: the pack image, its opening time or remaining time, the
 * speed-up cost in diamonds and the speed-up icon, plus the intro played when a new pack lands and
 * the outro played after it was opened. The outro shows the pack's coins and diamonds and calls
 * back once it has run for outroDuration seconds.
 */
using System;
using System.Collections;
using IXBERO.Localization;
using TCG.CardPacks;
using TCG.Utilities;
using TMPro;
using UnityEngine;

namespace TCG.UI
{
    public class CardPackSlotStatePresenter : MonoBehaviour
    {
        private static readonly int IntroTriggerHash = Animator.StringToHash("Intro");
        private static readonly int OutroTriggerHash = Animator.StringToHash("Outro");

        [SerializeField] private CardPackPresenter cardPack;
        [SerializeField] private TextMeshProUGUI timeLabel;
        [SerializeField] private TextMeshProUGUI costLabel;
        [SerializeField] private GameObject upspeedIcon;
        [SerializeField] private Animator animator;

        [SerializeField, Header("Outro")] private TextMeshProUGUI outroCoinsLabel;
        [SerializeField] private TextMeshProUGUI outroDiamondsLabel;
        [SerializeField] private float outroDuration = 1f;

        public void SetData(CardPackType type, int upSpeedCostDiamonds, TimeSpan openingTime)
        {
            cardPack.SetData(type);
            UpdateCost(upSpeedCostDiamonds);
            UpdateTime(openingTime);
        }

        public void UpdateTime(TimeSpan timeLeft)
        {
            TextLocalizer.SetOriginalText(timeLabel, Localization.Duration(timeLeft));
        }

        public void UpdateCost(int diamonds)
        {
            TextLocalizer.SetOriginalText(costLabel, Localization.Integer(diamonds));
        }

        public void SetUpspeedIcon(bool show)
        {
            upspeedIcon.SetActive(show);
        }

        public void PlayIntro()
        {
            animator.SetTrigger(IntroTriggerHash);
        }

        public void PlayOutro(Action onDone, int coins, int diamonds)
        {
            outroCoinsLabel.gameObject.SetActive(coins > 0);
            outroDiamondsLabel.gameObject.SetActive(diamonds > 0);
            TextLocalizer.SetOriginalText(outroCoinsLabel, Localization.Integer(coins));
            TextLocalizer.SetOriginalText(outroDiamondsLabel, Localization.Integer(diamonds));
            animator.SetTrigger(OutroTriggerHash);
            if (isActiveAndEnabled)
            {
                StartCoroutine(CallAfterOutro(onDone));
            }
            else if (onDone != null)
            {
                // Nothing can play while the slot is hidden, so the outro counts as done.
                onDone();
            }
        }

        private IEnumerator CallAfterOutro(Action onDone)
        {
            yield return new WaitForSeconds(outroDuration);
            onDone.Fire();
        }
    }
}
