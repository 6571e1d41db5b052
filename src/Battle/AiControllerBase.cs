/*
 * Base for a computer opponent bound to a serialized battle controller. It joins the battle
 * lifecycle events in Awake. At each battle's start it builds fresh AIProperties and listens for
 * card draws, card plays and card deaths until that battle ends. Subclasses supply
 * CreateAiProperties and fill in the empty hooks. Overrides of OnBattleWillStart or OnBattleDidEnd
 * must call the base so the per-battle subscriptions stay paired.
 */
using System.Collections.Generic;
using TCG.Controller;
using TCG.Properties;
using UnityEngine;

namespace TCG.Battle
{
    public abstract class AiControllerBase : MonoBehaviour
    {
        protected abstract AIProperties CreateAiProperties();

        public AIProperties Properties { get; protected set; }

        [SerializeField]
        protected BattleControllerBase battleController;

        void Awake()
        {
            // With no battle controller assigned, no events are joined and the AI receives no
            // battle notifications.
            if (!ReferenceEquals(battleController, null))
            {
                battleController.OnBattleWillStartEvent += OnBattleWillStart;
                battleController.OnBattleDidStartEvent += OnBattleDidStart;
                battleController.OnBattleDidEndEvent += OnBattleDidEnd;
            }
        }

        void OnDestroy()
        {
            if (!ReferenceEquals(battleController, null))
            {
                battleController.OnBattleWillStartEvent -= OnBattleWillStart;
                battleController.OnBattleDidStartEvent -= OnBattleDidStart;
                battleController.OnBattleDidEndEvent -= OnBattleDidEnd;
            }
        }

        public virtual void SetEnabled(bool enabled)
        {
            
        }

        public virtual void OnBattleWillStart()
        {
            Properties = CreateAiProperties();

            // Joined per battle and left in OnBattleDidEnd, so there is exactly one subscription
            // per battle as long as start and end alternate.
            battleController.OnCardsDiedEvent += OnCardsDied;

            battleController.OnOpponentDrewCardEvent += NotifyCardDrawn;
            battleController.OnOpponentCardPlayedEvent += NotifyCardPlayed;
        }

        public virtual void OnBattleDidStart()
        {

        }

        public virtual void OnBattleDidEnd()
        {
            battleController.OnCardsDiedEvent -= OnCardsDied;

            battleController.OnOpponentDrewCardEvent -= NotifyCardDrawn;
            battleController.OnOpponentCardPlayedEvent -= NotifyCardPlayed;
        }

        public virtual void NotifyCardDrawn(int handIndex)
        {
            
        }

        public virtual void NotifyCardPlayed(int tableIndex)
        {

        }

        public virtual void NotifyEnergyIncreased()
        {

        }

        public virtual void NotifyOwnCardDefeated(int tableIndex)
        {

        }

        void OnCardsDied(List<CardDiedEvent> cardsDied)
        {
            foreach (var cardDied in cardsDied)
            {
                // Only deaths of cards owned by the battle's Opponent are passed on, each with its
                // table index. For example, three deaths that include two Opponent cards produce
                // two NotifyOwnCardDefeated calls.
                if (ReferenceEquals(cardDied.Player, battleController.Opponent))
                {
                    NotifyOwnCardDefeated(cardDied.TableIndex);
                }
            }
        }
    }
}
