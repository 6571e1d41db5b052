/*
 * Shows why the game is locked and offers one action button for it: a beta-ended message with a
 * feedback button, or an update-required message with an update button. SetReason fills in the
 * texts and stores the reason. OnActionButtonClicked reads that reason to choose what to open.
 */
using IXBERO.Localization;
using TCG.SceneLoading;
using TMPro;
using UnityEngine;

namespace TCG.UI
{
	public class LockedGameViewController : MonoBehaviour
	{
		[SerializeField]
		TextMeshProUGUI reasonText;

		[SerializeField]
		GameObject actionButton;

		[SerializeField]
		TextMeshProUGUI actionButtonText;

		LockReason _reason;

		// MonoBehaviour

		void Awake ()
		{
			// Starts as the update prompt, so the screen has text even if no reason is ever set.
			this.SetReason (LockReason.NewVersionAvailable);
		}

		// Publics

		public void SetReason (LockReason reason)
		{
			this._reason = reason;
			switch (this._reason) {
				case LockReason.BetaEnded:
					this.BetaEnded ();
					break;
				case LockReason.NewVersionAvailable:
					this.NewVersionAvailable ();
					break;
			}
		}

		public void OnActionButtonClicked ()
		{
			// BetaEnded opens a mail link and NewVersionAvailable opens the store URL. Any other
			// reason does nothing.
			switch (this._reason) {
				case LockReason.BetaEnded:
					Application.OpenURL ("mailto:betatest@studio.example");
					break;
				case LockReason.NewVersionAvailable:
					Application.OpenURL (Constants.AppStoreURL);
					break;
			}
		}

		// Private

		void BetaEnded ()
		{
			// The locked message is formatted with the game's full title.
			TextLocalizer.SetOriginalText (this.reasonText, Localization.Format (Localization.Key ("CALROFEN_GAME_LOCKED"), SharedKeys.GetFullTitle ()));
			TextLocalizer.SetOriginalText (this.actionButtonText, Localization.Key ("CALROFEN_SEND_FEEDBACK"));
			this.actionButton.SetActive (true);
		}

		void NewVersionAvailable ()
		{
			TextLocalizer.SetOriginalText (this.reasonText, Localization.Key("update_required"));
			TextLocalizer.SetOriginalText (this.actionButtonText, Localization.Key("update_imperative_verb"));
			this.actionButton.SetActive (true);
		}
	}
}
