/*
 * Asset, created from the asset menu, that maps card traits to impact, continuous and recurring
 * effect prefabs, and heal directions to heal prefabs. Lookups search these inspector-filled
 * arrays and return null when no entry is found, leaving callers to decide whether to warn. For
 * trait effects, a caller can ask for a mirrored variant, which falls back to the normal prefab.
 */
using System;
using TCG.ExtensionMethods;
using TCG.Properties;
using UnityEngine;

namespace TCG {
    [CreateAssetMenu(menuName = "ScriptableObjects/BattleVFXPrefabs")]
    public class BattleVFXPrefabs : ScriptableObject {
		
        public GameObject deathEffectPrefab;

		[Serializable]
		public class TraitEffect {
			/// <summary>
			/// One table row: the trait it answers for, its prefab and an optional mirrored prefab.
			/// </summary>
			public CardProperties.Trait effectForTrait;

			public GameObject effectPrefab;

			[Header("Optional")]
			public GameObject mirroredEffectPrefab;
		}
		
		[Serializable]
		public class HealEffect {
			public CardProperties.Direction direction;

			public GameObject effectPrefab;
		}

		[SerializeField] private TraitEffect[] impactEffects;
		[SerializeField] private TraitEffect[] continuousEffects;
		[SerializeField] private TraitEffect[] recurringEffects;
		[SerializeField] private HealEffect[] healEffects;

		public GameObject GetImpactEffect(CardProperties.Trait trait, bool mirrored) {
			TraitEffect effect = impactEffects.Find(x => x.effectForTrait == trait);
			return GetEffectPrefab(effect, mirrored);
		}

		public GameObject GetContinuousEffect(CardProperties.Trait trait, bool mirrored) {
			TraitEffect effect = continuousEffects.Find(x => x.effectForTrait == trait);
			return GetEffectPrefab(effect, mirrored);
		}

		public GameObject GetRecurringEffect(CardProperties.Trait trait, bool mirrored) {
			TraitEffect effect = recurringEffects.Find(x => x.effectForTrait == trait);
			return GetEffectPrefab(effect, mirrored);
		}

		public GameObject GetHealEffect(CardProperties.Direction direction) {
			HealEffect effect = healEffects.Find(x => x.direction == direction);
			return effect == null ? null : effect.effectPrefab;
		}

		private GameObject GetEffectPrefab(TraitEffect effect, bool mirrored) {
			if (effect != null) {
				// Mirrored with a mirrored prefab set gives the mirrored one; mirrored with none
				// set, or not mirrored, gives effectPrefab, so the mirrored slot is optional.
				GameObject effectToUse = mirrored && effect.mirroredEffectPrefab != null ? effect.mirroredEffectPrefab : effect.effectPrefab;
				return effectToUse;
			}

			return null;
		}
    }
}
