/*
 * Sets up the main screen when its scene loads. It shows the default view or the one named by
 * end-of-battle data, opens a won pack straight away when asked, and shows any error text as an
 * alert. On start it replays store purchases that were recorded but not consumed, then checks deck
 * sizes. It offers a one-time leaderboard gift pack after the first view is shown and on each
 * later shown view, unless a card pack view is current.
 */
using IXBERO.AlertSystem;
using IXBERO.Localization;
using IXBERO.UI;
using System;
using TCG.CardPacks;
using TCG.Controller;
using TCG.ExtensionMethods;
using TCG.IAP;
using TCG.Properties;
using TCG.UI;
using TCG.UI.Shop;
using UnityEngine;

namespace TCG.SceneLoading {
	/// <summary>
	/// Controls the MainScreen.
	/// </summary>
	public class MainSceneEntryPoint : SceneEntryPoint {
		[SerializeField]
		ViewController.ViewType defaultView;

		[SerializeField]
		CardPackController cardPackController;

		[SerializeField]
		FeedView friendsFeed;

		// Unity

		protected void OnDestroy() {
			if (NavigationController.IsAvailable) {
				NavigationController.Instance.ViewShownEvent -= this.OnViewShown;
			}
			RootController.Instance.Player.LevelChangedEvent -= this.OnPlayerLevelChanged;
		}
		
		protected void Start() {
			RootController.Instance.Player.LevelChangedEvent += this.OnPlayerLevelChanged;
			this.CheckPurchaseDatabase();

			RootController.Instance.Player.EnsureDeckSizes ();
		}

		// SceneEntryPoint

		public override void OnSceneLoaded(ISceneData data) {
			var view = this.defaultView;
			if (data != null && data is EndOfBattleSceneData) {
				var endOfBattleData = (EndOfBattleSceneData)data;
				view = endOfBattleData.TargetView;
				if (endOfBattleData.ImmediatelyOpenPack) {
					var pack = endOfBattleData.BattleResult.InstantiatedReward;
					// Opening the pack hands the target view to the card pack controller. The
					// return then skips Show, the gift check and the ViewShown subscription here.
					this.cardPackController.OpenCardPack(pack, view);
					return;
				}
            } else if (data != null && data is ErrorTextSceneData) {
                var errorData = (ErrorTextSceneData)data;
                AlertController.Instance.Show<GenericAlert>(alert => alert.ConfigureAsSingleButtonAlert(errorData.ErrorText, Localization.Key("ok"), null));
            }

			NavigationController.Instance.Show(view);
			// The gift check runs here only when Show made the requested view current. Later views
			// are checked through the ViewShown subscription below.
			if (NavigationController.Instance.CurrentView.Type == view) {
				this.HandOutLeaderboardGiftIfPossible();
			}

			NavigationController.Instance.ViewShownEvent += this.OnViewShown;

			// Just in case, notify that the feed (always loaded) changed.
			this.friendsFeed.NotifyFeedChanged ();
		}

		// Privates

		private void CheckPurchaseDatabase(){
			if(!IAPManager.IsAvailable){
				Debug.LogError("The IAPManager is not available. Can't check the purchase database.");
				return;
			}

			// Runs once the product list arrives. Each unconsumed entry is matched by product id
			// and passed, with its order id, to the shop's purchase post-processing.
			IAPManager.Instance.GetIAPList((products)=>{
				foreach(var entry in IAPPurchaseDatabase.GetAllEntries()){
					if(entry.Consumed) continue;

					var original = products.Find(x => x.Identifier == entry.ProductId);
					// An unknown product is marked consumed and skipped; the remaining entries are
					// still processed.
					if(original == null){
						Debug.LogErrorFormat("The PurchaseDatabase has an unrecognized product stored: {0}", entry.ProductId);
						IAPPurchaseDatabase.MarkPurchaseAsConsumed(entry.OrderId);
						continue;
					}
					
					Debug.LogWarningFormat("Giving StoreProduct '{0}' after an unconsumed order was found in the IAPPurchaseDatabase: {1}", entry.ProductId, entry.OrderId);
					
					var tcgProduct = new TCGStoreProduct(original);
					var shopItem = ShopItem.CreateIAPItem(tcgProduct);
					RootController.Instance.ShopController.PostProcessPurchase(shopItem, entry.OrderId);
				}
			});
		}

		void OnPlayerLevelChanged (int oldLevel, int newLevel)
		{
			AlertController.Instance.Show<LevelupAlert>(alert => alert.Init(oldLevel, newLevel));
		}

		void OnViewShown (ViewController view)
		{
			this.HandOutLeaderboardGiftIfPossible();
		}

		void HandOutLeaderboardGiftIfPossible()
		{
			var currentView = NavigationController.Instance.CurrentView;
			// The gift flag is read again when the alert hides and cleared right after the pack
			// opens. Two alerts shown before either closes therefore open only one pack.
			if (!(currentView is CardPackView) && RootController.Instance.VersionUpdateController.ShouldGiveLeaderboardTransitionGift)
			{
				AlertController.Instance.Show<LeaderboardTransitionGiftAlert>(alert =>
					{
						// The pack is built once, so the instance the alert displays is the same
						// one that gets opened.
						var pussyPack = new CardPacks.CardPack (new FelineCardPackProperties (), -1);
						alert.SetData (pussyPack);
						alert.AddOnHiddenEvent (hiddenAlert => {
							// Make sure the user hasn't received one yet.
							if (RootController.Instance.VersionUpdateController.ShouldGiveLeaderboardTransitionGift) {
								RootController.Instance.CardPackController.OpenPackImmediately (pussyPack);
								RootController.Instance.VersionUpdateController.SetGaveLeaderboardTransitionGift ();
							}
						});
					});
			}
		}
	}
}
