/*
 * Lists every card that can be found in one battleground (by its 1-based number), under the
 * battleground's name.
 */
using IXBERO.AlertSystem;
using IXBERO.Localization;
using TCG.ExtensionMethods;
using TCG.Properties;
using TMPro;
using UnityEngine;

namespace TCG.UI.WorldMap
{
    public class CardsInBattlegroundAlert : Alert
    {
        [SerializeField] private TextMeshProUGUI titleLabel;
        [SerializeField] private Transform cardParent;
        [SerializeField] private RewardCardPresenter cardPrefab;

        /// <summary>
        /// battlegroundNumber is compared straight to UnlockTerritory, so it must be 1-based; a
        /// number that no card has leaves the list empty under the title. The old cards are
        /// destroyed first, so calling it again replaces the list rather than adding to it.
        /// </summary>
        public void SetData(int battlegroundNumber)
        {
            TextLocalizer.SetOriginalText(titleLabel, CalrofenLocalizations.GetBattlegroundName(battlegroundNumber));

            cardParent.DestroyChildren();
            foreach (var card in CardProperties.AllCardProperties)
            {
                if (card.UnlockTerritory == battlegroundNumber)
                {
                    var instance = Instantiate(cardPrefab.gameObject);
                    // worldPositionStays false makes each card take the parent's local layout
                    // instead of keeping its spawned world position.
                    instance.transform.SetParent(cardParent, false);
                    instance.GetComponent<RewardCardPresenter>().SetCard(card);
                }
            }
        }

        public void OnCloseClicked()
        {
            Hide();
        }
    }
}
