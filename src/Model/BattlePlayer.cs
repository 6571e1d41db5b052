/*
 * Holds one side's battle state: a draw stack, a fixed-size hand, a three-slot table, and clamped
 * health and energy. The static factories build an instance from the player's active deck, a
 * custom deck, checkpoint data, tutorial properties or a raw list. The checkpoint factory moves
 * the territory's signature card to index 0 of the deck so that it is drawn first. Every draw
 * takes Stack[0]. The sorted draw methods pass a candidate hand to SetHand, which orders it by
 * energy cost and reports moved and newly drawn cards through callbacks, so a view can redraw only
 * what changed. PlayCard checks energy through CanPlayCard, charges the cost (energy may go below
 * zero), places a BattleCard on the table and returns the played card to the bottom of the stack.
 */
namespace TCG.Model
{
    using System;
    using System.Collections.Generic;
    using TCG.ExtensionMethods;
    using TCG.Model;
    using TCG.Properties;
    using UnityEngine;

    public class BattlePlayer
    {
        private float _currentHealth;
        private float _currentEnergy;

        /// <summary>
        /// Constructor.
        /// </summary>
        private BattlePlayer(List<PlayerCard> battleDeck, float health, bool isPlayer)
        {
            // The list is copied, so removing drawn cards from Stack never shrinks the caller's
            // list. Index 0 is the top of the stack.
            this.Stack = new List<PlayerCard>(battleDeck);
            // The human player gets four hand slots and the opponent gets two. Every draw method
            // loops over Hand.Length, so this size fixes the largest possible hand.
            int handCardCount = isPlayer ? 4 : 2;
            this.Hand = new PlayerCard[handCardCount];
            // The table always has three slots. AiControllerRegular.CanUseAllDirections assumes
            // the same count of 3.
            this.Table = new BattleCard[3];
            // MaxHealth must be set before CurrentHealth, because the CurrentHealth setter clamps
            // to MaxHealth, which is still 0 at this point. In the reverse order every player
            // would start with 0 health.
            this.MaxHealth = health;
            this.CurrentHealth = health;
            // Non-positive health is only logged. The instance is still built, and IsDead is true
            // from the start.
            if (health <= 0)
            {
                Debug.LogErrorFormat("Invalid starting health {0} for BattlePlayer", health);
            }
            this.CurrentEnergy = 0;
            this.IsPlayer = isPlayer;
            this.CanDrawCards = true;
        }

        /// <summary>
        /// True for the player, false for an AI controlled opponent.
        /// </summary>
        public bool IsPlayer { get; private set; }

        /// <summary>
        /// The name of the opponent.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The current health of the player.
        /// </summary>
        public float CurrentHealth
        {
            get
            {
                return this._currentHealth;
            }
            set
            {
                // Clamps health to the range 0..MaxHealth. With MaxHealth 1000, setting 1200
                // stores 1000 and setting -50 stores 0.
                if (value < 0)
                {
                    value = 0;
                }
                else if (value > this.MaxHealth)
                {
                    value = this.MaxHealth;
                }
                this._currentHealth = value;
            }
        }

        /// <summary>
        /// The amount of energy the player is currently holding.
        /// </summary>
        public float CurrentEnergy
        {
            get
            {
                return this._currentEnergy;
            }
            set
            {
                // Energy only has an upper clamp. It can drop below zero, and PlayCard relies on
                // this when it lets a card be played before enough energy has built up.
                if (value > this.MaxEnergy)
                {
                    value = this.MaxEnergy;
                }
                this._currentEnergy = value;
            }
        }

        /// <summary>
        /// The player stack.
        /// </summary>
        public List<PlayerCard> Stack { get; private set; }

        /// <summary>
        /// Cards on the player's hand.
        /// </summary>
        public PlayerCard[] Hand { get; private set; }

        /// <summary>
        /// Cards on the player's table.
        /// </summary>
        public BattleCard[] Table { get; private set; }

        /// <summary>
        /// The maximum health the player can reach.
        /// </summary>
        public float MaxHealth { get; private set; }

        /// <summary>
        /// The maximum amount of energy the player can reach.
        /// </summary>
        public float MaxEnergy
        {
            get
            {
                // The energy cap is a fixed 10. CurrentEnergy can never be stored above it.
                return 10f;
            }
        }

