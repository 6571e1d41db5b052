/*
 * One reward card on the even-tier endurance victory screen: the card's art, name and the number
 * of copies. Its animator reveals, hides and shows it. A card set to show on hidden replaces the
 * shown one when the card is shown again, so a reroll swaps the cards while they are hidden.
 */
using IXBERO.Localization;
using TCG.CardPacks;
using TCG.Controller;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.EndOfBattle
{
	public class EnduranceVictoryRewardCardPresenter : MonoBehaviour
	{
		private const string ShowTrigger = "Show";

		[SerializeField] private Image cardImage;
		[SerializeField] private TextMeshProUGUI nameText;
		[SerializeField] private TextMeshProUGUI amountText;
		[SerializeField] private GameObject newCardIndicator;
		[SerializeField] private Animator animator;

		private CardEffect _cardToShowOnHidden;

		public void SetData(CardEffect card)
		{
			var properties = card.Properties;
			cardImage.sprite = RootController.Instance.CardSpriteLoadingController.GetCardFullSprite(properties.SpriteIdentifier);
			TextLocalizer.SetOriginalText(nameText, CalrofenLocalizations.GetCardName(properties), true, true);
			TextLocalizer.SetOriginalText(amountText, Localization.Integer(card.Amount), true, true);
			newCardIndicator.SetActive(card.IsNew);
		}

		public void SetCardToShowOnHidden(CardEffect card)
		{
			_cardToShowOnHidden = card;
		}

		public void SetTrigger(string trigger)
		{
			if (trigger == ShowTrigger && _cardToShowOnHidden != null)
			{
				SetData(_cardToShowOnHidden);
				_cardToShowOnHidden = null;
			}
			animator.SetTrigger(trigger);
		}

		public void ResetTrigger(string trigger)
		{
			animator.ResetTrigger(trigger);
		}
	}
}
