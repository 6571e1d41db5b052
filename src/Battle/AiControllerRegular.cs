/*
 * Decides when and where the AI opponent plays its cards. Battle notifications (start, energy
 * increase, card drawn, card played, card defeated) update two availability arrays and request a
 * play attempt. Each attempt runs after a random reaction delay measured in battle time, and at
 * most one attempt waits at a time. An attempt checks that the AI is enabled, that a table slot is
 * free and that a card is affordable. It then picks a hand and table pair through rules tried in a
 * fixed priority order, reserves the card's cost, and asks the battle controller to play it after
 * a random swipe delay, reopening the slots if that play fails. A signature card, once drawn and
 * if the chance roll succeeds, restricts play to that card alone.
 */
namespace TCG.Battle
{
    using System.Collections;
    using System.Collections.Generic;
    using TCG.Controller;
    using TCG.ExtensionMethods;
    using TCG.Model;
    using TCG.Properties;
    using TCG.Utilities;
    using UnityEngine;
    using Random = UnityEngine.Random;

    /// <summary>
    /// The AI functionality used in the playstyle "Regular" in place of a dumb AI.
    /// Plays cards chosen by a set of prioritized rules with a strong random component.
    /// This AI has a signature card - it has a specific percentage chance to play this
    /// card first when it is present in the opponent's deck.
    /// </summary>
    public class AiControllerRegular : AiControllerBase
    {
        /// <summary>
        /// Total cost of cards that have been chosen but not yet handed to the battle controller.
        /// IsHandCardPlayable subtracts it from the current energy, so one energy pool cannot fund
        /// two cards at once.
        /// </summary>
        private int _scheduledEnergyUsage;
        /// <summary>
        /// Whole-number part of the AI's energy at the last check. NotifyEnergyIncreased compares
        /// against it.
        /// </summary>
        private int _lastKnownEnergyLevel;
        /// <summary>
        /// Name of the territory's signature card. It is only set in checkpoint battles; otherwise
        /// it stays null and the signature rules never apply.
        /// </summary>
        private string _signatureCard;
        /// <summary>
        /// Set by a chance roll whenever the signature card is drawn. While it is true and that
        /// card is in the hand, only that card counts as playable.
        /// </summary>
        private bool _playSignatureCardOnly;
        /// <summary>
        /// The pending delayed play attempt, or null. A non-null value blocks new requests until
        /// the attempt runs.
        /// </summary>
        private IEnumerator _playCardsCoroutine;

        protected BattlePlayer _aiPlayer;
        protected BattlePlayer _humanPlayer;
        protected bool _isEnabled = true;
        /// <summary>
        /// Each flag marks a hand slot holding a card the AI may choose. The array stays empty
        /// until OnBattleWillStart sizes it to the hand.
        /// </summary>
        protected bool[] _handCardAvailable = new bool[0];
        /// <summary>
        /// Each flag marks a table slot the AI may play into. A slot stays false from the moment a
        /// card is chosen until that card is defeated.
        /// </summary>
        protected bool[] _tableSlotAvailable = new bool[0];

        public override void OnBattleWillStart()
        {
            base.OnBattleWillStart();
            // The AI always controls the controller's Opponent side and reads the Player side to
            // react to it.
            this._aiPlayer = this.battleController.Opponent;
            this._humanPlayer = this.battleController.Player;

            // If this is a checkpoint battle, take a quick look at the AI signature card
            // and see if it's in the opponent's cards.
            if (this.battleController is BattleControllerCheckpoint)
            {
                int territoryIndex = (this.battleController as BattleControllerCheckpoint).CheckPoint.TerritoryIndex;
                CampaignProperties campaignProperties = new CampaignProperties();
                this._signatureCard = campaignProperties.GetSignatureCardInTerritory(territoryIndex);
                if (string.IsNullOrEmpty(this._signatureCard))
                {
                    Debug.LogErrorFormat("Territory {0} didn't return a signature card.", territoryIndex);
                }
                else if (!this._aiPlayer.Stack.Contains(x => x.Name == this._signatureCard) &&
                     !this._aiPlayer.Hand.Contains(x => x != null && x.Name == this._signatureCard))
                {
                    Debug.LogErrorFormat("The AI at arena {0} of territory {1} doesn't have the signature card in its stack or in its hand. Stack: {2}, hand: {3}, signature card: {4}", (battleController as BattleControllerCheckpoint).CheckPoint.CheckpointIndex, territoryIndex, this.StackToString(this._aiPlayer.Stack), this.StackToString(this._aiPlayer.Hand), this._signatureCard);
                }
                else if (this._aiPlayer.Stack[0].Name != this._signatureCard &&
                    !this._aiPlayer.Hand.Contains(x => x != null && x.Name == this._signatureCard))
                {
                    Debug.LogErrorFormat("The AI doesn't have the signature card of territory {0} on top of its stack and it is not present in its hand.", territoryIndex);
                }
            }

            // All table slots start as free and every occupied hand slot starts as available.
            // Later notifications keep both arrays in step with the battle.
            this._tableSlotAvailable = new bool[this._aiPlayer.Table.Length];
            for (int i = 0; i < this._tableSlotAvailable.Length; i++)
            {
                this._tableSlotAvailable[i] = true;
            }
            this._handCardAvailable = new bool[this._aiPlayer.Hand.Length];
            for (int i = 0; i < this._handCardAvailable.Length; i++)
            {
                this._handCardAvailable[i] = (this._aiPlayer.Hand[i] != null);
            }
        }

