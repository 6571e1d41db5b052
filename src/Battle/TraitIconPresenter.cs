/*
 * Shows one trait icon on a card. Initialize sets whether the icon is clickable, whether it glows,
 * and its size. OnEnable resets the animator and records when the icon became visible.
 * PlayUseAnimation keeps the icon visible for at least half a second, then fires the Use trigger.
 * Once the animator reaches the use state, the icon deactivates itself. A click opens an alert
 * explaining the trait, and the mirrored presenter lets callers reach the matching icon, falling
 * back to this one.
 */
using System.Collections;
using IXBERO.AlertSystem;
using TCG.Animation;
using TCG.ExtensionMethods;
using TCG.Properties;
using TCG.UI;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.Battle
{
	public class TraitIconPresenter : MonoBehaviour
	{
		/// <summary>
		/// Hashed once so the animator calls don't rehash the strings.
		/// </summary>
		private static readonly int UseTriggerHash = Animator.StringToHash("Use");
		private static readonly int ResetTriggerHash = Animator.StringToHash("Reset");
		private static readonly int UseStateHash = Animator.StringToHash("TraitIconUse");

		private const float MinSecondsVisibleBeforeUse = 0.5f;

		[SerializeField] private CardProperties.Trait trait;
		[SerializeField] private Button buttonComponent;
		[SerializeField] private Image traitImage;
		[SerializeField] private Image additiveImage;
		[SerializeField] private LayoutElement layoutElement;
		[SerializeField] private ImageGlowAnimation glowAnimation;
		[SerializeField] private Animator animator;
		[SerializeField] private TraitIconPresenter mirroredPresenter;

		private float _activationTime;

		public CardProperties.Trait Trait { get { return trait; } }

		public void Initialize(bool clickable, bool showGlowAnimation, float preferredSize)
		{
			buttonComponent.enabled = clickable;
			// Turning off raycastTarget keeps non-clickable icons from catching taps.
			traitImage.raycastTarget = clickable;
			glowAnimation.enabled = showGlowAnimation;
			layoutElement.preferredWidth = preferredSize;
			layoutElement.preferredHeight = preferredSize;
		}

		private void OnEnable()
		{
			// Clears a pending Use trigger so a re-enabled icon doesn't replay the use animation.
			animator.ResetTrigger(UseTriggerHash);
			animator.SetTrigger(ResetTriggerHash);

			_activationTime = Time.time;
		}

		public void SetImage(Sprite sprite)
		{
			traitImage.sprite = sprite;
			additiveImage.sprite = sprite;
		}

		public TraitIconPresenter GetMirroredPresenter()
		{
			if (mirroredPresenter == null)
			{
				return this;
			}

			return mirroredPresenter;
		}

		public void PlayUseAnimation()
		{
			StartCoroutine(CoUse());
		}

		private IEnumerator CoUse()
		{
			// Enabled at 10.0 and used at 10.2, the icon waits 0.3 seconds more.
			var visibleTimeRemaining = _activationTime + MinSecondsVisibleBeforeUse - Time.time;

			if (visibleTimeRemaining > 0f)
			{
				yield return new WaitForSeconds(visibleTimeRemaining);
			}

			animator.ResetTrigger(ResetTriggerHash);
			animator.SetTrigger(UseTriggerHash);

			// Deactivation waits until the animator has entered TraitIconUse, checking once per
			// frame.
			while (!animator.IsInState(UseStateHash))
			{
				yield return null;
			}

			gameObject.SetActive(false);
		}

		public void OnClick()
		{
			AlertController.Instance.Show<TraitExplanationAlert>((traitExplanationAlert) => 
			                                                     { traitExplanationAlert.ShowExplanation(trait); }, null);
		}
	}
}
