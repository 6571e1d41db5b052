/*
 * Shows one randomly chosen tip at start; the chosen list entry is invoked to produce its
 * localizable text.
 */
using IXBERO.Core.Utilities;
using IXBERO.Localization;
using TMPro;
using UnityEngine;

namespace TCG.UI
{
	public class TipsAndTricksPresenter : MonoBehaviour
	{
		[SerializeField] TextMeshProUGUI text;

		public void Start()
		{
			var tips = SharedKeys.GetTipsAndTricksList();
			Localization.RawString tip = tips.PickRandom().Invoke();
			TextLocalizer.SetOriginalText(text, tip);
		}
	}
}
