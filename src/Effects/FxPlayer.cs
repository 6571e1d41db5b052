/*
 * Instantiates effect prefabs under this object and tracks every instance, so all of them are
 * destroyed when the component is disabled or destroyed. One-shot effects with non-looping
 * particles remove themselves once the particles stop. Timed effects run while a remaining-time
 * counter, keyed by the prefab name, stays above zero, and non-looping ones no longer than their
 * particles. A second timed request for the same name spawns no new instance; the remaining
 * time becomes the larger of the two.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TCG.Effects {

	public class FxPlayer : MonoBehaviour {

		#region Fields

		private readonly HashSet<GameObject> _fxInstances = new HashSet<GameObject>();
		private readonly Dictionary<string, float> _fxDurations = new Dictionary<string, float>();

		#endregion
		#region Unity methods

		private void OnDestroy() {
			foreach (GameObject instance in _fxInstances) {
				Destroy(instance);
			}
		}

		private void OnDisable() {
			foreach (GameObject instance in _fxInstances) {
				Destroy(instance);
			}
			_fxInstances.Clear();
			_fxDurations.Clear();
		}

		#endregion
		#region Playing

		protected void Play(GameObject effectPrefab, bool noParent = false) {
			if (effectPrefab == null) {
				Debug.LogError("Cannot play effect with null prefab!");
				return;
			}
			PlayInternal(effectPrefab, noParent, false);
		}

		protected GameObject PlayForDuration(GameObject effectPrefab, float duration, bool noParent = false) {
			if (effectPrefab == null) {
				Debug.LogError("Cannot play effect with null prefab!");
				return null;
			}

			bool alreadyPlaying = _fxDurations.ContainsKey(effectPrefab.name);
			// For example, with 2 s left, a new request for 5 s sets 5 s, while a request for 1 s
			// keeps 2 s.
			_fxDurations[effectPrefab.name] = alreadyPlaying ? Mathf.Max(duration, _fxDurations[effectPrefab.name]) : duration;

			if (!alreadyPlaying) {
				return PlayInternal(effectPrefab, noParent, true);
			}
			return null;
		}

		protected void DestroyFxInstance(GameObject instance) {
			if (instance != null) {
				_fxInstances.Remove(instance);
				// Clears the duration entry, so a later timed request for this prefab spawns a new
				// instance.
				_fxDurations.Remove(instance.name);
				Destroy(instance);
			}
		}

		protected GameObject PlayInternal(GameObject effect, bool noParent, bool looping) {
			GameObject instance = Instantiate(effect);
			// Resets the name Unity gives clones, so instance.name matches the prefab-name keys in
			// _fxDurations.
			instance.name = effect.name;
			// Parents with local values so the effect starts at this object. With noParent it is
			// then detached, keeping its world position.
			instance.transform.SetParent(transform, false);
			if (noParent) {
				instance.transform.SetParent(null, true);
			}

			_fxInstances.Add(instance);

			ParticleSystem particles = instance.GetComponent<ParticleSystem>();
			StartCoroutine(looping ? DestroyAfterDuration(instance, particles) : DestroyAfterParticles(instance, particles));
			return instance;
		}

		#endregion
		#region Coroutines

		private IEnumerator DestroyAfterParticles(GameObject instance, ParticleSystem particles) {
			// Only non-looping systems are removed here; a looping one stays until
			// DestroyFxInstance is called or the component is disabled or destroyed.
			if (!particles.main.loop) {
				while (particles.isPlaying) {
					yield return null;
				}
				DestroyFxInstance(instance);
			}
		}

		private IEnumerator DestroyAfterDuration(GameObject instance, ParticleSystem particles) {
			// Counts down by frame time and stops once the instance is gone, its entry is removed,
			// the time reaches zero, or a non-looping system has stopped.
			while (instance != null && _fxDurations.ContainsKey(instance.name) && _fxDurations[instance.name] > 0f && (particles.main.loop || particles.isPlaying)) {
				_fxDurations[instance.name] -= Time.deltaTime;
				yield return null;
			}
			DestroyFxInstance(instance);
		}

		#endregion
	}
}
