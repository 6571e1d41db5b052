/*
 * Shows the top of a card stack in a fixed row of slots, with index 0 as the top slot.
 */
using UnityEngine;
using TCG.Battle.Card;
using Assets.Scripts.TCG.Battle;
using TCG.Model;

namespace TCG.Battle
{
	public class StackPresenter : MonoBehaviour
	{
		public struct StackEntry
		{
			public PlayerCard card;
			public Texture frontTexture;
		}

		[SerializeField] private StackCardSlot[] cardPresenters;

		public StackCardSlot TopSlot
		{
			get
			{
				if (cardPresenters.Length == 0)
				{
					return null;
				}
				return cardPresenters[0];
			}
		}

		/// <summary>
		/// Fills slots in order and hides the rest; entries beyond the slot count are dropped.
		/// Example: five slots and three cards show slots 0-2 and hide 3-4, and an empty array
		/// hides every slot.
		/// </summary>
		public void SetData(StackEntry[] cards)
		{
			int i = 0;
			for (; i < cards.Length; i++)
			{
				if (i >= cardPresenters.Length)
				{
					break;
				}
				StackCardSlot slot = cardPresenters[i];
				slot.gameObject.SetActive(true);
				slot.Card.SetData(cards[i].card, cards[i].frontTexture);
			}
			for (; i < cardPresenters.Length; i++)
			{
				cardPresenters[i].gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Does nothing when the stack is empty, which is when SetData has hidden the top slot.
		/// </summary>
		public void PlayTakeCardAnimation()
		{
			if (TopSlot != null && TopSlot.gameObject.activeInHierarchy)
			{
				TopSlot.Card.PlayTakeCardAnimation();
			}
		}
	}
}
