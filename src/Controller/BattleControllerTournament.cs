/*
 * Runs a tournament battle: a regular timed battle against another player's deck, set up from the
 * tournament scene data. The result holds both online players, the league before the battle and
 * the trophies before and after it, moved by the opponent's signed TrophiesDeltaWin on a win and
 * TrophiesDeltaLose otherwise. The trophies are applied to the current tournament, which sends
 * them to the server, and the player's result is applied and saved.
 */
using System.Collections.Generic;
using TCG.Model;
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
			var tournament = RootController.Instance.GameSparksControllerGame.TournamentController.CurrentTournament;
			var opponent = _sceneData.OnlineOpponent;
			var player = RootController.Instance.Player;
			_result.OnlineOpponent = opponent;
			_result.OnlinePlayer = new OnlinePlayer
			{
				Name = RootController.Instance.GameSparksControllerForever.Authenticator.DisplayName,
				Trophies = tournament.Trophies,
				Level = player.Level,
				Deck = new List<PlayerCard>(player.ActiveBattleDeck)
			};
			_result.PreviousLeague = tournament.CurrentLeagueIndex;
			_result.TrophiesBefore = tournament.Trophies;
			_result.TrophiesAfter = tournament.Trophies + (_result.PlayerWon ? opponent.TrophiesDeltaWin : opponent.TrophiesDeltaLose);
		}

		protected override void ApplyBattleResults()
		{
			RootController.Instance.GameSparksControllerGame.TournamentController.ApplyBattleResult(_result);
			RootController.Instance.Player.OnBattleEnded(_result);
			RootController.Instance.SaveAll();
		}
	}
}
