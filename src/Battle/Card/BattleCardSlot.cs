/*
 * One table slot of the battle. Like the hand slot it creates its card presenter from cardPrefab
 * in Awake. It is also the drop target of a dragged hand card: a drop hands the slot to the hand
 * card, which reports it through its drop callback. A locked slot (tutorials) takes no drops,
 * and a slot holding a living card sends the hand card back.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace TCG.Battle.Card
{
	public class BattleCardSlot : MonoBehaviour, IDropHandler
	{
		[SerializeField] private GameObject cardPrefab;
		[SerializeField] private GameObject lockedIndicator;
		[SerializeField] private GameObject highlight;

		public BattleCardPresenter Card { get; private set; }

		private bool _isLocked;

		void Awake()
		{
			GameObject cardObject = Instantiate(cardPrefab);
			cardObject.transform.SetParent(transform, false);
			Card = cardObject.GetComponent<BattleCardPresenter>();
		}

		public void SetLocked(bool locked)
		{
			_isLocked = locked;
			if (lockedIndicator != null)
			{
				lockedIndicator.SetActive(locked);
			}
		}

		public void SetHighlight(bool highlighted)
		{
			if (highlight != null)
			{
				highlight.SetActive(highlighted);
			}
		}

		public void OnDrop(PointerEventData eventData)
		{
			if (_isLocked || eventData.pointerDrag == null)
			{
				return;
			}

			var handCard = eventData.pointerDrag.GetComponent<HandCardPresenter>();
			if (handCard == null)
			{
				return;
			}

			// A living card keeps its slot, as it does against the opponent's plays.
			if (Card.Card != null && !Card.Card.IsDead)
			{
				handCard.BattleSlotTaken();
				return;
			}

			handCard.DropOn(this);
		}
	}
}
