/*
 * Signs the player in with a user name and password, or registers a new account with a display
 * name as well. Success closes the alert; a failure shows the error text.
 */
using IXBERO.AlertSystem;
using IXBERO.Localization;
using TCG.Controller;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.UI
{
    public class ALDEFENLoginAlert : Alert
    {
        [SerializeField] private TMP_InputField displayNameInput;
        [SerializeField] private TMP_InputField userNameInput;
        [SerializeField] private TMP_InputField passwordInput;
        [SerializeField] private Button loginButton;
        [SerializeField] private Button registerButton;
        [SerializeField] private TextMeshProUGUI errorLabel;

        /// <summary>
        /// Each showing hides an earlier error and enables both buttons again.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            errorLabel.gameObject.SetActive(false);
            SetButtonsInteractable(true);
        }

        public void OnLoginClicked()
        {
            // Both buttons stay disabled until OnResult runs, so a login and a register can't
            // overlap or repeat while a request is pending.
            SetButtonsInteractable(false);
            // The user name is trimmed, but the password is passed exactly as typed, spaces
            // included.
            Authenticator.Login(userNameInput.text.Trim(), passwordInput.text, result => OnResult(result.Success));
        }

        public void OnRegisterClicked()
        {
            SetButtonsInteractable(false);
            // The display name and user name are trimmed here too, and the password is again
            // passed as typed.
            Authenticator.Register(displayNameInput.text.Trim(), userNameInput.text.Trim(), passwordInput.text, result => OnResult(result.Success));
        }

        public void OnCloseClicked()
        {
            Hide();
        }

        /// <summary>
        /// The authenticator is looked up on each use rather than kept, so it is whatever the root
        /// controller holds at call time.
        /// </summary>
        private static global::GameSparks.GameSparksAuthenticator Authenticator
        {
            get { return RootController.Instance.GameSparksControllerForever.Authenticator; }
        }

        private void OnResult(bool success)
        {
            // This guards a late callback after the alert was destroyed, since Unity's == reports
            // a destroyed object as null.
            if (this == null)
            {
                return;
            }

            // The buttons come back on either outcome, so a failed attempt can be retried.
            SetButtonsInteractable(true);
            if (success)
            {
                Hide();
            }
            else
            {
                errorLabel.gameObject.SetActive(true);
                TextLocalizer.SetOriginalText(errorLabel, Localization.Key("ALDEFEN_ERROR"));
            }
        }

        private void SetButtonsInteractable(bool interactable)
        {
            loginButton.interactable = interactable;
            registerButton.interactable = interactable;
        }
    }
}
