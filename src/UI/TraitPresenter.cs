/*
 * Shows one card trait: its localized name, an unlock text and tween when it was just unlocked,
 * and an icon taken from the serialized sprites. Most traits map to a single sprite. Multiple
 * attacks and heals pick a sprite according to which directions the card can use at the given
 * level.
 */
using IXBERO.Localization;
using TCG.Properties;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.UI
{
	public class TraitPresenter : MonoBehaviour
	{
		[SerializeField] TextMeshProUGUI traitName;
		[SerializeField] GameObject traitUnlockedText;
		[SerializeField] Image traitIcon;
		[SerializeField] GameObject tweener;
		[Header("Sprites")]
		[SerializeField] Sprite strikeBackSprite;
		[SerializeField] Sprite shieldSprite;
		[SerializeField] Sprite ambushSprite;
		[SerializeField] Sprite fastAttackerSprite;
		[SerializeField] Sprite rampageSprite;
		[SerializeField] Sprite reviveSprite;
		[SerializeField] Sprite energizeSprite;
		[SerializeField] Sprite drainSprite;
		[SerializeField] Sprite stunSprite;
		[SerializeField] Sprite poisonSprite;
		[Header("Multiple Attacks")]
		[SerializeField] Sprite multipleAttackLMSprite;
		[SerializeField] Sprite multipleAttackMRSprite;
		[SerializeField] Sprite multipleAttackLRSprite;
		[SerializeField] Sprite multipleAttackLMRSprite;
		[Header("Heals")]
		[SerializeField] Sprite healLSprite;
		[SerializeField] Sprite healRSprite;
		[SerializeField] Sprite healLRSprite;

		/// <summary>
		/// cardProperties and cardLevel matter only for multiple attacks and heals.
		/// </summary>
		public void SetData(CardProperties.Trait trait, CardProperties cardProperties, int cardLevel, bool justUnlocked)
		{
			// Both the unlock text and its tweener follow justUnlocked, so a reused presenter
			// hides them again.
			traitUnlockedText.SetActive(justUnlocked);
			tweener.SetActive(justUnlocked);

			TextLocalizer.SetOriginalText(traitName, CalrofenLocalizations.GetTraitName(trait));

			// A trait without a case keeps whatever sprite the icon already had.
			switch (trait)
			{
				case CardProperties.Trait.StrikeBack:
					SetSprite(strikeBackSprite);
					break;
				case CardProperties.Trait.Shield:
					SetSprite(shieldSprite);
					break;
				case CardProperties.Trait.Revive:
					SetSprite(reviveSprite);
					break;
				case CardProperties.Trait.Rampage:
					SetSprite(rampageSprite);
					break;
				case CardProperties.Trait.Ambush:
					SetSprite(ambushSprite);
					break;
				case CardProperties.Trait.FastAttacker:
					SetSprite(fastAttackerSprite);
					break;
				case CardProperties.Trait.Energize:
					SetSprite(energizeSprite);
					break;
				case CardProperties.Trait.Drain:
					SetSprite(drainSprite);
					break;
				case CardProperties.Trait.Stun:
					SetSprite(stunSprite);
					break;
				case CardProperties.Trait.Poison:
					SetSprite(poisonSprite);
					break;
				case CardProperties.Trait.MultipleAttackDirections:
					// Each direction is checked at cardLevel, so the icon reflects the directions
					// open at that level.
					var canAttackLeft = cardProperties.CanAttackDirectionAtLevel(CardProperties.Direction.Left, cardLevel);
					var canAttackMiddle = cardProperties.CanAttackDirectionAtLevel(CardProperties.Direction.Middle, cardLevel);
					var canAttackRight = cardProperties.CanAttackDirectionAtLevel(CardProperties.Direction.Right, cardLevel);

					// Packs the directions into bits: left 4, middle 2, right 1. A card attacking
					// left and right gives 4 | 1 = 0b101 and the left-right sprite. A single
					// direction or none matches no case, so it only logs an error and the icon
					// keeps its previous sprite.
					var multipleAttackDirectionless = 0;
					multipleAttackDirectionless |= canAttackLeft ? 1 << 2 : 0;
					multipleAttackDirectionless |= canAttackMiddle ? 1 << 1 : 0;
					multipleAttackDirectionless |= canAttackRight ? 1 << 0 : 0;

					if (multipleAttackDirectionless == 0b111)
					{
						SetSprite(multipleAttackLMRSprite);
					}
					else if (multipleAttackDirectionless == 0b110)
					{
						SetSprite(multipleAttackLMSprite);
					}
					else if (multipleAttackDirectionless == 0b101)
					{
						SetSprite(multipleAttackLRSprite);
					}
					else if (multipleAttackDirectionless == 0b011)
					{
						SetSprite(multipleAttackMRSprite);
					}
					else
					{
						Debug.LogErrorFormat("I don't have an icon for the following multiple attack directions configuration: L: {0}, M: {1}, R: {2}",
							canAttackLeft, canAttackMiddle, canAttackRight);
					}
					break;
				case CardProperties.Trait.Heal:
					var healsLeft = cardProperties.CanHealDirectionAtLevel(CardProperties.Direction.Left, cardLevel);
					var healsRight = cardProperties.CanHealDirectionAtLevel(CardProperties.Direction.Right, cardLevel);

					// Uses the same packing for heals, with left 2 and right 1. Healing left only
					// gives 0b10 and the left heal sprite; no heal direction gives 0 and logs an
					// error.
					var healDirectionless = 0;
					healDirectionless |= healsLeft ? 1 << 1 : 0;
					healDirectionless |= healsRight ? 1 << 0 : 0;

					if (healDirectionless == 0b11)
					{
						SetSprite(healLRSprite);
					}
					else if (healDirectionless == 0b10)
					{
						SetSprite(healLSprite);
					}
					else if (healDirectionless == 0b01)
					{
						SetSprite(healRSprite);
					}
					else
					{
						Debug.LogErrorFormat("I don't have an icon for the following heal configuration: L: {0}, R: {1}",
							healsLeft, healsRight);
					}
					break;
			}
		}

		void SetSprite(Sprite sprite)
		{
			traitIcon.sprite = sprite;
		}

	}
}
