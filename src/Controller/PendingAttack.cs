/*
 * One attack on its way: who attacks whom from which slot to which, when it started, and what it
 * carries (stun, poison, a damage-over-time tick). It lands once the attacking card's attack
 * duration has passed since its start, and deals the attacking card's attack.
 */
using TCG.Model;

namespace TCG.Controller
{
	public class PendingAttack
	{
		public BattlePlayer Attacker { get; set; }
		public BattlePlayer Defender { get; set; }
		public int FromIndex { get; set; }
		public int ToIndex { get; set; }
		public float StartTime { get; set; }
		public BattleCard AttackingCard { get; set; }
		public BattleCard DefendingCard { get; set; }
		public bool StunDefender { get; set; }
		public bool PoisonDefender { get; set; }
		public bool IsAttackingPlayer { get; set; }
		/// <summary>
		/// The defending card's health just before the hit; rampage carries the rest on.
		/// </summary>
		public float CardHealthAtImpact { get; set; }
		public DamageOverTime DamageOverTime { get; set; }

		public virtual bool IsFinished(float currentTime)
		{
			return currentTime - StartTime >= AttackingCard.AttackDurationInSeconds;
		}

		public virtual float Damage
		{
			get { return AttackingCard.Attack; }
		}
	}
}
