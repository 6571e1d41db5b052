/*
 * Writes one card's energy cost, damage at its level, health, deploy time, hit cooldown and damage
 * per second into text fields, and can colour each value against a reference card. SetStats must
 * run first, because CompareStats reads the card it stored. Each colour judges the shown card
 * against the reference: equal values get equalColor, and otherwise betterColor or worseColor
 * depending on the stat.
 */
using TCG.Model;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using IXBERO.Localization;
namespace TCG.UI
{
	public class CardStatsPresenter : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI energyCostText;
		[SerializeField]
		private TextMeshProUGUI damageText;
		[SerializeField]
		private TextMeshProUGUI healthText;
		[SerializeField]
		private TextMeshProUGUI deployTimeText;
		[SerializeField]
		private TextMeshProUGUI hitSpeedText;
		[SerializeField]
		private TextMeshProUGUI dpsText;

		[SpaceAttribute(8)]
		[SerializeField]
		private Color betterColor;
		[SerializeField]
		private Color worseColor;
		[SerializeField]
		private Color equalColor;

		private PlayerCard _card;

		public void SetStats(PlayerCard card)
		{
			_card = card;

			TextLocalizer.SetOriginalText(this.energyCostText, Localization.Integer(_card.EnergyCost));
			TextLocalizer.SetOriginalText(this.damageText, Localization.Integer(_card.Properties.GetAttackAtLevel(_card.Level)));
			TextLocalizer.SetOriginalText(this.healthText, Localization.Integer(_card.Health));
			// Time and rate values are shown with one decimal place; the counts are shown as
			// integers.
			TextLocalizer.SetOriginalText(this.deployTimeText, Localization.Float(_card.DeploymentDurationInSeconds, 1));
			TextLocalizer.SetOriginalText(this.hitSpeedText, Localization.Float(_card.AttackCooldownDurationInSeconds, 1));
			TextLocalizer.SetOriginalText(this.dpsText, Localization.Float(_card.DamagePerSecond, 1));
		}

		public void CompareStats(PlayerCard card)
		{
			// A lower energy cost on the shown card counts as better: with a reference cost of 4,
			// a shown cost of 3 gets betterColor.
			energyCostText.color = card.EnergyCost == _card.EnergyCost ? equalColor :
				card.EnergyCost < _card.EnergyCost ? worseColor : betterColor;
			// For damage, health and damage per second, a higher value on the shown card is
			// better; for example, reference health 300 against shown 250 gets worseColor.
			damageText.color = card.Properties.GetAttackAtLevel(card.Level) == _card.Properties.GetAttackAtLevel(_card.Level) ? equalColor :
				card.Properties.GetAttackAtLevel(card.Level) > _card.Properties.GetAttackAtLevel(_card.Level) ? worseColor : betterColor;
			healthText.color = card.Health == _card.Health ? equalColor :
				card.Health > _card.Health ? worseColor : betterColor;
			// For deploy time and hit cooldown, a shorter duration on the shown card is better.
			// Floats are compared for exact equality.
			deployTimeText.color = card.DeploymentDurationInSeconds == _card.DeploymentDurationInSeconds ? equalColor :
				card.DeploymentDurationInSeconds < _card.DeploymentDurationInSeconds ? worseColor : betterColor;
			hitSpeedText.color = card.AttackCooldownDurationInSeconds == _card.AttackCooldownDurationInSeconds ? equalColor :
				card.AttackCooldownDurationInSeconds < _card.AttackCooldownDurationInSeconds ? worseColor : betterColor;
			dpsText.color = card.DamagePerSecond == _card.DamagePerSecond ? equalColor :
				card.DamagePerSecond > _card.DamagePerSecond ? worseColor : betterColor;
		}
	}
}
