/*
 * A short-lived text that floats up from a card (damage, heal). It is placed at an offset from the
 * spawner, rises while it fades and destroys itself after its lifetime.
 */
using IXBERO.Localization;
using TMPro;
using UnityEngine;

namespace TCG.Effects
{
	public class FloatingText : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI label;
		[SerializeField] private float lifetime = 1f;
		[SerializeField] private float riseSpeed = 50f;

		private float _age;

		public void SetText(Localization.RawString text)
		{
			TextLocalizer.SetOriginalText(label, text, true, true);
		}

		/// <summary>
		/// Parents the text to relativeTo, keeping the given local offset.
		/// </summary>
		public void Place(Vector3 localOffset, Transform relativeTo)
		{
			transform.SetParent(relativeTo, false);
			transform.localPosition = localOffset;
		}

		void Update()
		{
			_age += Time.deltaTime;
			transform.localPosition += Vector3.up * riseSpeed * Time.deltaTime;
			var color = label.color;
			color.a = Mathf.Clamp01(1f - _age / lifetime);
			label.color = color;

			if (_age >= lifetime)
			{
				Destroy(gameObject);
			}
		}
	}
}
