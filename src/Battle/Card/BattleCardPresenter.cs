/*
 * Shows the card in one table slot: its art, attack and health, how far its deployment has come,
 * its trait icons and attack arrows, and the effects of what happens to it (hits, heals, stun,
 * poison, shield, revive, death). The battle presenter drives it through the slot index; Card is
 * the battle card shown, null while the slot is empty. After the play animation it raises
 * PlayAnimationFinishedEvent. A tap shows the card's info.
 */
using System;
using System.Collections;
using IXBERO.Localization;
using TCG.Controller;
using TCG.Effects;
using TCG.Model;
using TCG.Properties;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.Battle.Card
{
	/// <summary>
	/// Awake hides the card root until PlayCard sets Card, fills the texts, fires the play trigger
	/// and starts a timed coroutine that raises the finish event; KillCard clears Card and hides
	/// the root again. While Card is set, Update redraws the deployment fill every frame. Each
	/// health change rereads the card's current health instead of keeping a count here. Fields
	/// under the Optional header may be empty, so every use of them checks for null, while the
	/// other fields are used directly.
	/// </summary>
	public class BattleCardPresenter : MonoBehaviour
	{
		/// <summary>
		/// Hashed once; each name must match a trigger parameter in the card animator for its
		/// animation to run.
		/// </summary>
		private static readonly int PlayTriggerHash = Animator.StringToHash("Play");
		private static readonly int AttackTriggerHash = Animator.StringToHash("Attack");
		private static readonly int StrikeBackTriggerHash = Animator.StringToHash("StrikeBack");
		private static readonly int DamageTriggerHash = Animator.StringToHash("Damage");
		private static readonly int KillTriggerHash = Animator.StringToHash("Kill");
		private static readonly int ShieldTriggerHash = Animator.StringToHash("Shield");
		private static readonly int ReviveTriggerHash = Animator.StringToHash("Revive");

		private const string DamageTextName = "Damage";
		private const string HealTextName = "Heal";

		[SerializeField] private GameObject cardRoot;
		[SerializeField] private RawImage cardImage;
		[SerializeField] private TextMeshProUGUI attackText;
		[SerializeField] private TextMeshProUGUI healthText;
		[SerializeField] private Image deploymentFill;
		[SerializeField] private GameObject cannotAttackIndicator;
		[SerializeField] private Animator animator;
		[SerializeField] private float playAnimationDuration = 0.5f;
		[Header("Optional")]
		[SerializeField] private HPBarController healthBar;
		[SerializeField] private BattleCardFx fx;
		[SerializeField] private AttackDirectionArrows attackArrows;
		[SerializeField] private TraitIconController traitIcons;
		[SerializeField] private FloatingTextSpawner floatingTexts;

		private BattlePresenter _presenter;
		private bool _isOpponentCard;

		public event Action<BattleCardPresenter> PlayAnimationFinishedEvent;

		public BattleCard Card { get; private set; }

		public TraitIconController TraitIcons { get { return traitIcons; } }

		void Awake()
		{
			cardRoot.SetActive(false);
		}

		/// <summary>
		/// Init must come before any tap, because OnClick calls through the presenter stored here;
		/// the controller argument is not kept.
		/// </summary>
		public void Init(BattlePresenter presenter, BattleControllerBase controller)
		{
			_presenter = presenter;
		}

		/// <summary>
		/// The flag only reaches the effects and the attack arrows, and nothing resets it, so the
		/// slot stays on the opponent's side.
		/// </summary>
		public void LookLikeOpponentCard()
		{
			_isOpponentCard = true;
		}

		public void PlayCard(BattleCard card, Texture largeTexture, bool cardCanAttack)
		{
			// Stops a play coroutine left from an earlier card, so the finish event comes only
			// after this card's own play time.
			StopAllCoroutines();
			Card = card;
			cardRoot.SetActive(true);
			cardImage.texture = largeTexture;
			cannotAttackIndicator.SetActive(!cardCanAttack);
			// Attack is cut to an int, so 12.7 shows as 12.
			TextLocalizer.SetOriginalText(attackText, Localization.Integer((int)card.Attack));
			// Both updates read Card, so it has to be assigned before them.
			UpdateHealth(false);
			UpdateDeployment();

			if (traitIcons != null)
			{
				traitIcons.Initialize(card.Properties, card.Level, true);
			}
			if (attackArrows != null)
			{
				attackArrows.Init(_isOpponentCard, card);
			}

			animator.SetTrigger(PlayTriggerHash);
			StartCoroutine(CoPlayAnimation());
		}

		public void UpdateTraitIcons()
		{
			if (Card != null && traitIcons != null)
			{
				traitIcons.UpdateUsedTraits(Card);
			}
		}

		public void UseShield()
		{
			animator.SetTrigger(ShieldTriggerHash);
			PlayImpact(CardProperties.Trait.Shield);
		}

		public void UseRevive()
		{
			animator.SetTrigger(ReviveTriggerHash);
			PlayImpact(CardProperties.Trait.Revive);
		}

		public void DoDamageAnimation()
		{
			animator.SetTrigger(AttackTriggerHash);
			if (attackArrows != null)
			{
				attackArrows.StartAttack();
			}
		}

		public void DoStrikeBackAnimation()
		{
			animator.SetTrigger(StrikeBackTriggerHash);
		}

		public void TakeDamage(float damage)
		{
			animator.SetTrigger(DamageTriggerHash);
			PlayImpact(CardProperties.Trait.None);
			// The shown amount is cut to an int: 2.9 damage reads as minus 2, while the health
			// text below rounds up.
			SpawnText(DamageTextName, Localization.Format(Localization.Key("minus"), Localization.Integer((int)damage)));
			UpdateHealth(true);
		}

		public void KillCard()
		{
			animator.SetTrigger(KillTriggerHash);
			if (fx != null)
			{
				fx.StopStun();
				fx.Kill();
			}
			// Clearing Card after the effects stop also ends the Update redraw and makes taps do
			// nothing until the next PlayCard.
			Card = null;
			cardRoot.SetActive(false);
		}

		public void ReceiveHeal(float amount)
		{
			SpawnText(HealTextName, Localization.Format(Localization.Key("plus"), Localization.Integer((int)amount)));
			UpdateHealth(true);
		}

		public void ReceiveStun(float duration)
		{
			if (fx != null)
			{
				fx.ReceiveStun(duration, _isOpponentCard);
			}
		}

		public void ReceivePoison(float duration)
		{
			if (fx != null)
			{
				fx.ReceivePoison(duration, _isOpponentCard);
			}
		}

		public void ReceiveRecurringEffect(CardProperties.Trait trait)
		{
			if (fx != null)
			{
				fx.ReceiveRecurringEffect(trait, _isOpponentCard);
			}
		}

		/// <summary>
		/// The direction is the screen offset from this card to the healed one.
		/// </summary>
		public void GiveHeal(CardProperties.Direction direction)
		{
			if (fx != null)
			{
				fx.GiveHeal(direction);
			}
		}

		/// <summary>
		/// Bound to the card's button: shows the card's info, which pauses the battle.
		/// </summary>
		public void OnClick()
		{
			if (Card != null)
			{
				_presenter.ShowInfo(Card.OriginalCard);
			}
		}

		void Update()
		{
			// Deployment depends on the time since the card was placed, so it is redrawn each
			// frame rather than on events.
			if (Card != null)
			{
				UpdateDeployment();
			}
		}

		private IEnumerator CoPlayAnimation()
		{
			// Timed by playAnimationDuration from the inspector, not by the animator clip itself.
			yield return new WaitForSeconds(playAnimationDuration);
			if (PlayAnimationFinishedEvent != null)
			{
				PlayAnimationFinishedEvent(this);
			}
		}

		private void UpdateHealth(bool animated)
		{
			// Rounded up, so a card left with 0.2 health shows 1 rather than 0.
			TextLocalizer.SetOriginalText(healthText, Localization.Integer(Mathf.CeilToInt(Card.CurrentHealth)));
			if (healthBar != null)
			{
				// Fraction of max health, e.g. 30 of 120 gives 0.25; PlayCard passes false so the
				// bar jumps there without animating.
				healthBar.SetFillAmount(Card.CurrentHealth / Card.MaxHealth, animated);
			}
		}

		private void UpdateDeployment()
		{
			float duration = Card.DeploymentDurationInSeconds;
			// The fill runs from 1 down to 0: with a 4 s deployment, 1 s in gives 0.75 and from 4
			// s on it stays 0; a duration of zero or less shows no fill.
			deploymentFill.fillAmount = duration > 0f ? Mathf.Clamp01(1f - Card.SecondsSinceDeployment / duration) : 0f;
		}

		/// <summary>
		/// Trait.None marks a plain hit, while Shield and Revive pass their own trait for those
		/// impacts.
		/// </summary>
		private void PlayImpact(CardProperties.Trait trait)
		{
			if (fx != null)
			{
				fx.ReceiveImpactEffect(trait, _isOpponentCard);
			}
		}

		private void SpawnText(string name, Localization.RawString text)
		{
			if (floatingTexts != null)
			{
				floatingTexts.SpawnText(name, text);
			}
		}
	}
}
