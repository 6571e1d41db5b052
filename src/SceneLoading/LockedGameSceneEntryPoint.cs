/*
 * Passes the lock reason from the loaded scene data to the locked-game view. Any other data leaves
 * the view at its default update prompt.
 */
using TCG.UI;
using UnityEngine;

namespace TCG.SceneLoading
{
	public class LockedGameSceneEntryPoint : SceneEntryPoint
	{
		[SerializeField]
		LockedGameViewController controller;

		public override void OnSceneLoaded (ISceneData data)
		{
			var lockedGameSceneData = data as LockedGameSceneData;
			if (lockedGameSceneData != null) {
				this.controller.SetReason (lockedGameSceneData.Reason);
			}
		}
	}
}