        /// <summary>
        /// The amount of energy regained by the player each second.
        /// </summary>
        public float EnergyGainPerSecond { get; set; }

        /// <summary>
        /// If this number is greater than zero, we're allowed to play cards
        /// even before we have enough energy for them. The player will gain
        /// missing energy for this amount of time.
        /// </summary>
        public float PrePlayTimeInSeconds { get; set; }

        public bool IsDead
        {
            get
            {
                // Health is clamped at 0, so this is true exactly when health has reached 0.
                return this.CurrentHealth <= 0;
            }
        }

        /// <summary>
        /// Only DrawCardIfPossible and DrawCardIfPossibleUnsorted check this flag. DrawCards,
        /// DrawCard and the other unsorted draws ignore it.
        /// </summary>
        public bool CanDrawCards { get; set; }

        /// <summary>
        /// Creates a BattlePlayer representing the human player accessing the player's deck.
        /// </summary>
        public static BattlePlayer CreatePlayerBattlePlayer(Player player)
        {
            // The active battle deck is used after calling Shuffled() on it. Health comes from the
            // player's MaxHealth.
            BattlePlayer instance = new BattlePlayer(player.ActiveBattleDeck.Shuffled(), player.MaxHealth, true);
            return instance;
        }

        /// <summary>
        /// Creates a BattlePlayer representing the human player with a custom deck.
        /// </summary>
        public static BattlePlayer CreatePlayerBattlePlayer(Player player, BattleDeck battleDeck)
        {
            // The custom deck is used in its given order, without shuffling.
            return new BattlePlayer(battleDeck, player.MaxHealth, true);
        }

        /// <summary>
        /// Creates a BattlePlayer representing an opponent with a random deck.
        /// </summary>
        [Obsolete("Only use this for testing, debugging and prototyping")]
        public static BattlePlayer CreateRandomOpponent()
        {
            List<string> cardNames = CardProperties.AllCardNames;
            List<PlayerCard> battleDeck = new List<PlayerCard>();
            for (int i = 0; i < 8; i++) {
                // The integer Random.Range excludes its upper bound, so every index in cardNames
                // can be picked. Card levels fall in 1..9.
                PlayerCard card = new PlayerCard( cardNames[UnityEngine.Random.Range(0, cardNames.Count)]);
                card.SetLevel(UnityEngine.Random.Range(1, 10));
                battleDeck.Add(card);
            }
            // The float Random.Range includes both ends, so starting health falls between 1000 and
            // 5000.
            return new BattlePlayer(battleDeck, UnityEngine.Random.Range(1000f, 5000), false);
        }

        public static BattlePlayer CreateOpponentForCheckpoint(CheckpointData data)
        {
            // The opponent grows stronger with each win at this checkpoint. For example, a card
            // level-up amount of 2 with 3 wins gives +6 levels per card.
            int cardLevelUp = data.Properties.OpponentCardsLevelupAmount * data.TimesWon;
            int xpLevelUp = data.TimesWon * data.Properties.OpponentLevelupAmount;
            int opponentXPLevel = data.Properties.OpponentXPLevel + xpLevelUp;
            // Opponent health is looked up from the scaled XP level. For example, a base level of
            // 5, a level-up amount of 1 and 3 wins look up level 8.
            float maxHealth = new PlayerProperties().GetPlayerHealthAtLevel(opponentXPLevel);
            List<PlayerCard> battleDeck = PlayerCard.GetCardListFrom(data.Properties.OpponentCards, data.Properties.OpponentCardsLevels);
            PlayerCard.LevelupCards(battleDeck, cardLevelUp);
            // The shuffle must happen before the signature card is moved; otherwise the card would
            // not stay on top.
            battleDeck.Shuffle();

            // Find signature card
            CampaignProperties campaignProperties = new CampaignProperties();
            string signatureCard = campaignProperties.GetSignatureCardInTerritory(data.TerritoryIndex);
            // The first card whose name matches is used. If none matches, the error is logged and
            // the deck keeps its shuffled order.
            int signatureCardIndex = battleDeck.FindIndex(x => x.Name == signatureCard);
            if (signatureCardIndex < 0) 
            {
                Debug.LogErrorFormat("Checkpoint {0} in territory {1} doesn't have a signature card.", data.CheckpointIndex, data.TerritoryIndex);
            }
            else
            {
                // Place the signature card on top of the deck (the opponent is supposed to play it first)
                PlayerCard signatureCardInstance = battleDeck[signatureCardIndex];
                // The card is removed first and then inserted at index 0. The list length stays
                // the same, and every other card moves down by at most one place.
                battleDeck.RemoveAt(signatureCardIndex);
                battleDeck.Insert(0, signatureCardInstance);
            }
            BattlePlayer instance = new BattlePlayer(battleDeck, maxHealth, false);
            return instance;
        }

