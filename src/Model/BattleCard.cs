/*
 * Holds the battle-time state of one card on the table, built around its PlayerCard. It tracks
 * health clamped to a range, a per-card clock that stops while the card is stunned, attack and
 * deployment timing, and one-use traits. Each trait flag comes from the card's traits at
 * construction. Its Claim method clears the flag and returns true only the first time.
 * RemoveClaimedPower removes used traits from a list. Timing properties compare against
 * CurrentTime, which moves only through UpdateTime.
 */
using System.Collections.Generic;
using TCG.Controller;
using TCG.Properties;
using UnityEngine;

namespace TCG.Model
{
    public class BattleCard : ICard
    {
        private float _currentHealth;
        private float _stunDurationLeft;

        /// <summary>
        /// Set by ClaimEnergize and never cleared; it opens the IsEnergizing window.
        /// </summary>
        private bool _energizeClaimed;

        /// <summary>
        /// A copy of the card's heal directions; each entry is removed once a heal in that
        /// direction is used.
        /// </summary>
        private readonly List<CardProperties.Direction> _healDirectionsLeft = new List<CardProperties.Direction>();

        public BattleCard(PlayerCard card, bool isPlayerCard, int tableIndex)
        {
            OriginalCard = card;
            IsPlayerCard = isPlayerCard;

            CurrentHealth = MaxHealth;

            // Both clocks start at the deployment duration, so SecondsSinceDeployment starts at 0.
            DeploymentTime = CurrentTime = card.DeploymentDurationInSeconds;
            
            // NaN marks a card that has not attacked yet; IsAttackCooledDown and
            // LastAttackOrDeploymentTime check for it.
            LastAttackTime = float.NaN;

            HasStrikeBackLeft = card.HasTrait(CardProperties.Trait.StrikeBack);
            HasShieldLeft = card.HasTrait(CardProperties.Trait.Shield);
            HasReviveLeft = card.HasTrait(CardProperties.Trait.Revive);
			// Rampage is stored as a trait, not as a use left, and nothing here clears it.
			HasRampageTrait = card.HasTrait(CardProperties.Trait.Rampage);
			HasEnergizeLeft = card.HasTrait(CardProperties.Trait.Energize);
			HasDrainLeft = card.HasTrait(CardProperties.Trait.Drain);
			HasAmbushLeft = card.HasTrait(CardProperties.Trait.Ambush);
			HasStunLeft = card.HasTrait(CardProperties.Trait.Stun);
			HasPoisonLeft = card.HasTrait(CardProperties.Trait.Poison);

            // Filling a new list means the removals in ClaimHeal leave the PlayerCard's directions
            // untouched.
            foreach (CardProperties.Direction direction in OriginalCard.HealDirections)
            {
                _healDirectionsLeft.Add(direction);
            }
        }

        public List<CardProperties.Direction> HealDirectionsLeft { get { return _healDirectionsLeft; } }
        public PlayerCard OriginalCard { get; private set; }
        public bool IsPlayerCard { get; private set; }
        public bool HasStrikeBackLeft { get; private set; }
        public bool HasShieldLeft { get; private set; }
        public bool HasReviveLeft { get; private set; }
        public bool HasRampageTrait { get; private set; }
        public bool HasEnergizeLeft { get; private set; }
        public bool HasDrainLeft { get; private set; }
        public bool HasAmbushLeft { get; private set; }
        public bool HasStunLeft { get; private set; }
		public bool HasPoisonLeft { get; private set; }

        public float CurrentTime { get; private set; }

        /// <summary>
        /// Clamped into 0 to MaxHealth: setting -5 stores 0, and setting more than MaxHealth stores
        /// MaxHealth.
        /// </summary>
        public float CurrentHealth 
        { 
            get { return _currentHealth; }
            set
            {
                if (value < 0f)
                {
                    value = 0f;
                }
                else if (value > MaxHealth)
                {
                    value = MaxHealth;
                }
                
                _currentHealth = value;
            }
        }

