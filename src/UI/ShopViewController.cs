/*
 * Shop screen controller that fills four item lists from the shop controller and turns clicks into
 * purchase attempts. Enabling the view subscribes to purchase and card-change events. It sorts
 * card packs by descending original diamond cost, coins by ascending diamond cost and single cards
 * by rarity. It fills the diamond list at once, or later when store products become available.
 * Static GotoSection helpers open the shop and scroll to a section one frame later, which also
 * skips the free-pack prompt for that showing. Disabling the view removes every subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXBERO.UI;
using TCG.Audio;
using TCG.Controller;
using TCG.IAP;
using TCG.Properties;
using TCG.UI.Shop;
using UnityEngine;
using Invoker;

namespace TCG.UI
{
    public class ShopViewController : ViewController
    {
        [SerializeField]
        private IapShopItemPresenterList diamondList;
        [SerializeField]
        private CardPackShopItemPresenterList cardPackList;
        [SerializeField]
        private CardShopItemPresenterList cardList;
        [SerializeField]
        private CoinShopItemPresenterList coinList;
        [SerializeField]
        private ScrollToPosition scrollToPosition;

        /// <summary>
        /// Each ScrollTo method clears this flag. If it is false when OnShown runs, the free-pack
        /// prompt is skipped once and the flag is set back to true.
        /// </summary>
        private bool _tryShowFreePacks = true;

        public override ViewType Type
        {
            get { return ViewType.Shop; }
        }
		
        // ViewController interface.
        
        protected override void OnEnable()
        {
            base.OnEnable();

            var shopController = RootController.Instance.ShopController;

            shopController.ProductBoughtEvent += OnProductBought;
            shopController.CardShopItemsChangedEvent += OnShopCardsChanged;

            // Sort card packs by descending price.
            var sortedCardPacks = new List<CardPackShopItem>(shopController.CardPackItems);
            // Example: packs costing 100, 500 and 250 diamonds are listed as 500, 250, 100.
            sortedCardPacks.Sort((lhs, rhs) => rhs.OriginalDiamondsCost.CompareTo(lhs.OriginalDiamondsCost));
            cardPackList.SetData(sortedCardPacks.ToArray(), OnItemClicked);
            // Card offers are refreshed if needed before the card list is filled from them.
            shopController.UpdateCardsIfNecessary();
            FillCardsList();

            // Sort coins by ascending price.
            var sortedCoins = new List<CoinShopItem>(shopController.CoinItems);
            sortedCoins.Sort((lhs, rhs) => lhs.DiamondCost.CompareTo(rhs.DiamondCost));
            coinList.SetData(sortedCoins.ToArray(), OnItemClicked);

            // If store products are not ready yet, the diamond list stays empty until the event
            // fires.
            if (!shopController.IAPProductsAreAvailable)
            {
                shopController.IAPProductsAvailableEvent += OnProductsAvailable;
            }
            else
            {
                OnProductsAvailable();
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            var shopController = RootController.Instance.ShopController;
            shopController.CardShopItemsChangedEvent -= OnShopCardsChanged;
            shopController.ProductBoughtEvent -= OnProductBought;
            // Also removed here in case the products never became available while the view was
            // enabled.
            shopController.IAPProductsAvailableEvent -= OnProductsAvailable;
        }

        protected void Update()
        {
            // Checked every frame while the view is active.
            RootController.Instance.ShopController.UpdateCardsIfNecessary();
        }

        protected override void OnShown()
        {
            RootController.Instance.ShopController.LegendaryCardsSeenByPlayer = true;
            if (_tryShowFreePacks)
            {
                cardPackList.TryShowFreePacks();
            }
            _tryShowFreePacks = true;
        }

        protected override void OnHidden()
		{
			base.OnHidden();
			
            cardPackList.ResetScrollPosition();
		}

        // Homegrown public interface.

        public static void GotoCardPackSection()
        {
            GotoSection(controller => controller.ScrollToCardPacks());
        }

        public static void GotoCoinSection()
        {
            GotoSection(controller => controller.ScrollToCoins());
        }

        public static void GotoDiamondSection()
        {
            GotoSection(controller => controller.ScrollToDiamonds());
        }

        private static void GotoSection(Action<ShopViewController> scrollMethod)
        {
            // Does nothing when navigation is unavailable or the shown view is not a
            // ShopViewController.
            if (NavigationController.IsAvailable)
            {
                var shopView = NavigationController.Instance.Show(ViewType.Shop) as ShopViewController;
                if (shopView != null)
                {
                    // The scroll runs one frame after Show, on the shop view's own coroutine.
                    shopView.StartCoroutine(Invoker.ActionRoutine.InvokeActionNextFrame(() =>
                    {
                        scrollMethod(shopView);
                    }));
                }
            }
        }

        public void ScrollToCardPacks()
        {
            _tryShowFreePacks = false;
            // Card packs are scrolled to the centre; coins and diamonds use plain ScrollTo.
            scrollToPosition.ScrollToCenter(cardPackList.transform as RectTransform);
        }

        public void ScrollToCoins()
        {
            _tryShowFreePacks = false;
            scrollToPosition.ScrollTo(coinList.transform as RectTransform);
        }

        public void ScrollToDiamonds()
        {
            _tryShowFreePacks = false;
            scrollToPosition.ScrollTo(diamondList.transform as RectTransform);
        }
        
        // Event handlers.
    
        private void OnProductsAvailable()
        {
            var shopController = RootController.Instance.ShopController;
            // Unsubscribes itself, so the list is filled once per subscription whether the method
            // is called directly or by the event.
            shopController.IAPProductsAvailableEvent -= OnProductsAvailable;

            var sortedDiamonds = new List<IAPShopItem>(shopController.DiamondItems);
            // Diamond offers are listed by ascending store price.
            sortedDiamonds.Sort((lhs, rhs) => lhs.Product.StoreProduct.Price.CompareTo(rhs.Product.StoreProduct.Price));

            diamondList.SetData(sortedDiamonds.ToArray(), OnItemClicked);
        }

        private void OnItemClicked(ShopItem item)
        {
            var shopController = RootController.Instance.ShopController;
            if (shopController.TryPurchaseShopItem(item))
            {
                return;
            }
            // Refused: packs and coins want diamonds, so the shop moves to the diamonds; a card
            // offer the coins don't cover asks for more coins, as an upgrade does.
            var cardItem = item as CardShopItem;
            if (cardItem == null)
            {
                ScrollToDiamonds();
                return;
            }
            long cost = shopController.CoinCost(cardItem);
            if (cost > RootController.Instance.Player.Coins)
            {
                IXBERO.AlertSystem.AlertController.Instance.Show<BuyMoreCoinsAlert>(alert => alert.SetData((int)cost), null);
            }
        }
        
        private void FillCardsList()
        {
            var shopController = RootController.Instance.ShopController;
            var sortedCards = new List<CardShopItem>(shopController.CardItems);
            // Sorts by ascending rarity. List.Sort is not stable, so cards of equal rarity may
            // appear in any order. A CardProperties object is built for both sides on every
            // comparison.
            sortedCards.Sort((lhs, rhs) =>
            {
                var lhsProperties = new CardProperties(lhs.CardName);
                var rhsProperties = new CardProperties(rhs.CardName);
                return lhsProperties.Rarity.CompareTo(rhsProperties.Rarity);
            });
            cardList.SetData(sortedCards.ToArray(), OnItemClicked);
        }

        private void OnProductBought(ShopItem item)
		{
			// Coin purchases always play their sound. Store purchases play one only when the
			// product contains diamonds, and all other items play none.
			if (item is CoinShopItem)
			{
				AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.CoinsAdded);
			}
			else if (item is IAPShopItem)
			{
				var iapShopItem = item as IAPShopItem;
				if (iapShopItem.Product.ContainsDiamonds)
				{
					AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.DiamondsAdded);
				}
			}
		}

        private void OnShopCardsChanged()
        {
            FillCardsList();
            var shopController = RootController.Instance.ShopController;
            // Cards that change while the shop is on screen count as seen by the player. Changes
            // while the shop is hidden leave the flag as it is.
            if (ViewStatus == ViewStatus.Shown)
            {
                shopController.LegendaryCardsSeenByPlayer = true;
            }
        }
    }
}