        public static BattlePlayer CreateTutorialPlayer(BattleTutorialProperties properties)
        {
            TutorialPlayerProperties playerProperties = properties.PlayerProperties;
            List<PlayerCard> battleDeck = PlayerCard.GetCardListFrom(playerProperties.Cards, playerProperties.CardsLevels);
            // Tutorial decks are not shuffled, so their cards are drawn exactly in the configured
            // order.
            return new BattlePlayer(battleDeck, playerProperties.Health, true);
        }

        public static BattlePlayer CreateTutorialOpponent(BattleTutorialProperties properties)
        {
            TutorialPlayerProperties opponentProperties = properties.OpponentProperties;
            List<PlayerCard> battleDeck = PlayerCard.GetCardListFrom(opponentProperties.Cards, opponentProperties.CardsLevels);
            return new BattlePlayer(battleDeck, opponentProperties.Health, false);
        }

        public static BattlePlayer CreateFromDeck(List<PlayerCard> battleDeck, float health, bool isPlayer)
        {
            // The list is passed on unchanged. Shuffling it, if wanted, is up to the caller.
            return new BattlePlayer(battleDeck, health, isPlayer);
        }

        /// <summary>
        /// Places player cards from the top of the stack into all empty slots on the player's hand
        /// and invokes the callback for each drawn card if it isn't null.
        /// </summary>
        /// <param name="drawnCallback">A method with signature Method(int toIndex, PlayerCard card) that is invoked after the card is drawn.</param>
        public void DrawCardsUnsorted(Action<int, PlayerCard> drawnCallback)
        {
            // Empty slots are filled from left to right without reordering. For example, hand [A,
            // null, null, B] with stack [C] ends as [A, C, null, B], and the callback fires once,
            // for slot 1.
            for (int toIndex = 0; toIndex < this.Hand.Length; toIndex++)
            {
                // Skip filled slot
                if (this.Hand[toIndex] != null)
                {
                    continue;
                }

                // Stop if we have no cards left
                if (this.Stack.Count == 0)
                {
                    break;
                }

                // Fill ALL empty hand slots
                this.Hand[toIndex] = this.Stack[0];
                this.Stack.RemoveAt(0);
                if (drawnCallback != null)
                {
                    drawnCallback(toIndex, this.Hand[toIndex]);
                }
            }
        }

        /// <summary>
        /// Fills all empty hand slots with the next cards from the player's stack from left to right.
        /// If the resulting hand is not the same as the current hand, the hand will be refreshed by calling the callbacks.
        /// Cards of the same type will not be moved to new indices because they are equal. Therefore they may appear to be in the same position
        /// even though sorting may have been applied.
        /// If the hand is sorted, the cards will be rearranged. This can mean the card visuals have to be updated completely.
        /// The callbacks make it possible to update only what is changed.
        /// </summary>
        /// <remarks>When invoked on an opponent player object (cards are invisible), the hand may be sorted invisibly without visible updates.</remarks>
        /// <param name="drawnCallback">A method with signature Method(int toIndex, PlayerCard card) that is invoked after a card is drawn.</param>
        /// <param name="movedCallback">A method with signature Method(int fromIndex, int toIndex, PlayerCard card) that is invoked after a card is moved.</param>
        public void DrawCards(Action<int, PlayerCard> drawnCallback = null, Action<int, int, PlayerCard> movedCallback = null)
        {
            // Generate new hand that fills all empty slots by adding cards from left to right
            List<PlayerCard> newHand = new List<PlayerCard>();
            // Builds a candidate hand in slot order, keeping existing cards and filling gaps from
            // the stack. Gaps that cannot be filled because the stack is empty are left out of the
            // list instead of being kept as null.
            for (int i = 0; i < this.Hand.Length; i++)
            {
                if (this.Hand[i] != null)
                {
                    // Add current card
                    newHand.Add(this.Hand[i]);
                }
                else if (this.Stack.Count > 0)
                {
                    // Stack isn't empty -> add next stack card
                    newHand.Add(this.Stack[0]);
                    this.Stack.RemoveAt(0);
                }
            }

            // SetHand sorts the candidate hand and compares it with the current Hand to decide
            // which callbacks to fire.
            this.SetHand(newHand, drawnCallback, movedCallback);
        }

