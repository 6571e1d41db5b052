/*
 * Popup showing one card at a given level, titled with its localized name. It reports itself as
 * not cancellable, and Init can run again, replacing the earlier card view.
 */
using UnityEngine;
using IXBERO.AlertSystem;
using IXBERO.Localization;
using TMPro;
using CardProperties = TCG.Properties.CardProperties;

namespace TCG.UI
{
	public class MinimalCardInfoAlert : Alert
	{
		public override bool Cancellable 	{ get { return false; } }

		[SerializeField] CardAtLevelPresenter cardPresenterPrefab;
		[SerializeField] TextMeshProUGUI title;
		[SerializeField] RectTransform cardRoot;

		private CardAtLevelPresenter _cardPresenter;

		public void Init(CardProperties card, int level)
		{
			if (_cardPresenter != null)
			{
				Destroy(_cardPresenter.gameObject);
			}

			_cardPresenter = Instantiate(cardPresenterPrefab);
			_cardPresenter.transform.SetParent(cardRoot, false);
			// Passes cardRoot's current width so the card is sized to fit it.
			_cardPresenter.SetCard(card, level, cardRoot.rect.width);

			TextLocalizer.SetOriginalText(title, CalrofenLocalizations.GetCardName(card), true, true);
		}
	}
}
