/*
 * Popup with one card at a given level, shown during a battle when the player taps a card. Card
 * is the card presenter inside it; Init can run again and replaces the earlier card view.
 */
using IXBERO.AlertSystem;
using IXBERO.Localization;
using TCG.Properties;
using TMPro;
using UnityEngine;

namespace TCG.UI
{
	public class CardInfoAlert : Alert
	{
		[SerializeField] private CardAtLevelPresenter cardPresenterPrefab;
		[SerializeField] private TextMeshProUGUI title;
		[SerializeField] private TextMeshProUGUI description;
		[SerializeField] private RectTransform cardRoot;

		public CardAtLevelPresenter Card { get; private set; }

		public void Init(CardProperties card, int level)
		{
			if (Card != null)
			{
				Destroy(Card.gameObject);
			}

			Card = Instantiate(cardPresenterPrefab);
			Card.transform.SetParent(cardRoot, false);
			Card.SetCard(card, level, cardRoot.rect.width);

			TextLocalizer.SetOriginalText(title, CalrofenLocalizations.GetCardName(card), true, true);
			TextLocalizer.SetOriginalText(description, CalrofenLocalizations.GetCardDescription(card), true, true);
		}
	}
}
