/*
 * Popup explaining a card trait (its name and what it does) or any given text, such as a card
 * stat explained from the card info.
 */
using IXBERO.AlertSystem;
using IXBERO.Localization;
using TCG.Properties;
using TMPro;
using UnityEngine;

namespace TCG.UI
{
	public class TraitExplanationAlert : Alert
	{
		[SerializeField] private TextMeshProUGUI title;
		[SerializeField] private TextMeshProUGUI explanation;

		public void ShowExplanation(CardProperties.Trait trait)
		{
			title.gameObject.SetActive(true);
			TextLocalizer.SetOriginalText(title, CalrofenLocalizations.GetTraitName(trait), true, true);
			TextLocalizer.SetOriginalText(explanation, CalrofenLocalizations.GetTraitExplanation(trait), true, true);
		}

		public void ShowExplanation(Localization.RawString text)
		{
			title.gameObject.SetActive(false);
			TextLocalizer.SetOriginalText(explanation, text, true, true);
		}
	}
}
