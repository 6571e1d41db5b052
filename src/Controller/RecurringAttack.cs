/*
 * Attack dealing one damage-over-time tick per hit, finished once the effect's elapsed time since
 * StartTime runs out.
 */
namespace TCG.Controller
{
	public class RecurringAttack: PendingAttack
	{
		public RecurringAttack()
		{
		}

		public override bool IsFinished(float currentTime)
		{
			return DamageOverTime.IsFinished (currentTime - StartTime);
		}

		public override float Damage
		{
			get 
			{ 
				return DamageOverTime.DamagePerTick;
			}
		}
	}
}
