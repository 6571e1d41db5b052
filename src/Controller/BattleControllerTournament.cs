/*
 * Runs a tournament battle: a regular timed battle against another player's deck, set up from the
 * tournament scene data. The result names the online opponent; the player's result is applied and
 * saved.
 */
using TCG.SceneLoading;

namespace TCG.Controller
{
	public class BattleControllerTournament : BattleControllerRegular
	{
		private TournamentBattleSceneData _sceneData;

		public void SetupBattle(TournamentBattleSceneData sceneData)
		{
			_sceneData = sceneData;
			SetupBattleWithPlayers(sceneData.Player, sceneData.Opponent);
		}

		protected override void FillBattleResult()
		{
			_result.OnlineOpponent = _sceneData.OnlineOpponent;
		}

		protected override void ApplyBattleResults()
		{
			RootController.Instance.Player.OnBattleEnded(_result);
			RootController.Instance.SaveAll();
		}
	}
}
