/*
 * Adds a friend by the invite code the player types. A successful add closes the alert with
 * SuccessfullyAdded set; a failure shows the error text and keeps the alert open.
 */
using IXBERO.AlertSystem;
using IXBERO.Localization;
using TCG.Controller;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.UI
{
    public class ALDEFENAddFriendAlert : Alert
    {
        [SerializeField] private TMP_InputField codeInput;
        [SerializeField] private Button addButton;
        [SerializeField] private TextMeshProUGUI errorLabel;

        public bool SuccessfullyAdded { get; private set; }

        /// <summary>
        /// Every showing starts clean: SuccessfullyAdded is false, the code field is empty, the
        /// error is hidden and the button is enabled, so a reopened alert keeps nothing from its
        /// last use.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            SuccessfullyAdded = false;
            codeInput.text = string.Empty;
            errorLabel.gameObject.SetActive(false);
            addButton.interactable = true;
        }

        public void OnAddClicked()
        {
            // Surrounding whitespace is dropped, so a blank code returns here before any request
            // and the button stays enabled.
            var code = codeInput.text.Trim();
            if (code.Length == 0)
            {
                return;
            }

            // The button stays disabled until the result arrives, so repeated clicks can't start a
            // second add while one is pending.
            addButton.interactable = false;
            var friends = RootController.Instance.GameSparksControllerForever.FriendsController;
            friends.AddFriend(code, result =>
            {
                // The result may arrive after the alert was destroyed; Unity's overloaded ==
                // reports a destroyed object as null, and touching its fields then would throw.
                if (this == null)
                {
                    return;
                }

                addButton.interactable = true;
                // This is set before Hide, so it already holds the outcome when the alert closes.
                SuccessfullyAdded = result.Success;
                if (result.Success)
                {
                    Hide();
                }
                else
                {
                    errorLabel.gameObject.SetActive(true);
                    TextLocalizer.SetOriginalText(errorLabel, Localization.Key("ALDEFEN_ERROR"));
                }
            });
        }

        public void OnCloseClicked()
        {
            Hide();
        }
    }
}
