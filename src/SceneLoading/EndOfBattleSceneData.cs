/*
 * Scene data handed to the end-of-battle scene: the battle result plus flags for opening a pack at
 * once, the view to go to and asking for notification permission.
 */
using TCG.Battle;
using TCG.UI;
using UnityEngine;

namespace TCG.SceneLoading
{
	public class EndOfBattleSceneData : ISceneData
	{
		public BattleResult BattleResult { get; set; }

		public bool ImmediatelyOpenPack { get; set; }

		ViewController.ViewType _targetView;
		public ViewController.ViewType TargetView
		{
			get { return _targetView; }
			set { _targetView = value; }
		}

		public bool AskForLocalNotificationPermission { get; set; }
	}
}
