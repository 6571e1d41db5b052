/*
 * Makes an image glow by pulsing its alpha while the component is enabled; disabled, the image
 * keeps its full alpha.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TCG.Animation
{
	public class ImageGlowAnimation : MonoBehaviour
	{
		[SerializeField] private Image image;
		[SerializeField] private float period = 1f;
		[SerializeField] private float minAlpha = 0.3f;

		private float _time;

		void OnDisable()
		{
			SetAlpha(1f);
		}

		void Update()
		{
			_time += Time.deltaTime;
			float wave = 0.5f + 0.5f * Mathf.Cos(_time * 2f * Mathf.PI / period);
			SetAlpha(Mathf.Lerp(minAlpha, 1f, wave));
		}

		private void SetAlpha(float alpha)
		{
			var color = image.color;
			color.a = alpha;
			image.color = color;
		}
	}
}