        public AiControllerRegular()
        {
        }
        // Working memory

        /// <summary>
        /// Creates a random time in seconds between min and max which is to take until the ai can start planning a direction
        /// to start the swipe of the next card.
        /// </summary>
        private float ReactionTime
        {
            get
            {
                // A new random value is drawn on each read, so every play attempt waits a
                // different time.
                return Random.Range(this.Properties.MinReactionTime, this.Properties.MaxReactionTime);
            }
        }

        /// <summary>
        /// Creates a random time in seconds between min and max which is to take until the ai has fully scheduled the planned
        /// card to be fully placed on the table and initializes the planning of the next card.
        /// </summary>
        private float SwipeTime
        {
            get
            {
                // Read once per scheduled play. It is the battle-time delay between choosing a
                // card and asking the controller to play it.
                return Random.Range(this.Properties.MinSwipeTime, this.Properties.MaxSwipeTime);
            }
        }

        /// <summary>
        /// Helper property which allows easy access to the table usage state.
        /// </summary>
        protected int UsedTableSlots
        {
            get
            {
                // Counts the slots marked unavailable, including those reserved by a scheduled
                // play that has not reached the table yet.
                int usedSlots = 0;
                for (int i = 0, count = this._tableSlotAvailable.Length; i < count; i++)
                {
                    if (!this._tableSlotAvailable[i])
                    {
                        usedSlots++;
                    }
                }

                return usedSlots;
            }
        }

        protected override AIProperties CreateAiProperties()
        {
            // Gives this controller the regular AI's balance values, which supply the reaction
            // time, swipe time and signature chance ranges.
            return new AIPropertiesRegular();
        }

        /// <summary>
        /// Called when a battle did start. For the AI this will remember the current energy level
        /// and start playing cards.
        /// </summary>
        public override void OnBattleDidStart()
        {
            base.OnBattleDidStart();

            // Energy is floored. For example, 2.7 is stored as 2, so the next increase only
            // matters once it reaches 3.
            this._lastKnownEnergyLevel = Mathf.FloorToInt(this._aiPlayer.CurrentEnergy);
            this.PlayCardsDelayed();
        }

        /// <summary>
        /// Called when a battle ended. Currently this just stops all currently running AI coroutines for
        /// ease of debugging.
        /// </summary>
        public override void OnBattleDidEnd()
        {
            base.OnBattleDidEnd();

            StopAllCoroutines();
        }

        /// <summary>
        /// This registered notification will evaluate if the AI should restart its card playing decisions as
        /// more energy is available to which the AI could react.
        /// </summary>
        public override void NotifyEnergyIncreased()
        {
            // Reacts only when the whole-number part of energy changes. For example, going from
            // 2.3 to 2.9 triggers nothing, while going from 2.9 to 3.1 requests a play attempt.
            int lastPlayerEnergy = this._lastKnownEnergyLevel;
            this._lastKnownEnergyLevel = Mathf.FloorToInt(this._aiPlayer.CurrentEnergy);
            if (lastPlayerEnergy != this._lastKnownEnergyLevel)
            {
                this.PlayCardsDelayed();
            }
        }

