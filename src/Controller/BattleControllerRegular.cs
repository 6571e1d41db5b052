/*
 * Adds a time limit, result handling and player give-up or restart to the shared battle
 * controller. Reset reads the duration from a new BattleProperties and turns off interaction until
 * the battle has fully started. Each time update checks whether the time has run out. Ending a
 * battle runs the base end logic first and then applies and shows the result. Give-up and restart
 * only set the result before ending. A private helper writes both players' health, energy and
 * table cards out as text.
 */
using System.Linq;
using System.Text;
using TCG.Battle;
using TCG.Effects;
using TCG.ExtensionMethods;
using TCG.Model;
using TCG.Properties;
using TCG.Tutorial;
using TCG.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TCG.Controller {
    public abstract class BattleControllerRegular : BattleControllerBase {

		private float _battleTime = 0;

		protected BattleControllerRegular() {
		}

		#region Unity methods

		public override void Reset() {
			base.Reset();
            BattleProperties properties = new BattleProperties();
			BattleDurationInSeconds = properties.BattleDurationInSeconds;

            // disable battle interaction by default until battle fully started.
            battlePresenter.SetInteractionEnabled(false);
		}

		#endregion
        #region Battle logic methods

        protected override void EndBattle() {
			// Base end logic runs first, so the result is applied to a battle that has already
			// ended.
			base.EndBattle();
			ApplyAndShowBattleResult();
        }

		protected override void UpdateTime() {
			base.UpdateTime();

			// Less-or-equal, so a time update that overshoots zero still times out.
			if (BattleSecondsLeft <= 0)
			{
				BattleTimedOut();
			}
		}

		#endregion
		#region Gameplay methods

		public virtual void PlayerGivesUp() {
			// Giving up counts as a loss for the player.
			_result.Result = Battle.BattleResult.ResultType.OpponentWon;
			EndBattle();
		}

		public virtual void PlayerRestarts() {
			// A battle that has already ended (retry from the defeat screen) keeps its applied
			// result.
			if (IsEnded) return;
			// Restart ends the current battle as a tie; nothing in this method starts a new one.
			_result.Result = Battle.BattleResult.ResultType.Tie;

			EndBattle();
		}

		#endregion
        #region Debug methods

		/// <summary>
		/// Writes the opponent block first, then the player block. For example, "Opponent (health:
		/// 10/20, energy: 3/5)" is followed by one indented line per table slot, such as "[0]
		/// EMPTY" or "[1] key: 4/6".
		/// </summary>
		private string StateString() {
			const string indent = "    ";
			const string newline = "\n";
			var sb = new StringBuilder();
            AddPlayerStatsToStateString("Opponent", Opponent, sb, newline);
            for (int i = 0; i < Opponent.Table.Length; i++)
            {
                AddCardToStateString(i, Opponent.Table[i], sb, indent, newline);
            }
            AddPlayerStatsToStateString("Player", Player, sb, newline);
			for (int i = 0; i < Player.Table.Length; i++)
            {
                AddCardToStateString(i, Player.Table[i], sb, indent, newline);
            }
			return sb.ToString();
		}

		private static void AddPlayerStatsToStateString(string name, BattlePlayer player, StringBuilder sb, string newline) {
			sb.Append(name).Append(" (");
			sb.Append("health: ").Append(player.CurrentHealth).Append("/").Append(player.MaxHealth).Append(", ");
			sb.Append("energy: ").Append(player.CurrentEnergy).Append("/").Append(player.MaxEnergy).Append(")");
			sb.Append(newline);
		}

		private static void AddCardToStateString(int i, BattleCard card, StringBuilder sb, string indent, string newline) {
			sb.Append(indent).Append("[").Append(i).Append("] ");
			if (card == null) {
				sb.Append("EMPTY");
			} else {
				sb.Append(card.Properties.BaseKey).Append(": ").Append(card.CurrentHealth).Append("/").Append(card.MaxHealth);
			}
			sb.Append(newline);
		}

		#endregion
	}
}
