/*
 * Tells the player how many copies of a requested card friends have donated; the copies were
 * added to the card before this shows.
 */
using IXBERO.AlertSystem;
using IXBERO.Localization;
using TCG.Controller;
using TCG.GameSparks;
using TCG.Properties;
using TMPro;
using UnityEngine;

namespace TCG.UI
{
    public class CardRequestFulfilledAlert : Alert
    {
        [SerializeField] private UIBareCardPresenter card;
        [SerializeField] private TextMeshProUGUI messageLabel;

        public void SetData(TCGFeedController.CardRequestEntry entry)
        {
            var playerCard = RootController.Instance.Player.GetCardByName(entry.CardName);
            if (playerCard != null)
            {
                card.SetCard(playerCard);
            }

            TextLocalizer.SetOriginalText(messageLabel,
                Localization.Format(Localization.Key("card_request_fulfilled"), Localization.Integer(entry.AmountDonated),
                    CalrofenLocalizations.GetCardName(new CardProperties(entry.CardName))));
        }

        public void OnContinueClicked()
        {
            Hide();
        }
    }
}
