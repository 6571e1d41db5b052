/*
 * A message alert with one or two buttons, configured before each show: yes/no, ok, one button
 * with an optional cancel action, or two buttons. A button click hides the alert and then runs
 * that button's action; the close button (while enabled) hides it and runs the cancel action.
 * Each configuration makes the alert cancellable and its close button enabled again.
 */
using System;
using IXBERO.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IXBERO.AlertSystem
{
    public class GenericAlert : Alert
    {
        [SerializeField]
        [Header("Generic alert")]
        private TextMeshProUGUI messageText;

        [SerializeField]
        private Button firstButton;

        [SerializeField]
        private TextMeshProUGUI firstButtonText;

        [SerializeField]
        private Button secondButton;

        [SerializeField]
        private TextMeshProUGUI secondButtonText;

        [SerializeField]
        private GameObject closeButton;

        private Action _onFirstButton;
        private Action _onSecondButton;
        private Action _onCancel;
        private bool _cancellable = true;

        public override bool Cancellable
        {
            get { return _cancellable; }
            set { _cancellable = value; }
        }

        public bool CloseButtonEnabled
        {
            get { return closeButton != null && closeButton.activeSelf; }
            set
            {
                if (closeButton != null)
                {
                    closeButton.SetActive(value);
                }
            }
        }

        /// <summary>
        /// Yes runs onYes; no and cancelling run onNo.
        /// </summary>
        public void LookLikeYesNoAlert(Localization.Localization.RawString text, Action onYes, Action onNo = null)
        {
            ConfigureAsDoubleButtonAlert(text, Localization.Localization.Key("yes"), Localization.Localization.Key("no"), onYes, onNo);
            _onCancel = onNo;
        }

        public void LookLikeOkAlert(Localization.Localization.RawString text)
        {
            ConfigureAsSingleButtonAlert(text, Localization.Localization.Key("ok"), null);
        }

        public void ConfigureAsSingleButtonAlert(Localization.Localization.RawString text, Localization.Localization.RawString buttonText, Action onButton, Action onCancel = null)
        {
            Configure(text, onButton, null, onCancel);
            TextLocalizer.SetOriginalText(firstButtonText, buttonText);
            secondButton.gameObject.SetActive(false);
        }

        public void ConfigureAsDoubleButtonAlert(Localization.Localization.RawString text, Localization.Localization.RawString firstText, Localization.Localization.RawString secondText, Action onFirst, Action onSecond)
        {
            Configure(text, onFirst, onSecond, null);
            TextLocalizer.SetOriginalText(firstButtonText, firstText);
            TextLocalizer.SetOriginalText(secondButtonText, secondText);
            secondButton.gameObject.SetActive(true);
        }

        /// <summary>
        /// UI: the first (yes, ok) button.
        /// </summary>
        public void OnFirstButtonClicked()
        {
            Close(_onFirstButton);
        }

        /// <summary>
        /// UI: the second (no) button.
        /// </summary>
        public void OnSecondButtonClicked()
        {
            Close(_onSecondButton);
        }

        /// <summary>
        /// UI: the close button.
        /// </summary>
        public void OnCloseButtonClicked()
        {
            if (Cancellable)
            {
                Close(_onCancel);
            }
        }

        private void Configure(Localization.Localization.RawString text, Action onFirst, Action onSecond, Action onCancel)
        {
            _onFirstButton = onFirst;
            _onSecondButton = onSecond;
            _onCancel = onCancel;
            Cancellable = true;
            CloseButtonEnabled = true;
            TextLocalizer.SetOriginalText(messageText, text);
            firstButton.gameObject.SetActive(true);
        }

        private void Close(Action action)
        {
            Hide();
            if (action != null)
            {
                action();
            }
        }
    }
}
