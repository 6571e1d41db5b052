/*
 * Keeps the device screen from sleeping while this component is enabled, and restores the system
 * sleep setting when it is disabled or destroyed.
 */
using UnityEngine;

namespace TCG {
	
	public class WakeLock : MonoBehaviour {

		protected void OnEnable() {
			SetLockEnabled(true);
		}

		protected void OnDisable() {
			SetLockEnabled(false);
		}

		protected void OnDestroy() {
			SetLockEnabled(false);
		}

		public void SetLockEnabled(bool enabled) {
			Screen.sleepTimeout = enabled ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;
		}
	}
}
