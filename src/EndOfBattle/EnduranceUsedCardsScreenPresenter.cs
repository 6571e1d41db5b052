/*
 * Popup after an endurance victory listing the cards of the endurance deck that are now used up
 * for the rest of the run. Continue leaves the battle scene through the end-of-battle presenter.
 */
using TCG.Controller;
using TCG.ExtensionMethods;
using TCG.UI;
using UnityEngine;

namespace TCG.EndOfBattle
{
	public class EnduranceUsedCardsScreenPresenter : MonoBehaviour
	{
		[SerializeField] private UIBareCardPresenter cardPrefab;
		[SerializeField] private Transform cardParent;

		private EndOfBattlePresenter _endOfBattlePresenter;

		public void Init(EndOfBattlePresenter presenter)
		{
			_endOfBattlePresenter = presenter;
			gameObject.SetActive(true);

			cardParent.DestroyChildren();
			var endurance = RootController.Instance.EnduranceController;
			foreach (var card in endurance.EnduranceBattleDeck)
			{
				if (card == null || !endurance.CardIsUsed(card))
				{
					continue;
				}
				var cardPresenter = Instantiate(cardPrefab);
				cardPresenter.transform.SetParent(cardParent, false);
				cardPresenter.SetCard(card);
			}
		}

		public void OnContinueButtonClicked()
		{
			gameObject.SetActive(false);
			_endOfBattlePresenter.LeaveBattleScene();
		}
	}
}