        public float MaxHealth { get { return OriginalCard.Health; } }
        public int Level {get { return OriginalCard.Level; } }
        public int EnergyCost { get { return OriginalCard.EnergyCost; } }
        public float AttackDurationInSeconds { get { return OriginalCard.AttackDurationInSeconds; } }
        public float Attack { get { return OriginalCard.Attack; } }
        public float LastAttackTime { get; private set; }
        public float AttackCooldownDurationInSeconds { get { return OriginalCard.AttackCooldownDurationInSeconds; } }
        /// <summary>
        /// Gives NaN before the first attack, so IsAttackFinished is false until an attack starts.
        /// </summary>
        public float SecondsSinceLastAttack { get { return CurrentTime - LastAttackTime; } }
        public bool IsAttackFinished { get { return SecondsSinceLastAttack >= AttackDurationInSeconds; } }

        public bool IsAttackCooledDown
        {
            get
            {
                // A card that has not attacked counts as cooled down. Otherwise, with a cooldown
                // of 2, a last attack at 10 and CurrentTime 11.5, the result is false.
                if (float.IsNaN(LastAttackTime))
                {
                    return true;
                }

                return (SecondsSinceLastAttack >= AttackCooldownDurationInSeconds);
            }
        }

        public bool IsDead { get { return CurrentHealth <= 0; } }

        public bool IsStunned { get { return _stunDurationLeft > 0f; } }
        
        public float DeploymentTime { get; private set; }

        public float LastAttackOrDeploymentTime
        {
            get
            {
                if (!float.IsNaN(LastAttackTime))
                {
                    return LastAttackTime;
                }
                else
                {
                    return DeploymentTime;
                }
            }
        }

        /// <summary>
        /// AdditionalDeploymentTime lengthens deployment without changing the PlayerCard.
        /// </summary>
        public float DeploymentDurationInSeconds { get { return OriginalCard.DeploymentDurationInSeconds + AdditionalDeploymentTime; } }
        public float AdditionalDeploymentTime { get; set; }
        public float SecondsSinceDeployment { get { return CurrentTime - DeploymentTime; } }
        /// <summary>
        /// With a deployment duration of 3 and 1 additional second, this turns true after 4 seconds
        /// of unstunned clock time.
        /// </summary>
        public bool IsDeploymentComplete { get { return SecondsSinceDeployment >= DeploymentDurationInSeconds; } }
        public CardProperties Properties { get { return OriginalCard.Properties; } }

        public float HealAmount
        {
            get { return Properties.GetHealAmountAtLevel(OriginalCard.Level); }
        }

        public float StunDuration
        {
            get { return Properties.StunDurationInSeconds; }
        }

	    /// <summary>
	    /// Builds a new DamageOverTime from the card's level on each read.
	    /// </summary>
	    public DamageOverTime PoisonInfliction
	    {
		    get
		    {
				return new DamageOverTime(CardProperties.Trait.Poison,
										  Properties.GetPoisonDamageAtLevel(OriginalCard.Level),
										  Properties.PoisonTicks,
										  Properties.PoisonTickDurationInSeconds);
		    }
	    }

        /// <summary>
        /// Like the other Claim methods, this returns true once and false afterwards.
        /// </summary>
        public bool ClaimStrikeBack()
        {
            if (!HasStrikeBackLeft)
            {
                return false;
            }

            HasStrikeBackLeft = false;
            return true;
        }

        public bool ClaimShield()
        {
            if (!HasShieldLeft)
            {
                return false;
            }

            HasShieldLeft = false;
            return true;
        }

        public bool ClaimRevive()
        {
            if (!HasReviveLeft)
            {
                return false;
            }

            HasReviveLeft = false;
            return true;
        }

        public bool ClaimStun()
        {
            if (!HasStunLeft)
            {
                return false;
            }

            HasStunLeft = false;
            return true;
        }

        public bool ClaimPoison()
        {
            if (!HasPoisonLeft)
            {
                return false;
            }

            HasPoisonLeft = false;
            return true;
        }

