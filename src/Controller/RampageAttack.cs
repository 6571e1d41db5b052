/*
 * The follow-up of a card with rampage that killed its target: the damage left over after the
 * target's health goes on to the defending player.
 */
namespace TCG.Controller
{
	public class RampageAttack : PendingAttack
	{
		public override float Damage
		{
			get { return AttackingCard.Attack - CardHealthAtImpact; }
		}
	}
}
