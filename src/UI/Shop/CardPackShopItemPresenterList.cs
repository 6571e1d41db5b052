/*
 * The shop section of card packs for diamonds. It also holds the free timed pack and the victory
 * pack; TryShowFreePacks shows whichever can be claimed and scrolls back to them.
 */
using TCG.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.UI.Shop
{
    public class CardPackShopItemPresenterList : ShopItemPresenterList<CardPackShopItem, CardPackShopItemPresenter>
    {
        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private GameObject freeTimedPack;
        [SerializeField] private GameObject freeVictoryPack;

        public void TryShowFreePacks()
        {
            var cardPacks = RootController.Instance.CardPackController;
            freeTimedPack.SetActive(cardPacks.FreePackAvailable);
            freeVictoryPack.SetActive(cardPacks.VictoriesPackAvailable);
            if (cardPacks.FreePackAvailable || cardPacks.VictoriesPackAvailable)
            {
                ResetScrollPosition();
            }
        }

        public void ResetScrollPosition()
        {
            scrollRect.horizontalNormalizedPosition = 0f;
        }

        public void OnClaimFreeTimedPackClicked()
        {
            RootController.Instance.CardPackController.ClaimFreeTimedPack();
            freeTimedPack.SetActive(false);
        }

        public void OnClaimFreeVictoryPackClicked()
        {
            RootController.Instance.CardPackController.ClaimFreeVictoryPack();
            freeVictoryPack.SetActive(false);
        }
    }
}
