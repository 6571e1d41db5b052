/*
 * Works like the hand slot but for stack cards: Awake instantiates cardPrefab under this slot,
 * keeping the local layout, and exposes its StackCardPresenter as Card.
 */
using UnityEngine;
using TCG.Battle.Card;
using TCG.Model;

namespace TCG.Battle.Card
{
	public class StackCardSlot : MonoBehaviour
	{
		[SerializeField] GameObject cardPrefab;

		public StackCardPresenter Card { get; private set; }

		void Awake()
		{
			GameObject cardObject = Instantiate(cardPrefab);
			cardObject.transform.SetParent(transform, false);
			Card = cardObject.GetComponent<StackCardPresenter>();
		}
	}
}
