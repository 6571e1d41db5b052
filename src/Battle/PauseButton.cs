/*
 * Pauses or resumes a BattleControllerRegular and shows or hides the battle pause alert to match.
 * Like the speed button, it hides itself for any other controller type.
 */
using IXBERO.AlertSystem;
using TCG.Controller;
using UnityEngine;
using TCG.UI;

namespace TCG.Battle
{
	public class PauseButton : MonoBehaviour
	{
		private BattleControllerRegular _battleController;

		public void OnClicked()
		{
			TogglePause();
		}

		public void SetBattleController(BattleControllerBase battleController)
		{
			_battleController = battleController as BattleControllerRegular;
			gameObject.SetActive(_battleController != null);
		}

		private void TogglePause()
		{
			// Reads the controller's IsPaused rather than a local flag, so it stays in step with
			// pauses and resumes made elsewhere. The alert receives the controller through its
			// Init callback.
			if (_battleController.IsPaused)
			{
				_battleController.Play();
				AlertController.Instance.Hide(AlertController.Instance.GetAlert<BattlePauseAlert>());
			}
			else
			{
				_battleController.Pause();
				AlertController.Instance.Show<BattlePauseAlert>(alert => { alert.Init(_battleController); });
			}
		}
	}
}
