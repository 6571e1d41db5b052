/*
 * Shows one card of the player's hand and lets the player drag it onto a table slot. A drop on a
 * slot calls the drop callback the battle presenter bound to this hand position; the battle
 * controller then decides whether the card is played. A card that is not played (no slot, not
 * enough energy, slot taken) slides back to its place in the hand. Drawing animates the card from
 * the stack's top slot into the hand and then raises DrawAnimationFinishedEvent.
 */
using System;
using System.Collections;
using IXBERO.Localization;
using TCG.Model;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TCG.Battle.Card
{
	public class HandCardPresenter : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		private static readonly int InsufficientEnergyTriggerHash = Animator.StringToHash("InsufficientEnergy");

		[SerializeField] private GameObject cardRoot;
		[SerializeField] private RawImage cardImage;
		[SerializeField] private TextMeshProUGUI energyCostText;
		[SerializeField] private Animator animator;
		[SerializeField] private TraitIconController traitIcons;
		[SerializeField] private float moveDuration = 0.25f;
		[SerializeField] private float dragScale = 0.01f;

		private BattlePresenter _presenter;
		private Action<BattleCardSlot> _onDropped;
		private bool _isDragging;
		private bool _droppedOnSlot;
		private IEnumerator _moveRoutine;

		public event Action<HandCardPresenter> DrawAnimationFinishedEvent;

		/// <summary>
		/// Null while the hand position is empty.
		/// </summary>
		public PlayerCard Card { get; private set; }

		public TraitIconController TraitIcons { get { return traitIcons; } }

		public Vector3 DefaultPosition { get; private set; }

		void Awake()
		{
			DefaultPosition = transform.localPosition;
			cardRoot.SetActive(false);
		}

		public void Initialize(BattlePlayer player, BattlePresenter presenter)
		{
			_presenter = presenter;
		}

		/// <summary>
		/// Shows the card drawn from the stack, flying in from the stack's top slot when there is
		/// one.
		/// </summary>
		public void PlayerTakesCard(StackCardSlot fromStackTop, PlayerCard card, Texture texture, Action<BattleCardSlot> onDropped)
		{
			SetData(card, texture, onDropped);
			Vector3 from = fromStackTop != null ? transform.parent.InverseTransformPoint(fromStackTop.transform.position) : DefaultPosition;
			MoveTo(from, DefaultPosition, true);
		}

		/// <summary>
		/// Null for all three clears the position.
		/// </summary>
		public void SetData(PlayerCard card, Texture texture, Action<BattleCardSlot> onDropped)
		{
			Card = card;
			_onDropped = onDropped;
			cardRoot.SetActive(card != null);
			cardImage.texture = texture;
			if (card == null)
			{
				return;
			}

			TextLocalizer.SetOriginalText(energyCostText, Localization.Integer(card.EnergyCost));
			if (traitIcons != null)
			{
				traitIcons.Initialize(card.Properties, card.Level, true);
			}
		}

		/// <summary>
		/// Slides the card from another hand position into this one.
		/// </summary>
		public void PlayerMovesCard(Vector3 fromPosition)
		{
			MoveTo(fromPosition, DefaultPosition, false);
		}

		/// <summary>
		/// The card left the hand for the table; the position stays empty until a new card comes.
		/// </summary>
		public void PlayCard()
		{
			EndDrag();
			StopMove();
			SetData(null, null, null);
			transform.localPosition = DefaultPosition;
		}

		public void BattleSlotTaken()
		{
			ReturnToHand();
		}

		public void InsufficientEnergy()
		{
			animator.SetTrigger(InsufficientEnergyTriggerHash);
			ReturnToHand();
		}

		public void AbortDrag()
		{
			if (_isDragging)
			{
				EndDrag();
				ReturnToHand();
			}
		}

		/// <summary>
		/// Called by the slot the card was dropped on.
		/// </summary>
		public void DropOn(BattleCardSlot slot)
		{
			if (!_isDragging || _onDropped == null)
			{
				return;
			}

			_droppedOnSlot = true;
			_onDropped(slot);
		}

		/// <summary>
		/// Bound to the card's button: shows the card's info, which pauses the battle.
		/// </summary>
		public void OnClick()
		{
			if (Card != null && !_isDragging)
			{
				_presenter.ShowInfo(Card);
			}
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			if (Card == null)
			{
				return;
			}

			StopMove();
			_isDragging = true;
			_droppedOnSlot = false;
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (!_isDragging)
			{
				return;
			}

			transform.localPosition += new Vector3(eventData.delta.x, eventData.delta.y, 0f) * dragScale;
		}

		/// <summary>
		/// A drop on a slot comes before the end of the drag; without one the card goes back.
		/// </summary>
		public void OnEndDrag(PointerEventData eventData)
		{
			if (!_isDragging)
			{
				return;
			}

			EndDrag();
			if (!_droppedOnSlot && Card != null)
			{
				ReturnToHand();
			}
		}

		private void EndDrag()
		{
			_isDragging = false;
		}

		private void ReturnToHand()
		{
			MoveTo(transform.localPosition, DefaultPosition, false);
		}

		private void MoveTo(Vector3 from, Vector3 to, bool isDraw)
		{
			StopMove();
			StartCoroutine(_moveRoutine = CoMove(from, to, isDraw));
		}

		private void StopMove()
		{
			if (_moveRoutine != null)
			{
				StopCoroutine(_moveRoutine);
				_moveRoutine = null;
			}
		}

		private IEnumerator CoMove(Vector3 from, Vector3 to, bool isDraw)
		{
			float time = 0f;
			while (time < moveDuration)
			{
				transform.localPosition = Vector3.Lerp(from, to, time / moveDuration);
				time += Time.deltaTime;
				yield return null;
			}
			transform.localPosition = to;
			_moveRoutine = null;

			if (isDraw && DrawAnimationFinishedEvent != null)
			{
				DrawAnimationFinishedEvent(this);
			}
		}
	}
}