        /// <summary>
        /// If drawing is allowed and a card can be drawn into the given slot, the card is drawn without sorting the hand.
        /// If the slot is filled or the stack is empty, nothing happens.
        /// </summary>
        /// <param name="toIndex">The index of the slot to draw the card to.</param>
        /// <param name="drawnCallback">A method with signature Method(int toIndex, PlayerCard card) that is invoked after a card is drawn.</param>
        public void DrawCardIfPossibleUnsorted(int toIndex, Action<int, PlayerCard> drawnCallback = null)
        {
            // Unlike DrawCardUnsorted, this draw does nothing while CanDrawCards is false.
            if (!this.CanDrawCards)
            {
                return;
            }

            // Skip the drawing if the slot is filled or the stack is empty
            if (this.Hand[toIndex] != null || this.Stack.Count == 0)
            {
                return;
            }

            // Draw the card and invoke callback
            this.Hand[toIndex] = this.Stack[0];
            this.Stack.RemoveAt(0);
            if (drawnCallback != null)
            {
                drawnCallback(toIndex, this.Hand[toIndex]);
            }
        }

        /// <summary>
        /// If a card can be drawn into the given slot, the card is drawn.
        /// If the slot is filled or the stack is empty, nothing happens.
        /// If the drawing is successful, the hand may be sorted. This may result in a redrawing of the complete hand.
        /// See <seealso cref="DrawCardIfPossibleUnsorted(int, Action{int, PlayerCard})"/> to set the slot without sorting the hand.
        /// </summary>
        /// <param name="toIndex">The index of the slot to draw the card to.</param>
        /// <param name="drawnCallback">A method with signature Method(int toIndex, PlayerCard card) that is invoked after a card is drawn.</param>
        /// <param name="movedCallback">A method with signature Method(int fromIndex, int toIndex, PlayerCard card) that is invoked after a card is moved.</param>
        public void DrawCardIfPossible(int toIndex, Action<int, PlayerCard> drawnCallback = null, Action<int, int, PlayerCard> movedCallback = null)
        {
            if (!this.CanDrawCards)
            {
                return;
            }

            // Generate new hand
            List<PlayerCard> newHand = new List<PlayerCard>(this.Hand);
            
            // Skip the redrawing if drawing is failed
            if (newHand[toIndex] != null || this.Stack.Count == 0)
            {
                return;
            }

            // Draw the card and update the callbacks
            newHand[toIndex] = this.Stack[0];
            this.Stack.RemoveAt(0);
            // SetHand also sorts, so the drawn card can end up in a slot other than toIndex.
            this.SetHand(newHand, drawnCallback, movedCallback);
        }

        /// <summary>
        /// If a card can be drawn into the given slot, the card is drawn.
        /// If the slot is filled or the stack is empty, nothing happens.
        /// A successful drawing sorts the hand, which may cause a redrawing of all cards (by invoking the relevant callbacks).
        /// To only update the cards that really were changed simply provide methods.
        /// </summary>
        /// <param name="toIndex">The index of the slot to draw the card to.</param>
        /// <param name="drawnCallback">A method with signature Method(int toIndex, PlayerCard card) that is invoked after a card is drawn.</param>
        /// <param name="movedCallback">A method with signature Method(int fromIndex, int toIndex, PlayerCard card) that is invoked after a card is moved.</param>
        public void DrawCard(int toIndex, Action<int, PlayerCard> drawnCallback = null, Action<int, int, PlayerCard> movedCallback = null)
        {
            // Generate new hand
            List<PlayerCard> newHand = new List<PlayerCard>(this.Hand);
            
            // Skip the redrawing if drawing is failed
            if (newHand[toIndex] != null || this.Stack.Count == 0)
            {
                return;
            }

            // Draw the card and update the callbacks
            newHand[toIndex] = this.Stack[0];
            this.Stack.RemoveAt(0);
            this.SetHand(newHand, drawnCallback, movedCallback);
        }

