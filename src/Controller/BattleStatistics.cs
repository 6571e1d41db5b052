/*
 * Holds the player, the opponent and a Time value for one battle.
 */
using UnityEngine;

namespace TCG.Controller
{
	public class BattleStatistics
	{
		public Model.BattlePlayer Player { get; set; }
		public Model.BattlePlayer Opponent { get; set; }
		public Time time;

		public BattleStatistics(){}
	}

}
