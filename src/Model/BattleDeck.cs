/*
 * A battle deck held as a list of player cards, built from card names looked up in a collection,
 * with per-card stat averages and a swap that either replaces a card in place or appends while
 * fewer than eight cards are held.
 */
namespace TCG.Model {
	using System.Collections.Generic;

    using UnityEngine;

    /// <summary>
    /// A specific kind of deck whose cards have static state.
    /// </summary>
    public class BattleDeck : List<PlayerCard>
	{
        #region Constructors

        public BattleDeck(List<string> cardNames, List<PlayerCard> fromCollection)
			: base(CardNamesToDeck(cardNames, fromCollection))
		{
		}

		public BattleDeck(IList<PlayerCard> cards)
			: base(cards)
		{
		}

		public BattleDeck()
		{
		}

		#endregion Constructors

		#region Public methods

		/// <summary>
		/// Each name maps to the first collection card with that Name, keeping name order and
		/// repeats; a name with no match becomes a null entry.
		/// </summary>
		public static List<PlayerCard> CardNamesToDeck(List<string> cardNames, List<PlayerCard> fromCollection)
		{
			return cardNames.ConvertAll(
				input => fromCollection.Find(
					card => card.Name == input
				)
			);
		}

		public float AverageEnergyCost()
		{
			return this.Average(x => x.EnergyCost);
		}

		public float AverageDeployTime()
		{
			return this.Average(x => x.DeploymentDurationInSeconds);
		}

		public float AverageHealth()
		{
			return this.Average(x => x.Health);
		}

		public float AverageAttackTime()
		{
			return this.Average(x => x.AttackCooldownDurationInSeconds);
		}

		public float AverageDamage()
		{
			return this.Average(x => x.Attack);
		}

		public float AverageDamagePerSecond()
		{
			// Averages each card's own ratio rather than total attack over total cooldown: attacks
			// 10 and 20 with cooldowns 1 and 4 give 10 and 5, so the result is 7.5.
			return this.Average(x => x.Attack / x.AttackCooldownDurationInSeconds);
		}

		public List<string> ToCardNames()
		{
			return this.ConvertAll<string>(card => card.Name);
		}

		public void SwapCards(PlayerCard cardToPutIn, PlayerCard cardToSwitchOut)
		{
			if (cardToSwitchOut != null) {
				SwitchCards (cardToPutIn, cardToSwitchOut);
			} else if (this.Count < 8) {
				this.Add (cardToPutIn);	
			} else {
				Debug.LogErrorFormat ("Tried to add a card to a full deck! {0} / {1}", Count, 8);
			}

		}

		#endregion Public methods

		#region Private methods

		/// <summary>
		/// Sums the selected value and divides by Count; an empty deck gives 0/0, which is NaN in
		/// float arithmetic.
		/// </summary>
		private float Average(System.Func<PlayerCard, float> getValueFrom)
		{
			float total = 0f;
			foreach (PlayerCard card in this)
			{
				total += getValueFrom(card);
			}

			return total / Count;
		}

		private void SwitchCards(PlayerCard cardToPutIn, PlayerCard cardToSwitchOut)
		{
			if (!this.Contains (cardToSwitchOut)) {
				Debug.LogError ("Tried to swap a card that is not in the deck!");
				return;
			}

			// IndexOf finds the first equal card, so only that position is replaced and the deck's
			// order and size stay the same.
			this [this.IndexOf (cardToSwitchOut)] = cardToPutIn;
		}

		#endregion Private methods
	}
}