        /// <summary>
        /// Called when a card is drawn from the stack and placed in a hand slot.
        /// Since we know which card exactly has been drawn we can simply react accordingly here.
        /// </summary>
        public override void NotifyCardDrawn(int handIndex)
        {
            // The newly drawn card becomes selectable right away. This is the only place, besides
            // setup and a failed play, that reopens a hand slot.
            this._handCardAvailable[handIndex] = true;

            // If the card is the signature card, this AI will maybe play the signature card
            // first in this battle - depending on Properties.SignatureCardPlayChance.
            // We play a random variable here to know if the signature card has to be played
            // in this battle.
            if (this._aiPlayer.Hand[handIndex].Name == this._signatureCard)
            {
                this._playSignatureCardOnly = (Random.value <= this.Properties.SignatureCardPlayChance);
            }
        }

        /// <summary>
        /// Called when the AI has played a card and it has reached its position on the table.
        /// This forces the AI to wait for a destroyed card before replacing it with a new card.
        /// </summary>
        public override void NotifyCardPlayed(int tableIndex)
        {
            // SchedulePlayCard has already marked this slot; this call keeps it closed until
            // NotifyOwnCardDefeated frees it.
            this._tableSlotAvailable[tableIndex] = false;
        }

        /// <summary>
        /// Called when a card of this AI has been defeated.
        /// If the AI wants to play more cards it will invoke the card check to see if a new card
        /// has to be played.
        /// </summary>
        public override void NotifyOwnCardDefeated(int tableIndex)
        {
            // Freeing the slot is the trigger for refilling it after a reaction delay.
            this._tableSlotAvailable[tableIndex] = true;
            this.PlayCardsDelayed();
        }

        /// <summary>
        /// Set if the card code for the AI should be executed or if the AI is done and should be
        /// waiting for the end to be reached.
        /// </summary>
        public override void SetEnabled(bool enabled)
        {
            bool previousEnabled = this._isEnabled;
            this._isEnabled = enabled;
            // Only a change from disabled to enabled plays at once, without the reaction delay.
            // Disabling does not cancel a pending attempt, but that attempt stops at the
            // WantsToPlayCards check.
            if (!previousEnabled && this._isEnabled)
            {
                this.PlayCards();
            }
        }

        /// <summary>
        /// Plays a card with the battle controller after a wait of ReactionTime.
        /// </summary>
        protected void PlayCardsDelayed()
        {
            // Extra requests are dropped while an attempt is pending, because the pending attempt
            // rereads energy and slots when it runs.
            if (this._playCardsCoroutine != null)
            {
                // Wait until its is over, so it refreshes
                return;
            }

            float delay = this.ReactionTime;
            // The enumerator is stored inside the StartCoroutine call so that the guard is set
            // before any other request can arrive.
            this.StartCoroutine(this._playCardsCoroutine = this.InvokeAfterBattleTime(() =>
            {
                this.PlayCardsInternal();
            }, delay));
        }

        /// <summary>
        /// Plays a card with the battle controller immediately if no other jobs are running.
        /// </summary>
        protected void PlayCards()
        {
            if (this._playCardsCoroutine != null)
            {
                // Wait until its is over, so it refreshes
                return;
            }

            PlayCardsInternal();
        }

        private void PlayCardsInternal()
        {
            // Clear indicator
            this._playCardsCoroutine = null;

            // If the energy decrease happened because this AI has played a card,
            // then we're not going to play another card
            if (this.WantsToPlayCards() && this.CanPlayCards())
            {
                // CanPlayCards has just confirmed at least one free slot and one playable card, so
                // both index lists in ChooseCardToPlay are non-empty. The rule helpers depend on
                // this when they pick random items or read index 0.
                Tuple<int, int> pair = this.ChooseCardToPlay();

                // Start playing the card and start a new card choice as soon as the energy for
                // the card has returned 
                this.SchedulePlayCard(pair.Value1, pair.Value2);

                // Start dealing new cards          
                this.PlayCardsDelayed();
            }
        }

        /// <summary>
        /// Check if the ai wants to play cards (isEnabled) which can be overwritten to implement more strict rules.
        /// </summary>
        protected virtual bool WantsToPlayCards()
        {
            return this._isEnabled;
        }

