/*
 * A dialog for buying copies of one card. SetData looks up the player's card, shows a new card
 * presenter and fills in the content. UpdateContent prices three options: one copy, five copies,
 * or the copies still needed for the next level. Each button records its amount type on the shop
 * item, then passes the amount and coin cost to the caller's callback. SetData must run before
 * UpdateContent, which reads the card and item stored there.
 */
using System;
using IXBERO.AlertSystem;
using IXBERO.Localization;
using TCG.Controller;
using TCG.Model;
using TCG.UI.Shop;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.UI
{
	public class PurchaseCardAlert : Alert
	{
		#region Inspector

		[SerializeField]
		[Header("Alert content")]
		private TextMeshProUGUI cardNameText;

		[SerializeField]
		private TextMeshProUGUI cardRarityText;

		[SerializeField]
		private UIBareCardPresenter plainCardPrefab;

		[SerializeField]
		private Transform cardRoot;

        [SerializeField]
        private PriceColors priceColors;

		[Header("Button content")]
		[SerializeField]
		private Button buyOneButton;

		[SerializeField]
		private TextMeshProUGUI buyOneButtonCostText;

		[SerializeField]
		private Button buyFiveButton;

		[SerializeField]
		private TextMeshProUGUI buyFiveButtoncostText;

		[SerializeField]
		private GameObject neededForUpgradeRoot;

		[SerializeField]
		private Button buyXButton;

		[SerializeField]
		private TextMeshProUGUI buyXButtonCostText;

		[SerializeField]
		private TextMeshProUGUI buyXButtonAmountText;
		#endregion

		public PurchaseCardAlert()
		{}

		/// <summary>
		/// Throws when the player has no card with that name. The previous presenter is destroyed,
		/// so repeated calls leave only one card on screen.
		/// </summary>
		public void SetData(CardShopItem item, Action<long, long> onClickCallback)
		{
			_item = item;
			_onClickCallback = onClickCallback;

			_card = RootController.Instance.Player.GetCardByName(item.CardName);
			if(_card == null)
			{
				throw new NullReferenceException($"The card ('{item.CardName}') is not available in the collection");
			}

			if(_presenter != null)
			{
				Destroy(_presenter.gameObject);
			}

			_presenter = Instantiate(plainCardPrefab);
			_presenter.transform.SetParent(cardRoot, false);
			_presenter.SetCard(_card);

			UpdateContent();
		}

		public void UpdateContent()
		{
			// This is zero or negative once the card has enough progress. The upgrade section is
			// then hidden below, although its button is still set up.
			_cardsNeeded = _card.RequiredProgressForNextLevel - _card.Progress;

			Color rarityColor = GlobalUIColors.GetRarityColor(_card.Rarity);

			TextLocalizer.SetOriginalText(this.cardNameText, CalrofenLocalizations.GetCardName(_card.Properties));
			TextLocalizer.SetOriginalText(this.cardRarityText, Localization.Format("{0}: {1}", Localization.Key("card_rarity"),
				Localization.Colored(rarityColor, CalrofenLocalizations.GetRarity(_card.Rarity))));

			SetButton(buyOneButton, buyOneButtonCostText, 1, _item.CoinCost(1), CardShopItem.PurchaseAmountType.One, _onClickCallback);
			SetButton(buyFiveButton, buyFiveButtoncostText, 5, _item.CoinCost(5), CardShopItem.PurchaseAmountType.Five, _onClickCallback);
			SetButton(buyXButton, buyXButtonCostText, _cardsNeeded, _item.CoinCost((int)_cardsNeeded), CardShopItem.PurchaseAmountType.Upgrade, _onClickCallback);

			TextLocalizer.SetOriginalText(buyXButtonAmountText, Localization.Format(Localization.Key("number_of_times_some_item"),
				Localization.Literal(String.Empty), Localization.Integer(_cardsNeeded)));

			neededForUpgradeRoot.SetActive(_cardsNeeded > 0);
		}

		private void SetButton(Button button, TextMeshProUGUI text, long amount, long cost, CardShopItem.PurchaseAmountType type, Action<long, long> callback)
		{
			TextLocalizer.SetOriginalText(text, Localization.Integer(cost));
			// The price turns the insufficient-funds colour when the player has fewer coins than
			// the cost; this changes only the colour, and the button stays clickable.
			text.color = RootController.Instance.Player.Coins >= cost ? priceColors.normalPriceColor : priceColors.insufficientFundsPriceColor;
			// Listeners are cleared first because UpdateContent can run again, which would
			// otherwise stack several callbacks on one click.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(() =>
			{
				_item.AmountType = type;
				callback(amount, cost);
			});
		}

		private CardShopItem _item;
		private Action<long, long> _onClickCallback;
		private PlayerCard _card;
		private UIBareCardPresenter _presenter;
		private long _cardsNeeded;
	}
}
