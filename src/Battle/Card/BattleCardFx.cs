/*
 * Plays a card's battle visuals by looking up prefabs by trait, direction or mirroring in a
 * BattleVFXPrefabs asset and passing them to the FxPlayer base. Impact, heal, recurring and death
 * effects play once. Stun and poison also start an effect that lasts for a given time. The stun
 * instance is kept so StopStun can remove it early.
 */
using TCG.Effects;
using TCG.Properties;
using UnityEngine;

namespace TCG.Battle.Card {
    public class BattleCardFx : FxPlayer {

		#region Fields

		[SerializeField]
		private BattleVFXPrefabs vfxPrefabs;

		private GameObject _stunEffect;

		#endregion

		public void ReceiveImpactEffect(CardProperties.Trait trait, bool mirrored) {
			GameObject effect = vfxPrefabs.GetImpactEffect(trait, mirrored);

			if (effect == null) {
				Debug.LogWarningFormat("No effect prefab defined for trait: {0}", trait);
				return;
			}

			Play(effect);
		}

		public void GiveHeal(CardProperties.Direction direction) {
			GameObject effect = vfxPrefabs.GetHealEffect(direction);

			if (effect == null) {
				Debug.LogWarningFormat("No heal effect prefab defined for direction {0}", direction);
				return;
			}

			Play(effect);
		}

		#region Stun/poison

		public void ReceiveStun(float duration, bool mirrored) {
			// PlayForDuration returns null when a stun effect with the same prefab name is already
			// playing and only extends its time, so the earlier instance stays stored.
			GameObject stunInstance = ReceiveContinuousEffect(CardProperties.Trait.Stun, duration, mirrored);
			if (stunInstance != null) {
				_stunEffect = stunInstance;
			}
		}

		public void StopStun() {
			if (_stunEffect == null) {
				return;
			}
			DestroyFxInstance(_stunEffect);
		}

		public void ReceivePoison(float duration, bool mirrored) {
			// Poison plays both a one-off impact burst and the timed effect.
			ReceiveImpactEffect(CardProperties.Trait.Poison, mirrored);
			ReceiveContinuousEffect(CardProperties.Trait.Poison, duration, mirrored);
		}

		#endregion
		#region Regeneration/revenge

		public void ReceiveRecurringEffect(CardProperties.Trait trait, bool mirrored) {
			GameObject effect = vfxPrefabs.GetRecurringEffect(trait, mirrored);
			// A missing recurring effect is skipped without a warning, unlike impact and heal
			// effects.
			if (effect == null) {
				return;
			}
			Play(effect);
		}

		#endregion
		#region Death

		public void Kill() {
			// Detached from the card, so the death effect keeps its world position instead of
			// following the card's transform.
			Play(vfxPrefabs.deathEffectPrefab, noParent: true);
		}

		#endregion
		#region Private helpers

		private GameObject ReceiveContinuousEffect(CardProperties.Trait trait, float duration, bool mirrored) {
			GameObject effect = vfxPrefabs.GetContinuousEffect(trait, mirrored);
			return PlayForDuration(effect, duration);
		}

		#endregion
	}
}