        /// <summary>
        /// If a card can be drawn into the given slot, the card is drawn.
        /// If the slot is filled or the stack is empty, nothing happens.
        /// Since this version of the method won't sort the hand, no additional callbacks are required.
        /// You simply have to update the given slots.
        /// See the overload (<see cref="DrawCard(int, Action{int, PlayerCard}, Action{int, int, PlayerCard})"/>) to use a version
        /// depending on a potential sorted hand.
        /// </summary>
        /// <param name="toIndex">The index of the slot to draw the card to.</param>
        /// <param name="drawnCallback">A method with signature Method(int toIndex, PlayerCard card) that is invoked after a card is drawn.</param>
        public void DrawCardUnsorted(int toIndex, Action<int, PlayerCard> drawnCallback = null)
        {
            // Skip the redrawing if drawing is failed
            if (this.Hand[toIndex] != null || this.Stack.Count == 0)
            {
                return;
            }

            // Draw the card and invoke callback
            this.Hand[toIndex] = this.Stack[0];
            this.Stack.RemoveAt(0);
            if (drawnCallback != null)
            {
                drawnCallback(toIndex, this.Hand[toIndex]);
            }
        }

        /// <summary>
        /// Try to play the selected card from the hand to the /table.
        /// Also extends the deploy time if necessary to sufficiently recover the required energy.
        /// The player is temporarily allowed to have negative energy (if necessary to play the card).
        /// </summary>
        /// <param name="handIndex">The index of the hand slot in which the selected card lies.</param>
        /// <param name="tableIndex">The index of the table slot in which the card should be placed.</param>
        /// <param name="atTime">The map date on which the card has been plaaced on the table.</param>
        /// <returns>Weather or not the card was successfully played.</returns>
        public bool PlayCard(int handIndex, int tableIndex, float atTime)
        {
            // Validate input
            PlayerCard card = this.Hand[handIndex];
            // An empty hand slot is rejected with an error log, and nothing changes.
            if (card == null)
            {
                Debug.LogError("Error moving card from hand to table: Invalid move!");
                return false;
            }

            // With prePlay set, the energy check also counts energy that will be regained during
            // PrePlayTimeInSeconds, so the cost may exceed CurrentEnergy.
            if (!this.CanPlayCard(card, true))
            {
                return false;
            }
            
            // Play the card
            float energyNeeded = card.EnergyCost - this.CurrentEnergy;
            this.CurrentEnergy -= card.EnergyCost;
            BattleCard battleCard = this.PutCardOnTable(card, tableIndex);
            if (energyNeeded > 0)
            {
                // With a positive gain rate, CanPlayCard has already limited the shortfall to at
                // most EnergyGainPerSecond * PrePlayTimeInSeconds. The extra time therefore never
                // exceeds PrePlayTimeInSeconds.
                float extraTime = energyNeeded / this.EnergyGainPerSecond;
                battleCard.AdditionalDeploymentTime += extraTime;
            }

            // Remove played card from hand
            this.Hand[handIndex] = null;
            this.Stack.Add(card);
            return true;
        }



        /// <summary>
        /// Moves the card to the table at the given index. No other values are modified.
        /// </summary>
        /// <param name="originalCard">The card that should be moved to the table.</param>
        /// <param name="tableIndex">The index of the table slot in which the card should be placed.</param>
        /// <returns>The card instance that was placed on the table.</returns>
        public BattleCard PutCardOnTable(PlayerCard originalCard, int tableIndex)
        {
            // The slot's current contents are not checked; any BattleCard already in it is
            // replaced. The new BattleCard records the owning side and the slot index.
            this.Table[tableIndex] = new BattleCard(originalCard, this.IsPlayer, tableIndex);
            return this.Table[tableIndex];
        }

