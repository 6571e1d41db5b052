/*
 * Keeps the screen awake while the selected battle runs and lets it sleep while that battle is
 * paused, by passing the battle controller's pause events to the sibling WakeLock. It follows
 * whichever controller the scene entry point selects, unsubscribing from the old one before
 * subscribing to the new one. It also brings the lock in line with the new controller's pause
 * state straight away. When the app goes to the background during a running regular battle, it
 * pauses the battle and shows the pause alert.
 */
using TCG.Controller;
using TCG.SceneLoading;
using TCG.UI;
using UnityEngine;

namespace TCG.Battle {
	/// <summary>
	/// Controls WakeLock for the battle scene in accordance with the pause status of the battle.
	/// </summary>
	[RequireComponent(typeof(WakeLock))]
	public class BattleWakeLock : MonoBehaviour {

		#region Fields

		[SerializeField]
		private BattleSceneEntryPoint sceneEntryPoint;

		private BattleControllerBase _battleController;
		private WakeLock _wakeLock;

		#endregion
		#region Unity callbacks

		private void Awake() {
			_wakeLock = GetComponent<WakeLock>();
		}

		private void OnEnable() {
			// Catches up on a controller selected before this component was enabled, then
			// subscribes to later selections; a null controller simply leaves nothing to listen
			// to.
			OnBattleControllerSelected(sceneEntryPoint.CurrentBattleController);
			sceneEntryPoint.OnBattleControllerSelectedEvent += OnBattleControllerSelected;
		}

		private void OnDisable() {
			sceneEntryPoint.OnBattleControllerSelectedEvent -= OnBattleControllerSelected;

			StopListeningToPauses();
		}

		private void OnApplicationPause(bool paused) {
			Debug.Log("[BattleWakeLock] OnApplicationPause(" + paused + ")");
			// Only acts when going to the background, and only for a battle that is neither ended
			// nor paused and is a BattleControllerRegular; other controller types keep running.
			if (IsBattling && _battleController is BattleControllerRegular && paused && !_battleController.IsPaused) {
				Debug.Log("[BattleWakeLock] Pausing battle and showing alert");
				_battleController.Pause();
				IXBERO.AlertSystem.AlertController.Instance.Show<BattlePauseAlert>(alert => alert.Init(_battleController as BattleControllerRegular), null);
			}
		}

		#endregion
		#region Properties

		private bool IsBattling {
			get {
				return _battleController != null && !_battleController.IsEnded && !_battleController.IsPaused;
			}
		}

		#endregion
		#region Callbacks

		private void OnBattleControllerSelected(BattleControllerBase controller) {
			StopListeningToPauses();

			_battleController = controller;

			StartListeningToPauses();
		}

		#endregion
		#region Init/deinit

		private void StartListeningToPauses() {
			if (_battleController != null) {
				_battleController.OnBattlePausedEvent += OnBattlePaused;
				// Applies the current pause state at once, so an already paused controller turns
				// the lock off without waiting for the next event.
				OnBattlePaused(_battleController.IsPaused);
			}
		}

		private void StopListeningToPauses() {
			if (_battleController != null) {
				_battleController.OnBattlePausedEvent -= OnBattlePaused;
			}
		}

		#endregion
		#region Battle events

		private void OnBattlePaused(bool paused) {
			// Lock on while running, off while paused.
			_wakeLock.SetLockEnabled(!paused);
		}

		#endregion
	}
}
