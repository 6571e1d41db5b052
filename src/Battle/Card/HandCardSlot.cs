/*
 * Creates its card from cardPrefab in Awake, parented without keeping world position so the card
 * takes the slot's layout, and exposes the HandCardPresenter found on it.
 */
using UnityEngine;
using TCG.Battle.Card;
using TCG.Model;

namespace TCG.Battle.Card
{
	public class HandCardSlot : MonoBehaviour
	{
		[SerializeField] GameObject cardPrefab;

		public HandCardPresenter Card { get; private set; }

		void Awake()
		{
			GameObject cardObject = Instantiate(cardPrefab);
			cardObject.transform.SetParent(transform, false);
			Card = cardObject.GetComponent<HandCardPresenter>();
		}
	}
}