        /// <summary>
        /// Checks if there is at least one empty slot on the table and if there is a card which
        /// can be played from the hand according to the remaining energy. Overwrite this method to
        /// add further rules for card play.
        /// </summary>
        protected virtual bool CanPlayCards()
        {
            // Check if any table slot is available
            bool hasEmptySlots = false;
            // The OR runs in the loop's increment clause, so the loop stops at the first free
            // slot.
            for (int i = 0; i < this._tableSlotAvailable.Length && !hasEmptySlots; hasEmptySlots |= this._tableSlotAvailable[i], i++) {}

            if (!hasEmptySlots)
            {
                return false;
            }

            // Check if any card is available
            bool hasPlayableCards = false;
            // The same short-circuit scan as above, stopping at the first hand index that
            // IsHandCardPlayable accepts.
            for (int i = 0; i < this._handCardAvailable.Length && !hasPlayableCards; hasPlayableCards |= this.IsHandCardPlayable(i), i++) {}
            
            if (!hasPlayableCards)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Invokes an action after waiting for delaySeconds battle time which can be slowed down or dynamically changed.
        /// This is NOT the same time as a real time.
        /// </summary>
        private IEnumerator InvokeAfterBattleTime(System.Action action, float delaySecondsBattleTime)
        {
            if (action != null)
            {
                // The wait follows the controller's CurrentTime instead of real time, checked once
                // per frame. If battle time slows or pauses, the delay stretches with it. A null
                // action ends the coroutine at once.
                float endTime = this.battleController.CurrentTime + delaySecondsBattleTime;
                while (this.battleController.CurrentTime < endTime)
                {
                    yield return null;
                }

                action();
            }
        }

        /// <summary>
        /// Chooses the card randomly. This function may be overriden in subclasses of the opponent ai
        /// to change behavior, but keep the general randomness. Use the helper methods as much as possible.
        /// Also use this._aiPlayer to get the ai owner.
        /// </summary>
        /// <returns>
        /// Returns the tuple containing the hand index and the table index included in this like this: hand -> Value1, table -> Value2.
        /// </returns>
        protected virtual Tuple<int, int> ChooseCardToPlay()
        {
            // Compute the hand indices of all cards whose costs are lower than
            // the energy of the AI.
            List<int> availableHandIndices = new List<int>();
            // These index lists use the same checks as CanPlayCards, so they match what that
            // method has just confirmed.
            for (int i = 0; i < this._handCardAvailable.Length; i++)
            {
                if (this.IsHandCardPlayable(i))
                {
                    availableHandIndices.Add(i);
                }
            }

            // Compute the table indices of all free slots
            List<int> availableTableIndices = new List<int>();
            for (int i = 0; i < this._tableSlotAvailable.Length; i++)
            {
                if (this._tableSlotAvailable[i])
                {
                    availableTableIndices.Add(i);
                }
            }

            // The result is a pair of hand index (Value1) and table index (Value2).
            return this.ChooseCardWithRules(availableHandIndices, availableTableIndices);
        }

        private void SchedulePlayCard(int handIndex, int tableIndex)
        {
            // The cost is read now, while the card is still in the hand, and the closure releases
            // the same amount later.
            PlayerCard card = this._aiPlayer.Hand[handIndex];
            int cost = card.EnergyCost;

            // Mark card and slot as used
            this._handCardAvailable[handIndex] = false;
            this._tableSlotAvailable[tableIndex] = false;

            // Reserve the card costs to avoid the decision for multiple card plays while the cards are on
            // their move to the map.
            this._scheduledEnergyUsage += cost;

            float swipeTime = this.SwipeTime;
            // This coroutine is not stored in _playCardsCoroutine, so several scheduled plays can
            // be in flight at the same time.
            this.StartCoroutine(this.InvokeAfterBattleTime(() =>
            {
                // The reservation is released just before the controller is asked to play the
                // card, whatever the outcome.
                this._scheduledEnergyUsage -= cost;
                bool result = this.battleController.OpponentPlaysCard(handIndex, tableIndex);

                // On failure both flags reopen, so the card and slot can be chosen again. On
                // success the table slot stays closed through NotifyCardPlayed, and the hand slot
                // stays closed until NotifyCardDrawn.
                if (!result)
                {
                    // The card couldn't be played -> free the slots
                    this._tableSlotAvailable[tableIndex] = true;
                    this._handCardAvailable[handIndex] = true;
                }
            }, swipeTime));
        }

        // ---------------------

        /// <summary>
        /// Based on the given availableHandIndices and availableTableIndices, the AI chooses a card which should be played.
        /// The choice is made using a set of rules with clear priorities to get the best card for the moment.
        /// A rule is skipped if it can't be applied (e.g. an abundance of cards available and only one slot).
        /// The rules include (in this sequence):
        /// - Play card only if addressed by the temporary buffer (the AI card is needed to save another card)
        /// - If several cheap cards are drawn (and free slots) always play them first (this results in fast play)
        /// - If there are no rule violations (e.g. camera movement), distribute other cards wisely. This branch will first select the card
        ///   with the lowest deployment time and then try to find a table slot into which the card can be placed without violating any rule.
        /// - If no appropiate slot is available for the above card, change the card to another playable card.
        /// </summary>
        protected Tuple<int, int> ChooseCardWithRules(List<int> availableHandIndices, List<int> availableTableIndices)
        {
            // The rules are tried in priority order, and the first non-null pair wins.
            // PlayRandomCard is the final fallback and always returns a pair when both lists are
            // non-empty.
            Tuple<int, int> result = null;
            result = this.MakeBufferIfNeeded(availableHandIndices, availableTableIndices);
            if (result != null)
            {
                return result;
            }

            result = this.PlaySeveralCheapCards(availableHandIndices, availableTableIndices);
            if (result != null)
            {
                return result;
            }

            result = this.PlayLowestDeploymentTime(availableHandIndices, availableTableIndices);
            if (result != null)
            {
                return result;
            }

            result = this.PlayCardWithoutWastingTraits(availableHandIndices, availableTableIndices);
            if (result != null)
            {
                return result;
            }

            return this.PlayRandomCard(availableHandIndices, availableTableIndices);
        }

        /// <summary>
        /// If the human player wants to make a jump and there is a card which should be hit and save other cards, try to move the shield card to
        /// the right column and move other cards to the left and right column.
        /// </summary>
        /// <returns>Returns a tuple containing the hand index as Value1 and the table index as Value2 if the AI has to act according to this rule.
        /// Returns null if this rule doesn't matter to the current card play.</returns>
        private Tuple<int, int> MakeBufferIfNeeded(List<int> availableHandIndices, List<int> availableTableIndices)
        {
            // Check if one our our cards should be hit (meaning != null)
            List<int> cardSlotsToHit = new List<int>();
            // A slot counts as contested when it is free on the AI side but holds a card at the
            // same index on the human's table.
            foreach (int slotIndex in availableTableIndices)
            {                
                if (this._humanPlayer.Table[slotIndex] != null)
                {
                    cardSlotsToHit.Add(slotIndex);
                }
            }

            // If no card should be hit, this rule doesn't apply
            if (cardSlotsToHit.Count == 0)
            {
                return null;
            }

            // If the player wants to hit our card:
            // Possibility 1: Try to find a card with a low energy cost which can be played on the 
            // table index with a card that should be hit -> place it on the center and protect both neighbored cards.
            // Possibility 2: If 1 isn't possible, play any cheap card in any available slot (aka   
            // sacrificing a card).
            List<int> cheapestCardIndices = this.findMinItems(availableHandIndices, this._aiPlayer.Hand, card => card.EnergyCost, int.MaxValue);
            int handIndex = -1;
            int tableIndex = -1;
            // The contested slots are shuffled, so the first slot that fits a cheapest card is
            // chosen at random.
            cardSlotsToHit.Shuffle();
            for (int i = 0; i < cardSlotsToHit.Count; i++)
            {
                tableIndex = cardSlotsToHit[i];
                // This returns -1 when no cheapest card's attack and heal directions all stay on
                // the table from this slot.
                handIndex = this.ChooseHandCardForTableSlot(tableIndex, cheapestCardIndices);
                if (handIndex >= 0)
                {
                    break;
                }
            }

            // Could not find an order to get a safe old and a cheap card on the table -> just try to place any
            // cheap card on any slot.
            if (handIndex < 0)
            {
                // After the shuffle, cardSlotsToHit[0] is a random contested slot. Any cheapest
                // card is placed there, even one whose directions do not fit.
                tableIndex = cardSlotsToHit[0];
                handIndex = this.randomListItem(cheapestCardIndices);
            }

            return new Tuple<int, int>(handIndex, tableIndex);
        }

        /// <summary>
        /// If there are several cheap cards in the hand which could be played before the player can react with a camera movement (which may restrict the control's playability),
        /// play a cheap card immediately with the hope that the player won't be able to defeat it with a camera movement.
        /// </summary>
        /// <returns>Returns a tuple containing the hand index as Value1 and the table index as Value2 if the AI has to act according to this rule.
        /// Returns null if this rule doesn't matter to the current card play.</returns>
        private Tuple<int, int> PlaySeveralCheapCards(List<int> availableHandIndices, List<int> availableTableIndices)
        {
            // If there is just one slot, a camera movement isn't required
            if (availableTableIndices.Count <= 1)
            {
                // Playable cards are guaranteed here, so whenever two or more slots are free this
                // rule always returns a pair. The rules after it are only reached with a single
                // free slot.
                return null;
            }

            // Compute the cheapest cards (if, for example, no cheap card is available there simply are no cheapest card indices)
            // This acts like a logical AND - if there are no cheap cards, the result will still be -1.
            List<int> cheapestCardIndices = this.findMinItems(availableHandIndices, this._aiPlayer.Hand, card => card.EnergyCost, int.MaxValue);
            int handIndex = -1;
            int tableIndex = -1;
            // The shuffle gives equally cheap cards an equal chance. The first one that has a
            // fitting slot is used.
            cheapestCardIndices.Shuffle();
            for (int i = 0; i < cheapestCardIndices.Count; ++i)
            {
                handIndex = cheapestCardIndices[i];
                tableIndex = this.ChooseTableSlotForHandCard(handIndex, availableTableIndices);
                if (tableIndex >= 0)
                {
                    break;
                }
            }

            // If there isn't card card available (max value) or there is no such card which can be played on one of the available
            // table slots then simply choose a random free table slot and play any cheap card
            if (tableIndex < 0)
            {
                // Play any cheap card in any available slot - it doesn't matter which one
                handIndex = cheapestCardIndices[0];
                tableIndex = this.randomListItem(availableTableIndices);
            }

            return new Tuple<int, int>(handIndex, tableIndex);
        }

        /// <summary>
        /// If there is an abundance of cards to play and only one free table slot: this table slot has to be used for playing the cheapest card (if possible) or
        /// for playing the card with the lowest deployment time (if possible).
        /// </summary>
        /// <returns>Returns a tuple containing the hand index as Value1 and the table index as Value2 if the AI has to act according to this rule.
        /// Returns null if this rule doesn't matter to the current card play.</returns>
        private Tuple<int, int> PlayLowestDeploymentTime(List<int> availableHandIndices, List<int> availableTableIndices)
        {
            // If there are more available table slots, this rule doesn't apply
            if (availableTableIndices.Count != 1)
            {
                return null;
            }

            // Don't play if there is a single cheap card since another rule will prioritize to that card.
            int tableIndex = availableTableIndices[0];
            // Starts from a sentinel of -1; energy costs are compared with it on the assumption
            // that no real cost is -1.
            int prevEnergy = -1;
            int energy;
            bool skip = false;
            // Despite its name, skip set to true means the playable cards differ in cost, and then
            // the rule goes ahead. For example, costs [3, 3] return null, while [3, 5] continue.
            for (int i = 0; i < availableHandIndices.Count && !skip; ++i)
            {
                energy = this._aiPlayer.Hand[availableHandIndices[i]].EnergyCost;
                if (prevEnergy == -1)
                {
                    prevEnergy = energy;
                }
                else if (prevEnergy != energy)
                    skip = true;
            }

            if (!skip)
            {
                return null;
            }

            // Compute card with lowest deployment time and place it on the slot (or skip to other rule if this isn't possible)
            List<int> shortestDeploymentTimeCardIndices = this.findMinItems(availableHandIndices, this._aiPlayer.Hand, card => card.DeploymentDurationInSeconds, int.MaxValue);
            shortestDeploymentTimeCardIndices.Shuffle();
            int handIndex = this.ChooseHandCardForTableSlot(tableIndex, shortestDeploymentTimeCardIndices);            

            // If the table index couldn't be filled by the best deployment time card ->
            // take a card with an equal deployment time and place it somewhere else (this is guaranteed
            // by the selection rules since optimal playing would already have happened otherwise).
            if (handIndex < 0)
            {
                // If none of the quickest cards fits the single slot, a quickest card is still
                // placed in that same slot.
                handIndex = shortestDeploymentTimeCardIndices[0];
            }

            return new Tuple<int, int>(handIndex, tableIndex);
        }

        /// <summary>
        /// If there are free table slots, play a random card and try to place it in a column where most of the traits can be used:
        /// if a card has all of his traits available, don't use the other columns (e.g. a holy card on a cluttered table - it will be in the first slot in this case).
        /// </summary>
        /// <returns>Returns a tuple containing the hand index as Value1 and the table index as Value2 if the AI has to act according to this rule.
        /// Returns null if this rule doesn't matter to the current card play.</returns>
        private Tuple<int, int> PlayCardWithoutWastingTraits(List<int> availableHandIndices, List<int> availableTableIndices)
        {
            // Find all cards that have free spaces left over for their traits (+ track which slots are available for these cards)
            List<Tuple<int, List<int>>> cardsWithTableProperties = new List<Tuple<int, List<int>>>();
            foreach (int handIndex in availableHandIndices)
            {
                PlayerCard card = this._aiPlayer.Hand[handIndex];
                List<int> suitableSlots = new List<int>();
                foreach (int tableIndex in availableTableIndices)
                {
                    // A slot qualifies only if every attack and heal direction of the card lands
                    // on the table. For example, at slot 0 a direction whose integer value is 1
                    // gives a target of -1, so the slot is rejected.
                    bool allEffectsPossible = this.CanUseAllDirections(tableIndex, card.HealDirections) && this.CanUseAllDirections(tableIndex, card.AttackDirections);
                    if (allEffectsPossible)
                    {
                        suitableSlots.Add(tableIndex);
                    }
                }

                if (suitableSlots.Count > 0)
                {
                    cardsWithTableProperties.Add(new Tuple<int, List<int>>(handIndex, suitableSlots));
                }
            }

            // If there are no such cards, this rule can't be applied
            if (cardsWithTableProperties.Count == 0)
            {
                return null;
            }

            // Select any such card (random) and play it in a suitable slot (random)
            Tuple<int, List<int>> selectedCard = this.randomListItem(cardsWithTableProperties);
            int randomHandIndex = selectedCard.Value1;
            int randomTableIndex = this.randomListItem(selectedCard.Value2);
            return new Tuple<int, int>(randomHandIndex, randomTableIndex);
        }

        /// <summary>
        /// If all other rules weren't applicable - play a random card and place it on a free slot.
        /// </summary>
        /// <returns></returns>
        private Tuple<int, int> PlayRandomCard(List<int> availableHandIndices, List<int> availableTableIndices)
        {
            // This is the last resort: a random affordable card goes to a random free slot, with
            // no direction check.
            int randomHandIndex = this.randomListItem(availableHandIndices);
            int randomTableIndex = this.randomListItem(availableTableIndices);
            return new Tuple<int, int>(randomHandIndex, randomTableIndex);
        }

        /// <summary>
        /// Checks if the given hand index contains a playable card (the card is not null and the AI has enough energy)
        /// </summary>
        /// <param name="i">The hand index of the card.</param>
        /// <returns>Whether or not the card at the given hand index is playable.</returns>
        protected bool IsHandCardPlayable(int i)
        {
            // The signature restriction only holds while the roll flag is set and the signature
            // card is actually in the hand. Once that card has been played, the restriction lifts
            // by itself, even though the flag stays set.
            bool isSignatureCardOnTop = this._playSignatureCardOnly && !string.IsNullOrEmpty(this._signatureCard) && this._aiPlayer.Hand.Contains(x => x != null && x.Name == this._signatureCard);
            // The availability flag is checked first, so the card at index i is only read for a
            // slot known to hold one. Energy left after reservations must cover the cost; for
            // example, 5.5 energy with 2 reserved allows a cost of 3 but not 4.
            return this._handCardAvailable[i] &&
                   this._aiPlayer.CurrentEnergy - this._scheduledEnergyUsage >= this._aiPlayer.Hand[i].EnergyCost &&
                   (!isSignatureCardOnTop || this._aiPlayer.Hand[i].Name == this._signatureCard);
        }

        #region HelperFunctions

        /// <summary>
        /// Selects a random item from the given list. UnityEngine.Random in range 0 to list.Count-1 (inclusive)
        /// is used as random generator.
        /// </summary>
        /// <param name="list">The list to choose an item from randomly.</param>
        /// <returns>The randomly chosen item.</returns>
        protected T randomListItem<T>(IList<T> list)
        {
            // The integer Random.Range excludes its upper bound, so every index can be picked.
            // Callers must pass a non-empty list.
            return list[Random.Range(0, list.Count)];
        }

        /// <summary>
        /// Computes the indices stored in indices which point to the minimum of all items of type TItem. These items and
        /// the values of the single items are stored in items and computed locally using the valueOf function.
        /// </summary>
        /// <typeparam name="TItem">Any type from which a value should be retrieved by using valueOf.</typeparam>
        /// <typeparam name="TProp">Defines the max property of the items.</typeparam>
        /// <param name="indices">Indices of the items to compute the min on.</param>
        /// <param name="items">The items to access by the indices.</param>
        /// <param name="valueOf">Returns the property to compare for each item. The property has to support IComparable.</param>
        /// <param name="maxValue">Defines the maximum for the property type.</param>
        /// <returns>Indices of all items for which the property valueOf returns the minimum value.</returns>
        protected List<int> findMinItems<TItem, TProp>(IList<int> indices, IList<TItem> items, System.Func<TItem, TProp> valueOf, TProp maxValue) where TProp : System.IComparable
        {
            // Starting at maxValue, the first item whose value is below it replaces the running
            // minimum, and later ties are added to it. An item equal to maxValue would also count
            // as a tie.
            TProp curMin = maxValue;
            List<int> curCards = new List<int>();

            foreach (int index in indices)
            {
                TProp curTProp = valueOf(items[index]);
                int comp = curTProp.CompareTo(curMin);
                // A strictly smaller value starts a new list. For example, values 4, 2, 2 and 3 at
                // indices 0 to 3 return [1, 2], in the order of indices.
                if (comp < 0)
                {
                    curCards.Clear();
                    curCards.Add(index);
                    curMin = curTProp;
                }
                else if (comp == 0)
                {
                    curCards.Add(index);
                }
            }

            return curCards;
        }

        /// <summary>
        /// Returns true if the directions of a card can be used on a table slot, false if one of the traits can't be used.
        /// </summary>
        protected bool CanUseAllDirections(int tableIndex, IList<CardProperties.Direction> directions)
        {
            foreach (CardProperties.Direction dir in directions)
            {
                // The target slot is tableIndex minus the direction's integer value, and it must
                // lie in 0..2. This bound of 3 matches BattlePlayer's table size. An empty
                // direction list always passes.
                int destinationSlot = tableIndex - (int)dir;
                if (destinationSlot < 0 || destinationSlot >= 3)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Chooses a random table index (of all given indices) on which the card at the given handIndex could be placed.
        /// </summary>
        /// <param name="availableTableSlots">List of indices in the array Table.</param>
        /// <returns>A randomly-chosen table index on which the card at handIndex can be placed, -1 if there is no such slot.</returns>
        private int ChooseTableSlotForHandCard(int handIndex, IList<int> availableTableSlots)
        {
            PlayerCard card = this._aiPlayer.Hand[handIndex];
            // Collects every given slot where all of the card's attack and heal directions stay on
            // the table, then picks one at random. It returns -1 if no slot qualifies.
            List<int> suitableTableIndices = new List<int>(availableTableSlots.Count);
            for (int i = 0; i < availableTableSlots.Count; ++i)
            {
                int tableIndex = availableTableSlots[i];
                if (this.CanUseAllDirections(tableIndex, card.AttackDirections) && this.CanUseAllDirections(tableIndex, card.HealDirections))
                    suitableTableIndices.Add(tableIndex);
            }

            if (suitableTableIndices.Count == 0)
            {
                return -1;
            }
            return this.randomListItem(suitableTableIndices);
        }

        /// <summary>
        /// Chooses a random hand index whose card could be placed on the table at the given tableIndex (of all given indices).
        /// </summary>
        /// <param name="handCards">List of indices in the array Hand containing PlayerCard's.</param>
        /// <returns>A randomly-chosen hand index whose card can be placed on the table slot tableIndex, -1 if there is no such card.</returns>
        private int ChooseHandCardForTableSlot(int tableIndex, IList<int> handCards)
        {
            // Mirrors ChooseTableSlotForHandCard with the roles swapped: one fixed slot, many
            // candidate cards, and -1 if no card fits.
            List<int> suitableHandIndices = new List<int>(handCards.Count);
            for (int i = 0; i < handCards.Count; ++i)
            {
                int handIndex = handCards[i];
                PlayerCard card = this._aiPlayer.Hand[handIndex];
                if (this.CanUseAllDirections(tableIndex, card.AttackDirections) && this.CanUseAllDirections(tableIndex, card.HealDirections))
                    suitableHandIndices.Add(handIndex);
            }

            if (suitableHandIndices.Count == 0)
            {
                return -1;
            }
            return this.randomListItem(suitableHandIndices);
        }

        #endregion

        /// <summary>
        /// Returns a string representation for a list of player cards.
        /// </summary>
        /// <param name="cardList">A list of player cards.</param>
        /// <returns>A JSON array string containing all names of the cards. Top card first.</returns>
        private string StackToString(IEnumerable<PlayerCard> cardList)
        {
            string stackString = "[";
            bool isFirst = true;
            foreach (PlayerCard card in cardList)
            {
                // Empty hand slots are skipped, so the output only lists real cards.
                if (card == null)
                {
                    continue;
                }

                if (isFirst)
                {
                    isFirst = false;
                }
                else
                {
                    stackString += ", ";
                }
                // Each card is added through its own string conversion. The result only appears in
                // the error log of OnBattleWillStart.
                stackString += card;
            }

            stackString += "]";
            return stackString;
        }
    }
}
