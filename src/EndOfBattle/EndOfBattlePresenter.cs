/*
 * Base for end-of-battle screens. Show stores the scene data that Result reads, so Show must come
 * first; LeaveBattleScene sends game stats, and overrides keep that only by calling the base.
 */
using TCG;
using TCG.Battle;
using TCG.SceneLoading;
using UnityEngine;

namespace TCG.EndOfBattle
{
	public abstract class EndOfBattlePresenter : MonoBehaviour
	{
		protected EndOfBattleSceneData SceneData { get; private set; }

		protected BattleResult Result
		{
			get
			{
				return SceneData.BattleResult;
			}
		}

		public virtual void Show(EndOfBattleSceneData sceneData)
		{
			SceneData = sceneData;
		}

		public virtual void LeaveBattleScene()
		{
			PlayerDataServerCallHandler.SendGameStats();
		}
	}
}
