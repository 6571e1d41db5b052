/*
 * An effect that hurts a card in ticks, such as poison: a number of ticks of a given damage, one
 * each tick duration. The same instance is queued again for each tick, so it counts the ticks
 * dealt. IsFinished is asked with the time since the effect began.
 */
using TCG.Properties;

namespace TCG.Controller
{
	public class DamageOverTime
	{
		private readonly int _ticks;
		private readonly float _tickDurationSeconds;
		private int _ticksDealt;

		public DamageOverTime(CardProperties.Trait trait, float damagePerTick, int ticks, float tickDurationSeconds)
		{
			Trait = trait;
			DamagePerTick = damagePerTick;
			_ticks = ticks;
			_tickDurationSeconds = tickDurationSeconds;
		}

		public CardProperties.Trait Trait { get; private set; }

		public float DamagePerTick { get; private set; }

		public float Duration { get { return _ticks * _tickDurationSeconds; } }

		/// <summary>
		/// Poison hurts the card it was given to; it ends when another card takes the slot.
		/// </summary>
		public bool TargetSpecific()
		{
			return Trait != CardProperties.Trait.Drain;
		}

		/// <summary>
		/// Counts one tick; true while more ticks follow, so the caller queues the next one.
		/// </summary>
		public bool DealDamage(float currentTime)
		{
			_ticksDealt++;
			return _ticksDealt < _ticks;
		}

		/// <summary>
		/// True when every tick is dealt or the next tick is due at the given time since the
		/// effect began.
		/// </summary>
		public bool IsFinished(float time)
		{
			return _ticksDealt >= _ticks || time >= (_ticksDealt + 1) * _tickDurationSeconds;
		}
	}
}
