/*
 * Shows a damage vignette whose opacity grows with the hit's damage and plays it through a
 * CanvasGroupFader, whose object is hidden again when its fade-in completes.
 */
using TCG.Effects;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.Battle
{
	public class HealthVignet : MonoBehaviour
	{
		[SerializeField] CanvasGroupFader fadeAnimation;
		[SerializeField] RawImage vignetImage;
		[SerializeField] float fiftyPercentAlphaDamage = 200;

		CanvasGroup _canvasGroup;

		void Start()
		{
			_canvasGroup = fadeAnimation.GetComponent<CanvasGroup>();
			fadeAnimation.gameObject.SetActive(false);
			fadeAnimation.FadeInCompletedEvent += FadeDone;
		}

		void OnDestroy()
		{
			fadeAnimation.FadeInCompletedEvent -= FadeDone;
		}

		public void TakeDamage(float damage)
		{
			Color color = vignetImage.color;
			float colorAlpha = _canvasGroup.alpha * color.a;

			// Damage maps to alpha as d / (fiftyPercentAlphaDamage + d): with the default of 200,
			// a hit of 200 gives 0.5 and a hit of 600 gives 0.75.
			float newAlpha = damage / (fiftyPercentAlphaDamage + damage);
			color.a = newAlpha;
			vignetImage.color = color;

			fadeAnimation.gameObject.SetActive(true);

			Keyframe[] keyframes = fadeAnimation.Curve.keys;
			// The first key becomes the visible alpha divided by the new image alpha, so
			// multiplied by the new alpha it reproduces the current look; for example, 0.3 / 0.5 =
			// 0.6.
			keyframes[0].value = colorAlpha / newAlpha;
			fadeAnimation.Curve.keys = keyframes;

			fadeAnimation.FadeIn(-1);
		}

		public void FadeDone(CanvasGroupFader sender)
		{
			sender.gameObject.SetActive(false);
		}
	}
}
