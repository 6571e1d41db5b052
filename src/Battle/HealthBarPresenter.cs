/*
 * Drives a three-layer health bar (fill, orange drain and green heal transforms scaled on x), a
 * numeric label and a heart-beat animator from a BattlePlayer's health ratio. Initialize must run
 * first: it stores the player, and then a coroutine grows the bars from zero. OnDamageTaken and
 * OnHealthAdded each stop any running bar coroutine before starting their own, so only one
 * coroutine moves the bars at a time. Damage snaps fill and heal to the new ratio and lets the
 * drain catch down, while healing snaps heal and drain and lets the fill catch up.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.TCG.Battle;
using IXBERO.Localization;
using TCG.Battle;
using TCG.Model;
using TMPro;
using UnityEngine;

namespace TCG.Battle
{
	public class HealthBarPresenter : MonoBehaviour
	{
		private const string ShakeTrigger = "Shake";
		private const float InitializeAnimationDuration = 2f;
		private const float HealAnimationDuraction = 1f;

		[SerializeField] private TextMeshProUGUI text;
		/// <summary>
		/// Green bar
		/// </summary>
		[SerializeField] private Transform barFill;
		/// <summary>
		/// The orange damage taken bar
		/// </summary>
		[SerializeField] private Transform barDrain;
		/// <summary>
		/// The green healing bar
		/// </summary>
		[SerializeField] private Transform barHeal;
		[SerializeField] private AnimationCurve takeDamageCurve;

		/// <summary>
		/// One presenter per attack column; OnDamageTaken picks one by column index and uses its
		/// TakeDamageDurationInSeconds as the length of the drain animation.
		/// </summary>
		[SerializeField] private DamageTakenPresenter[] damageTakenPresenters;

		/// <summary>
		/// The fast threshold is checked first, so the slow beat only shows for ratios above
		/// fastBeatHealthThreshold and at or below this value.
		/// </summary>
		[SerializeField] private float slowBeatHealthThreshold = 0.2f;
		[SerializeField] private float fastBeatHealthThreshold = 0.1f;

		[SerializeField] private ParticleSystem reviveParticles;

		[Header("Heart Icon"), SerializeField] private Animator heartBeatAnimation;
		[Header("Optional"), Tooltip("Set to 'None' to disable the shake animation."), SerializeField] private Animator shakeAnimation;

		private BattlePlayer _player;
		/// <summary>
		/// Handles of running coroutines, kept so a later event can stop them; the damage and heal
		/// routines null their own handle when they finish.
		/// </summary>
		private IEnumerator _takeDamageAnimationCoroutine;
		private IEnumerator _healAnimationCoroutine;
		private IEnumerator _initializeAnimation;

		/// <summary>
		/// Every other method reads _player, so this must be called before any damage or heal
		/// event.
		/// </summary>
		public void Initialize(BattlePlayer player)
		{
			_player = player;
			UpdateHeartBeat();
			StartCoroutine(_initializeAnimation = InitializeAnimation(_player.CurrentHealth / _player.MaxHealth));
			for (int i = 0; i < damageTakenPresenters.Length; i++)
			{
				damageTakenPresenters[i].Initialize();
			}
		}

		public void OnDamageTaken(int damage, int column)
		{
			StopInitializeAnimation();
			if (column < 0 || column >= damageTakenPresenters.Length)
			{
				Debug.LogWarningFormat(
					"A healthbar is taking damage in the non-existing attack column {0}, only {1} attack columns are defined",
					column, damageTakenPresenters.Length);
				// Out-of-range columns are logged and clamped: with three presenters, column 5
				// becomes 2 and column -1 becomes 0.
				column = Mathf.Max(0, Mathf.Min(column, damageTakenPresenters.Length - 1));
			}

			var presenter = damageTakenPresenters[column];
			presenter.OnDamageTaken(damage, false);
			// Both routines write bar scales, so they are stopped before the new one starts.
			StopHealRoutine();
			StopTakeDamageRoutine();
			StartCoroutine(_takeDamageAnimationCoroutine = TakeDamageAnimation(presenter.TakeDamageDurationInSeconds));
			UpdateHeartBeat();
			if (shakeAnimation != null)
				shakeAnimation.SetTrigger(ShakeTrigger);
		}

		public void OnHealthAdded()
		{
			UpdateHeartBeat();
			reviveParticles.Play();
			StopHealRoutine();
			StopTakeDamageRoutine();
			StopInitializeAnimation();
			StartCoroutine(_healAnimationCoroutine = HealAnimation(HealAnimationDuraction));
		}

		/// <summary>
		/// Sets exactly one of the three beat triggers and resets the other two, so a stale trigger
		/// can't fire on a later transition. With the default thresholds, a ratio of 0.15 gives
		/// SlowBeat, 0.05 gives FastBeat and 0.5 gives NoBeat.
		/// </summary>
		private void UpdateHeartBeat()
		{
			if (heartBeatAnimation != null)
			{
				float health = _player.CurrentHealth / _player.MaxHealth;
				if (health <= fastBeatHealthThreshold)
				{
					heartBeatAnimation.SetTrigger("FastBeat");
					heartBeatAnimation.ResetTrigger("NoBeat");
					heartBeatAnimation.ResetTrigger("SlowBeat");
				}
				else if (health <= slowBeatHealthThreshold)
				{
					heartBeatAnimation.SetTrigger("SlowBeat");
					heartBeatAnimation.ResetTrigger("NoBeat");
					heartBeatAnimation.ResetTrigger("FastBeat");
				}
				else
				{
					heartBeatAnimation.SetTrigger("NoBeat");
					heartBeatAnimation.ResetTrigger("SlowBeat");
					heartBeatAnimation.ResetTrigger("FastBeat");
				}
			}
		}

		private void UpdateHealth(float currentHealth)
		{
			// The label shows the value truncated to an integer, so 29.7 shows as 29.
			TextLocalizer.SetOriginalText(text, Localization.Integer((int)currentHealth));
		}

		private void StopTakeDamageRoutine()
		{
			if (_takeDamageAnimationCoroutine != null)
			{
				StopCoroutine(_takeDamageAnimationCoroutine);
				_takeDamageAnimationCoroutine = null;
			}
		}

		private void StopHealRoutine()
		{
			if (_healAnimationCoroutine != null)
			{
				StopCoroutine(_healAnimationCoroutine);
				_healAnimationCoroutine = null;
			}
		}

		private void StopInitializeAnimation()
		{
			if (_initializeAnimation != null)
				StopCoroutine(_initializeAnimation);
		}

		private IEnumerator TakeDamageAnimation(float takeDamageDurationInSeconds)
		{
			// Starts from the drain's current width, so a hit during a running drain continues
			// from where it stopped instead of jumping.
			Vector3 sourceScale = barDrain.transform.localScale;
			var destinationScale = new Vector3(_player.CurrentHealth / _player.MaxHealth, 1f, 1f);
			// Fill and heal jump to the new ratio at once; only the drain is animated, which
			// leaves an orange strip between the old and the new health.
			barFill.transform.localScale = destinationScale;
			barHeal.transform.localScale = destinationScale;
			UpdateHealth(_player.CurrentHealth);
			float elapsedTime = 0f;

			while (elapsedTime < takeDamageDurationInSeconds)
			{
				elapsedTime += Time.deltaTime;
				float time = elapsedTime / takeDamageDurationInSeconds;

				var scale = barDrain.transform.localScale;
				scale.x = Mathf.Lerp(sourceScale.x, destinationScale.x, takeDamageCurve.Evaluate(time));
				barDrain.transform.localScale = scale;

				yield return null;
			}

			// The last frame can overshoot time 1, so the drain is snapped to the fill's exact
			// width.
			var innerScale = barDrain.transform.localScale;
			innerScale.x = barFill.transform.localScale.x;
			barDrain.transform.localScale = innerScale;
			_takeDamageAnimationCoroutine = null;
		}

		/// <summary>
		/// Mirrors TakeDamageAnimation: heal and drain jump to the new ratio, and the fill grows
		/// toward it, eased by the same takeDamageCurve over HealAnimationDuraction.
		/// </summary>
		private IEnumerator HealAnimation(float healDurationInSeconds)
		{
			Vector3 sourceScale = barHeal.transform.localScale;
			var destinationScale = new Vector3(_player.CurrentHealth / _player.MaxHealth, 1f, 1f);
			barHeal.transform.localScale = destinationScale;
			barDrain.transform.localScale = destinationScale;
			UpdateHealth(_player.CurrentHealth);
			float elapsedTime = 0f;

			while (elapsedTime < healDurationInSeconds)
			{
				elapsedTime += Time.deltaTime;
				float time = elapsedTime / healDurationInSeconds;

				var scale = barFill.transform.localScale;
				scale.x = Mathf.Lerp(sourceScale.x, destinationScale.x, takeDamageCurve.Evaluate(time));
				barFill.transform.localScale = scale;

				yield return null;
			}

			var innerScale = barFill.transform.localScale;
			innerScale.x = barHeal.transform.localScale.x;
			barFill.transform.localScale = innerScale;
			_healAnimationCoroutine = null;
		}

		/// <summary>
		/// Empties all bars and shows 0, waits InitializeAnimationDuration, then grows the bars
		/// linearly to healthPercentage over the same duration.
		/// </summary>
		private IEnumerator InitializeAnimation(float healthPercentage)
		{
			var scale = barFill.localScale;
			scale.x = 0f;
			barFill.localScale = scale;
			barHeal.localScale = scale;
			barDrain.localScale = scale;

			UpdateHealth(0f);
			yield return new WaitForSeconds(InitializeAnimationDuration);

			float time = 0f;
			while (time < InitializeAnimationDuration)
			{
				time += Time.deltaTime;
				// Example with 60 of 100 health: at one second, percentage is 0.5 * 0.6 = 0.3, and
				// the label shows MaxHealth times that, 30.
				float percentage = Mathf.Clamp01(time / InitializeAnimationDuration * healthPercentage);
				scale.x = percentage;
				barFill.localScale = scale;
				barHeal.localScale = scale;
				barDrain.localScale = scale;

				UpdateHealth(_player.MaxHealth * percentage);
				yield return null;
			}

			// Final snap to the exact ratio and to CurrentHealth, because the loop's last frame
			// may stop short and its label is based on MaxHealth.
			scale.x = healthPercentage;
			barFill.localScale = scale;
			barHeal.localScale = scale;
			barDrain.localScale = scale;
			UpdateHealth(_player.CurrentHealth);
		}
	}
}
