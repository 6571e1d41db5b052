/*
 * Shown for a pack slot whose pack is still locked. It shows the pack and its remaining time,
 * starts unlocking it when no other slot is unlocking, and otherwise offers to open it at once for
 * the speed-up diamonds, which opens it like a ready pack; a pack that became ready meanwhile opens at once.
 * The time and cost refresh every second while it is shown.
 */
using System;
using System.Collections;
using IXBERO.AlertSystem;
using IXBERO.Localization;
using TCG.CardPacks;
using TCG.Controller;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.UI
{
    public class OpenPackAlert : Alert
    {
        [SerializeField] private CardPackPresenter cardPack;
        [SerializeField] private TextMeshProUGUI timeLabel;
        [SerializeField] private TextMeshProUGUI costLabel;
        [SerializeField] private Button startUnlockingButton;
        [SerializeField] private Button openNowButton;

        public CardPackPromise Promise { get; private set; }

        public void SetData(CardPackPromise promise)
        {
            Promise = promise;
            cardPack.SetData(promise.Type);
            UpdateContent();
            if (isActiveAndEnabled)
            {
                StopAllCoroutines();
                StartCoroutine(UpdateEverySecond());
            }
        }

        private IEnumerator UpdateEverySecond()
        {
            while (Promise != null)
            {
                yield return new WaitForSeconds(1f);
                UpdateContent();
            }
        }

        private void UpdateContent()
        {
            var controller = RootController.Instance.CardPackController;
            TimeSpan timeLeft = Promise.IsUnlocking ? Promise.TimeLeft : Promise.Properties.OpeningTime;
            TextLocalizer.SetOriginalText(timeLabel, Localization.Duration(timeLeft));
            TextLocalizer.SetOriginalText(costLabel, Localization.Integer(Promise.UpSpeedCostDiamonds));
            startUnlockingButton.gameObject.SetActive(!Promise.IsUnlocking && !controller.IsUnlockingSomeSlot);
            openNowButton.interactable = RootController.Instance.Player.Diamonds >= Promise.UpSpeedCostDiamonds;
        }

        public void OnStartUnlockingClicked()
        {
            RootController.Instance.CardPackController.StartUnlocking(Promise.OccupiedSlotIndex);
            Hide();
        }

        public void OnOpenNowClicked()
        {
            var slot = Promise.OccupiedSlotIndex;
            var controller = RootController.Instance.CardPackController;
            Hide();
            if (Promise.IsAvailable)
            {
                controller.OpenPack(slot);
            }
            else
            {
                controller.OpenPackWithDiamonds(slot);
            }
        }

        public void OnCloseClicked()
        {
            Hide();
        }
    }
}
