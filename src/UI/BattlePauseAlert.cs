/*
 * Pause dialog for a regular battle, offering close, restart and give-up. Restart and give-up each
 * queue a yes/no confirmation and hide this alert. Confirming hides the alert and calls the
 * controller's restart or give-up; declining shows a pause alert again. Disabling this alert
 * always resumes the battle, so the confirmation pauses the battle again when it is set up.
 */
using IXBERO.AlertSystem;
using IXBERO.Localization;
using TCG.Controller;
using UnityEngine;

namespace TCG.UI {
	
	public class BattlePauseAlert : Alert {

		[SerializeField]
		private GameObject restartButton;

		private BattleControllerRegular _battleController;

		// Called by AlertController when an alert is instantiated
		public void Init(BattleControllerRegular battle) {
			this._battleController = battle;

            // Tournament battles get no restart button; all other regular battles keep it.
            BattleControllerTournament tournament = battle as BattleControllerTournament;
            bool isTournament = tournament != null;

            //hide restart button in case of tournament bot battle
            restartButton.SetActive(!isTournament);
		}

		protected override void OnDisable() {
			base.OnDisable();
			_battleController.Play();
		}

		public void OnRestartButtonClick() {
			// show are you sure alert
			BattleControllerBase battleController = this._battleController;
			AlertController.Instance.ShowAfterOthers<GenericAlert>(alert => {
				battleController.Pause();
				alert.LookLikeYesNoAlert(Localization.Key("restart_are_you_sure"), Restart, Unhide);
			}, null);

			Hide();
		}

		public void OnGiveUpButtonClick() {
			// show are you sure alert
			BattleControllerBase battleController = this._battleController;
			AlertController.Instance.ShowAfterOthers<GenericAlert>(alert => {
				battleController.Pause();
				alert.LookLikeYesNoAlert(Localization.Key("give_up_are_you_sure"), GiveUp, Unhide);
			}, null);

			Hide();
		}

		public void OnCloseButtonClick() {
			Hide();
		}

		#region Helper methods

		private void Unhide() {
			// Declining shows a newly queued pause alert rather than this hidden one.
			AlertController.Instance.ShowAfterOthers<BattlePauseAlert>(null, null);
		}

		private void GiveUp() {
			Hide();
			_battleController.PlayerGivesUp();
		}

		private void Restart() {
			Hide();
			_battleController.PlayerRestarts();
		}

		#endregion
	}
}