        /// <summary>
        /// True only after ClaimEnergize, and only within EnergizeDurationInSeconds measured from
        /// deployment, not from the claim.
        /// </summary>
        public bool IsEnergizing()
        {
            if (!_energizeClaimed)
            {
                return false;
            }

            return SecondsSinceDeployment <= Properties.EnergizeDurationInSeconds;
        }

        public bool ClaimEnergize()
        {
            if (HasEnergizeLeft)
            {
                HasEnergizeLeft = false;
                _energizeClaimed = true;

                return true;
            }

            return false;
        }

        public bool ClaimDrain()
        {
            if (HasDrainLeft)
            {
                HasDrainLeft = false;
                return true;
            }

            return false;
        }

        public bool ClaimHeal(int healerIndex, int cardToBeHealedIndex)
        {
            // The sign is flipped for opponent cards so the same direction values work for both
            // sides. A player healer at 1 and a target at 2 give 1. The cast treats the offset as
            // a Direction value, and Remove returns false if that direction is absent or already
            // used.
            int distance = IsPlayerCard ? cardToBeHealedIndex - healerIndex : healerIndex - cardToBeHealedIndex;
            CardProperties.Direction healDirection = (CardProperties.Direction)distance;
            return _healDirectionsLeft.Remove(healDirection);
        }

        public bool ClaimAmbush()
        {
            if(!HasAmbushLeft)
            {
                return false;
            }

            HasAmbushLeft = false;
            return true;
        }

        public void InflictStun(float duration)
        {
			// Replaces any remaining stun rather than adding to it.
			_stunDurationLeft = duration;
        }

        /// <summary>
        /// While stunned, the card's clock does not advance, so cooldown, deployment and energize
        /// timing freeze. With 0.1 stun left and a delta of 0.3, the stun drops to -0.2 and the
        /// clock does not move that frame.
        /// </summary>
        public void UpdateTime(float deltaTime)
        {
            if (_stunDurationLeft > 0f)
            {
                _stunDurationLeft -= deltaTime;
            }
            else
            {
                CurrentTime += deltaTime;
            }
        }

        public void StartAttack(float atTime = float.NaN)
        {
            // The default NaN means the attack starts at the card's current time.
            if (float.IsNaN(atTime))
            {
                atTime = CurrentTime;
            }

            LastAttackTime = atTime;

            // Starting an attack ends any stun.
            _stunDurationLeft = 0f;
        }

        public bool CanAttackFromPosition(bool isPlayerCard, int position)
        {
            IList<CardProperties.Direction> attackDirections = OriginalCard.AttackDirections;

            foreach (CardProperties.Direction attackDirection in attackDirections)
            {
                // The table has slots 0 to 2. Player cards add the direction offset and opponent
                // cards subtract it. A player card at 0 with an offset of -1 reaches -1, which is
                // off the table.
                int index = (isPlayerCard)
                    ? position + (int)attackDirection
                    : position - (int)attackDirection;

                if (index >= 0 && index < 3)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// List.Remove drops only the first matching entry. Heal is removed only once every heal
        /// direction is used.
        /// </summary>
        public void RemoveClaimedPower(List<CardProperties.Trait> list)
        {
			if (!HasStrikeBackLeft)
            {
				list.Remove(CardProperties.Trait.StrikeBack);
            }

            if (!HasShieldLeft)
            {
				list.Remove(CardProperties.Trait.Shield);
            }

            if (!HasEnergizeLeft)
            {
				list.Remove(CardProperties.Trait.Energize);
            }

            if (!HasDrainLeft)
            {
				list.Remove(CardProperties.Trait.Drain);
            }

            if (HealDirectionsLeft.Count == 0)
            {
				list.Remove(CardProperties.Trait.Heal);
            }

            if (!HasReviveLeft)
            {
				list.Remove(CardProperties.Trait.Revive);
            }

            if (!HasAmbushLeft)
            {
				list.Remove(CardProperties.Trait.Ambush);
            }

            if (!HasStunLeft)
            {
				list.Remove(CardProperties.Trait.Stun);
            }

            if (!HasPoisonLeft)
            {
				list.Remove(CardProperties.Trait.Poison);
            }
        }
    }
}
