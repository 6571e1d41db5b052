/*
 * Lets the player pick one of the cards friends may be asked for. The request button sends the
 * request for the picked card through the feed controller and raises OnRequestSent once the
 * request went out.
 */
using System;
using System.Collections.Generic;
using IXBERO.AlertSystem;
using TCG.Controller;
using TCG.ExtensionMethods;
using TCG.Model;
using TCG.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.UI
{
    public class CardRequestAlert : Alert
    {
        public event Action OnRequestSent;

        [SerializeField] private Transform cardParent;
        [SerializeField] private UIBareCardPresenter cardPrefab;
        [SerializeField] private Button requestButton;

        public PlayerCard SelectedCard { get; private set; }

        public void SetData(IList<PlayerCard> requestableCards)
        {
            // Handlers from an earlier showing of this reused alert are dropped.
            OnRequestSent = null;
            SelectedCard = null;
            requestButton.interactable = false;

            cardParent.DestroyChildren();
            foreach (var card in requestableCards)
            {
                var instance = Instantiate(cardPrefab.gameObject);
                instance.transform.SetParent(cardParent, false);
                var presenter = instance.GetComponent<UIBareCardPresenter>();
                presenter.SetCard(card);

                var button = instance.GetComponent<Button>();
                if (button != null)
                {
                    var selected = card;
                    button.onClick.AddListener(() => SelectCard(selected));
                }
            }
        }

        public void SelectCard(PlayerCard card)
        {
            SelectedCard = card;
            requestButton.interactable = card != null;
        }

        public void OnRequestClicked()
        {
            if (SelectedCard == null)
            {
                return;
            }

            requestButton.interactable = false;
            var feed = RootController.Instance.GameSparksControllerForever.FeedController;
            feed.NotifyCardRequested(SelectedCard.Name, () =>
            {
                OnRequestSent.Fire();

                Hide();
            });
        }

        public void OnCloseClicked()
        {
            Hide();
        }
    }
}
