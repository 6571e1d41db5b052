/*
 * The screen that confirms a card upgrade. ShowCard shows the card at its next level and the
 * coins it costs; SetReturnView names the view to go back to and the callback that receives it.
 * Confirming goes back and calls the callback when callOnConfirm is set, and cancelling goes back
 * and calls it only when callOnCancel is set.
 */
using System;
using IXBERO.Localization;
using TCG.Model;
using TMPro;
using UnityEngine;

namespace TCG.UI
{
    public class CardUpgradeView : ViewController
    {
        [SerializeField] private UpgradeCardPresenter upgradeCard;
        [SerializeField] private TextMeshProUGUI costLabel;

        private ViewType _returnView = ViewType.CardInfo;
        private bool _callOnCancel;
        private bool _callOnConfirm;
        private Action<ViewController> _onReturn;

        public override ViewType Type
        {
            get { return ViewType.CardUpgrade; }
        }

        public PlayerCard Card { get; private set; }

        public void ShowCard(PlayerCard card)
        {
            Card = card;
            upgradeCard.SetData(card.Properties, card.Level + 1);
            TextLocalizer.SetOriginalText(costLabel, Localization.Integer(card.UpgradeCostCoins));
        }

        public void SetReturnView(ViewType returnView, bool callOnCancel, bool callOnConfirm, Action<ViewController> onReturn)
        {
            _returnView = returnView;
            _callOnCancel = callOnCancel;
            _callOnConfirm = callOnConfirm;
            _onReturn = onReturn;
        }

        public void OnConfirmClicked()
        {
            Return(_callOnConfirm);
        }

        public void OnCancelClicked()
        {
            Return(_callOnCancel);
        }

        private void Return(bool callBack)
        {
            var onReturn = _onReturn;
            _onReturn = null;

            var view = NavigationController.Instance.Show(_returnView);
            if (callBack && onReturn != null)
            {
                onReturn(view);
            }
        }
    }
}