        /// <summary>
        /// Removes the card from the table at the given index. No other values are modified.
        /// </summary>
        /// <param name="tableIndex">The index of the table slot in which the card to kill lies.</param>
        /// <returns>Weather or not the card was successfully killed.</returns>
        public bool KillCard(int tableIndex)
        {
            // Validate input
            if (this.Table[tableIndex] == null)
            {
                // Removing from an empty slot is logged and reported as false. The table stays
                // unchanged.
                Debug.LogError("Error killing table card: Invalid move!");
                return false;
            }

            this.Table[tableIndex] = null;
            return true;
        }

        /// <summary>
        /// Indicates whether or not the player has enough energy to move the card from the hand to a table slot.
        /// The info isn't stored with the card. The same card may be playable at one point, but might not be
        /// at another.
        /// </summary>
        /// <param name="energyRequired">The amount of energy required to play the card.</param>
        /// <param name="prePlay">Specifies whether or not to check if the player has enough energy, or if the player
        /// will have enough with some energy regaining. If so, see PrePlayTimeInSeconds for how much energy will regain.</param>
        public bool CanPlayCard(PlayerCard card, bool prePlay = false)
        {
            // For example, with 2 energy, a gain of 1 per second and a pre-play time of 1.5
            // seconds, 3.5 energy is counted: a cost-3 card passes and a cost-4 card does not.
            // Only energy is checked here, not hand or table slots.
            float availableEnergy = prePlay ? this.CurrentEnergy + this.EnergyGainPerSecond * this.PrePlayTimeInSeconds : this.CurrentEnergy;
            if (card.EnergyCost > availableEnergy)
            {
                return false;
            }

            return true;
        }

        private void SetHand(List<PlayerCard> hand, Action<int, PlayerCard> drawnCallback = null, Action<int, int, PlayerCard> movedCallback = null)
        {
            // Sorting the opponent's hidden hand works, but it only logs a warning; the caller is
            // expected to use an Unsorted draw instead.
            if (!this.IsPlayer)
            {
                Debug.LogWarning("Sorting invisible hand cards, consider using one of the Unsorted methods to draw cards instead");
            }

            // Sort the list from left to right by energy and preserve equally costing cards
            List<PlayerCard> originalNewHand = new List<PlayerCard>(hand);
            // Nulls sort to the end, and cards are ordered by ascending energy cost. For example,
            // [A(5), B(3), C(5)] becomes [B(3), A(5), C(5)].
            hand.Sort((lhs, rhs) =>
            {
                if (lhs == null)
                {
                    return 1;
                }
                if (rhs == null)
                {
                    return -1;
                }
                if (lhs.EnergyCost == rhs.EnergyCost)
                {
                    return originalNewHand.IndexOf(lhs) - originalNewHand.IndexOf(rhs);
                }
                else
                {
                    return lhs.EnergyCost.CompareTo(rhs.EnergyCost);
                }
            });

            // The hand is captured before it is overwritten. The loops below use this copy to tell
            // moved cards from newly drawn ones.
            List<PlayerCard> originalHand = new List<PlayerCard>(this.Hand);

            // Refresh the hand and invoke the callbacks
            for (int i = 0; i < this.Hand.Length; i++)
            {
                this.Hand[i] = i < hand.Count ? hand[i] : null;
            }

            // Moves are reported first: a card found in the old hand at a different index triggers
            // movedCallback(oldIndex, newIndex, card).
            for (int i = 0; i < hand.Count; i++)
            {
                int originalIndex = originalHand.IndexOf(hand[i]);
                if (originalIndex >= 0 &&
                    originalIndex != i &&
                    movedCallback != null)
                {
                    movedCallback(originalIndex, i, hand[i]);
                }
            }

            // Cards not found in the old hand are new and are reported at their sorted index. For
            // example, hand [A(3), null] with top card D(1) sorts to [D, A]: first A is reported
            // as moved from 0 to 1, then D as drawn at 0.
            for(int i = 0; i < hand.Count; i++)
            {
                int originalIndex = originalHand.IndexOf(hand[i]);
                if (originalIndex < 0 &&
                    drawnCallback != null)
                {
                    drawnCallback(i, hand[i]);
                }
            }
        }
    }
}
