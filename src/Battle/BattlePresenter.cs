/*
 * Drives the on-screen side of one battle: the battle controller calls the public methods with a
 * side (player or opponent) and a slot index, and each call is routed to the matching slot's card
 * presenter, health bar, energy bar or attack effect. Traffic also runs the other way. Card
 * presenters raise animation-finished events that are turned back into slot indices, and hand-card
 * drops become PlayerPlaysCard calls on the controller. Start must run before any card animation
 * so the slot events are hooked up. SetBattleController must come before every method that reads
 * _battleController, which includes the initializers, the timer and the end-of-battle routines.
 * Card textures are cached by sprite identifier, loaded once per stack and read back whenever a
 * card is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IXBERO.AlertSystem;
using IXBERO.Localization;
using TCG.Audio;
using TCG.Battle.Card;
using TCG.Controller;
using TCG.Effects;
using TCG.EndOfBattle;
using TCG.Model;
using TCG.Properties;
using TCG.SceneLoading;
using TCG.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TCG.Battle
{
    /// <summary>
    /// Keeps the scene-wired slot arrays in the same order as the indices the battle controller
    /// uses, so index i always means the same hand or table position on both sides.
    /// </summary>
    public class BattlePresenter : MonoBehaviour
    {
        /// <summary>
        /// The int is the position of the presenter in handCardSlots, found by reference in
        /// FireHandCardDrawAnimationFinishedEvent.
        /// </summary>
        public delegate void HandCardDrawAnimationFinishedEventHandler(HandCardPresenter presenter, int index);
    
        /// <summary>
        /// The int is the presenter's position in opponentTableCardSlots.
        /// </summary>
        public delegate void OpponentPlayAnimationFinishedEventHandler(BattleCardPresenter presenter, int index);
    
        /// <summary>
        /// The int is the presenter's position in playerTableCardSlots.
        /// </summary>
        public delegate void PlayerPlayAnimationFinishedEventHandler(BattleCardPresenter presenter, int index);
    
        /// <summary>
        /// Shader property on the cloned background material; Start sets it to 1 and
        /// ShowBattleResult drops it to 0 on a defeat.
        /// </summary>
        private const string BackgroundMaterialProgressName = "_Progress";
            
        private const int CountDownSeconds = 5;
            
        /// <summary>
        /// Hashed once so CoEndBattleAfterTimeOut can compare it each frame against the animator's
        /// current shortNameHash.
        /// </summary>
        private static readonly int DoneStateNameHash = Animator.StringToHash("Done");
    
    
        [SerializeField] 
        private Camera battleCamera;
        [SerializeField] 
        private PhysicsRaycaster physicsRaycaster;
            
        [SerializeField] 
        private BattleCardSlot[] playerTableCardSlots;
        [SerializeField] 
        private BattleCardSlot[] opponentTableCardSlots;
        [SerializeField] 
        private HandCardSlot[] handCardSlots;
    
        [SerializeField] 
        private StackPresenter stackPresenter;
    
        [SerializeField] 
        private SegmentedEnergyBarPresenter playerEnergy;
    
        [SerializeField] 
        private SegmentedEnergyBarPresenter opponentEnergy;
        
        [SerializeField] 
        private TextMeshProUGUI timing;
        
        [SerializeField] 
        private GameObject timesUp;
        
        [Space(8)]
        [SerializeField] 
        private HealthBarPresenter playerHealth;
        
        [SerializeField] 
        private Vector3[] playerDamagePositions;
        
        [SerializeField] 
        private HealthVignet playerHealthVignet;
        
        [SerializeField] 
        private HealthBarPresenter opponentHealth;
        
        [SerializeField] 
        private Vector3[] opponentDamagePositions;
        
        [Space(8)]
        [SerializeField] 
        private GameObject uiRoot;
        [SerializeField] 
        private GameObject battleRoot;
    
        [Header("Background")] 
        [SerializeField] 
        private Image background;
        [SerializeField] 
        private Color victoryBackgroundColor;
        [SerializeField] 
        private Color defeatBackgroundColor;
        /// <summary>
        /// Chosen by SetBackgroundIndex or SetRandomBackgroundIndex; index 0 is the first entry.
        /// </summary>
        [SerializeField] 
        private SpriteArray territoryBackgrounds;
    
        [Space(8)]
        [SerializeField] 
        private SpeedButton speedButton;
        [SerializeField] 
        private PauseButton pauseButton;
    
        [SerializeField] 
        private BattleStartTimerPresenter startTimer;
        
        [Header("Swoosh effects")]
        [SerializeField] 
        private GameObject attackEffectPrefab;
        
        [SerializeField] 
        private Color attackSwooshColor;
        
        [SerializeField] 
        private Color rampageSwooshColor;
        
        [SerializeField] 
        private Color strikeBackSwooshColor;
        
        [SerializeField] 
        private Color poisonSwooshColor;
    
        /// <summary>
        /// Null until SetBattleController is called.
        /// </summary>
        private BattleControllerBase _battleController;
        /// <summary>
        /// Read once from the controller in SetBattleController and used only in ShowBattleResult.
        /// </summary>
        private EndOfBattlePresenter _endOfBattlePresenter;
    
        /// <summary>
        /// Keyed by SpriteIdentifier and filled only by LoadLargeTextures. GetLargeTexture only
        /// reads it, so a card whose stack was never loaded shows with a null texture.
        /// </summary>
        private readonly Dictionary<string, Texture> _cardTextures = new Dictionary<string, Texture>();
    
        public event HandCardDrawAnimationFinishedEventHandler HandCardDrawAnimationFinishedEvent;
    
        /// <summary>
        /// Finds the hand slot that owns the presenter by reference and raises the event with that
        /// slot's index. Only the first match fires. Nothing fires when there are no subscribers or
        /// when the presenter is in no slot.
        /// </summary>
        public void FireHandCardDrawAnimationFinishedEvent(HandCardPresenter presenter)
        {
            if (HandCardDrawAnimationFinishedEvent != null)
            {
                for (int i = 0; i < handCardSlots.Length; i++)
                {
                    if (handCardSlots[i].Card == presenter)
                    {
                        HandCardDrawAnimationFinishedEvent(presenter, i);
                        break;
                    }
                }
            }
        }
    
        public event OpponentPlayAnimationFinishedEventHandler OpponentPlayAnimationFinishedEvent;
    
        /// <summary>
        /// Same reference search as the hand version, but over opponentTableCardSlots, so
        /// subscribers get the opponent table index.
        /// </summary>
        public void FireOpponentPlayAnimationFinishedEvent(BattleCardPresenter presenter)
        {
            if (OpponentPlayAnimationFinishedEvent != null)
            {
                for (int i = 0; i < opponentTableCardSlots.Length; i++)
                {
                    if (opponentTableCardSlots[i].Card == presenter)
                    {
                        OpponentPlayAnimationFinishedEvent(presenter, i);
                        break;
                    }
                }
            }
        }
    
        public event PlayerPlayAnimationFinishedEventHandler PlayerPlayAnimationFinishedEvent;
    
        /// <summary>
        /// Same reference search over playerTableCardSlots, reporting the player table index.
        /// </summary>
        public void FirePlayerPlayAnimationFinishedEvent(BattleCardPresenter presenter)
        {
            if (PlayerPlayAnimationFinishedEvent != null)
            {
                for (int i = 0; i < playerTableCardSlots.Length; i++)
                {
                    if (playerTableCardSlots[i].Card == presenter)
                    {
                        PlayerPlayAnimationFinishedEvent(presenter, i);
                        break;
                    }
                }
            }
        }
    
        public Camera BattleCamera
        {
            get { return battleCamera; }
        }
    
        /// <summary>
        /// Forces a known visibility state whatever the scene was saved with: the battle view is
        /// shown and the times-up banner is hidden until a timeout.
        /// </summary>
        public void Awake()
        {
            uiRoot.SetActive(true);
            battleRoot.SetActive(true);
            playerHealthVignet.gameObject.SetActive(true);
            timesUp.SetActive(false);
        }
    
        public void Start()
        {
            //The material is sometimes shared, clone the material so we can adjust it's values without affecting others.
            background.material = new Material(background.material);
            // Starts the background fully on; only a defeat in ShowBattleResult lowers it.
            background.material.SetFloat(BackgroundMaterialProgressName, 1.0f);
    
            // Opponent table cards get the opponent look and report finished play animations
            // through FireOpponentPlayAnimationFinishedEvent.
            for (int i = 0; i < opponentTableCardSlots.Length; i++)
            {
                BattleCardSlot battleCardSlot = opponentTableCardSlots[i];
                battleCardSlot.Card.LookLikeOpponentCard();
                battleCardSlot.Card.PlayAnimationFinishedEvent += FireOpponentPlayAnimationFinishedEvent;
            }
    
            for (int i = 0; i < playerTableCardSlots.Length; i++)
            {
                BattleCardSlot battleCardSlot = playerTableCardSlots[i];
                battleCardSlot.Card.PlayAnimationFinishedEvent += FirePlayerPlayAnimationFinishedEvent;
            }
    
            // Hand cards only report draw animations, since their play goes through the drop
            // callback set in PlayerTakesCard and PlayerMovesHandCard.
            for (int i = 0; i < handCardSlots.Length; i++)
            {
                handCardSlots[i].Card.DrawAnimationFinishedEvent += FireHandCardDrawAnimationFinishedEvent;
            }
        }
    
        /// <summary>
        /// Editor-only helper that marks the raw damage positions: green for the player and red for
        /// the opponent.
        /// </summary>
        protected void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.green;
            for (int i = 0; i < playerDamagePositions.Length; i++)
            {
                Gizmos.DrawSphere(playerDamagePositions[i], 0.05f);
            }
    
            Gizmos.color = Color.red;
            for (int i = 0; i < opponentDamagePositions.Length; i++)
            {
                Gizmos.DrawSphere(opponentDamagePositions[i], 0.05f);
            }
        }
    
        /// <summary>
        /// Mirrors the subscriptions made in Start, so card presenters that outlive this object no
        /// longer call back into it.
        /// </summary>
        protected void OnDestroy()
        {
            for (int i = 0; i < handCardSlots.Length; i++)
            {
                handCardSlots[i].Card.DrawAnimationFinishedEvent -= FireHandCardDrawAnimationFinishedEvent;
            }
    
            for (int i = 0; i < opponentTableCardSlots.Length; i++)
            {
                BattleCardSlot battleCardSlot = opponentTableCardSlots[i];
                battleCardSlot.Card.PlayAnimationFinishedEvent -= FireOpponentPlayAnimationFinishedEvent;
            }
    
            for (int i = 0; i < playerTableCardSlots.Length; i++)
            {
                BattleCardSlot battleCardSlot = playerTableCardSlots[i];
                battleCardSlot.Card.PlayAnimationFinishedEvent -= FirePlayerPlayAnimationFinishedEvent;
            }
        }
    
        /// <summary>
        /// Must be called before InitializePlayer, InitializeOpponent, StartTimer and the other
        /// methods that dereference _battleController.
        /// </summary>
        public void SetBattleController(BattleControllerBase controller)
        {
            _battleController = controller;
            _endOfBattlePresenter = _battleController.EndOfBattlePresenter;
            
            //Give the buttons access to the Battle Controller
            pauseButton.SetBattleController(_battleController);
            speedButton.SetBattleController(_battleController);
    
            // Table card presenters get both this presenter and the controller here. Hand cards
            // are set up separately in InitializePlayer.
            for (int i = 0; i < opponentTableCardSlots.Length; i++)
            {
                opponentTableCardSlots[i].Card.Init(this, _battleController);
            }
    
            for (int i = 0; i < playerTableCardSlots.Length; i++)
            {
                playerTableCardSlots[i].Card.Init(this, _battleController);
            }
        }
    
        public void StartTimer()
        {
            startTimer.StartTimer(_battleController);
        }
    
        /// <summary>
        /// An out-of-range index logs an error and leaves the current sprite in place. For example,
        /// with 3 backgrounds, index 3 or -1 is rejected.
        /// </summary>
        public void SetBackgroundIndex(int index)
        {
            if (index < 0 || index >= territoryBackgrounds.Length)
            {
                Debug.LogErrorFormat("The supplied index '{0}' doesn't fit within the array of backgrounds (length {1}).", index, territoryBackgrounds.Length);
                return;
            }
    
            background.sprite = territoryBackgrounds[index];
        }
    
        public void SetRandomBackgroundIndex()
        {
            // The integer overload of Random.Range excludes the maximum, so the result is 0 to
            // Length-1. With an empty array it returns 0, which SetBackgroundIndex then rejects
            // with an error.
            int i = UnityEngine.Random.Range(0, territoryBackgrounds.Length);
            SetBackgroundIndex(i);
        }
    
        public void InitializePlayer()
        {
            playerHealth.Initialize(_battleController.Player);
            playerEnergy.Initialize(_battleController.Player);
    
            for (int i = 0; i < handCardSlots.Length; i++)
            {
                handCardSlots[i].Card.Initialize(_battleController.Player, this);
            }
    
            // Textures must be cached before the stack entries below are built, because
            // GetLargeTexture only reads from the cache.
            LoadLargeTextures(_battleController.Player.Stack);
    
            // Stack entries keep the order of Player.Stack, each paired with its cached front
            // texture.
            StackPresenter.StackEntry[] entries = new StackPresenter.StackEntry[_battleController.Player.Stack.Count];
            for (int i = 0; i < entries.Length; i++)
            {
                PlayerCard card = _battleController.Player.Stack[i];
                entries[i] = new StackPresenter.StackEntry
                {
                    card = card,
                    frontTexture = GetLargeTexture(card)
                };
            }
            stackPresenter.SetData(entries);
        }
    
        /// <summary>
        /// The opponent has no hand or stack view. Its textures are still preloaded so
        /// PlayOpponentCard can find them when cards reach the table.
        /// </summary>
        public void InitializeOpponent()
        {
            opponentHealth.Initialize(_battleController.Opponent);
            opponentEnergy.Initialize(_battleController.Opponent);
            
            LoadLargeTextures(_battleController.Opponent.Stack);
        }
    
        /// <summary>
        /// Both this method and UpdateSpecialPowerMarkers just refresh the trait icons of the
        /// chosen table card.
        /// </summary>
        public void UpdateHealMarkers(bool isUserCard, int healerIndex)
        {
            BattleCardPresenter battleCardPresenter = isUserCard ? playerTableCardSlots[healerIndex].Card : opponentTableCardSlots[healerIndex].Card;
            battleCardPresenter.UpdateTraitIcons();
        }
    
        public void UpdateSpecialPowerMarkers(bool isUserCard, int cardIndex)
        {
            BattleCardPresenter battleCardPresenter = isUserCard ? playerTableCardSlots[cardIndex].Card : opponentTableCardSlots[cardIndex].Card;
            battleCardPresenter.UpdateTraitIcons();
        }
    
        /// <summary>
        /// isUserCard picks the player's table row, otherwise the opponent's; cardIndex must be
        /// within that array.
        /// </summary>
        public void UseShield(bool isUserCard, int cardIndex)
        {
            BattleCardPresenter battleCardPresenter = isUserCard ? playerTableCardSlots[cardIndex].Card : opponentTableCardSlots[cardIndex].Card;
            battleCardPresenter.UseShield();
            AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.ShieldUsed);
        }
    
        public void UseRevive(bool isUserCard, int cardIndex)
        {
            BattleCardPresenter battleCardPresenter = isUserCard ? playerTableCardSlots[cardIndex].Card : opponentTableCardSlots[cardIndex].Card;
            battleCardPresenter.UseRevive();
        }
    
        public void SetPlayerTableSlotLocked(int tableIndex, bool locked)
        {
            playerTableCardSlots[tableIndex].SetLocked(locked);
        }
    
        /// <summary>
        /// The hand card animates out of the stack's top slot. Its drop callback captures
        /// handIndex, so a later drop reports this hand position to PlayerPlaysCard. The stack view
        /// is then rebuilt from the remaining stack passed in, and its take animation plays.
        /// </summary>
        public void PlayerTakesCard(int handIndex, PlayerCard playerCard, PlayerCard[] stack)
        {
            handCardSlots[handIndex].Card.PlayerTakesCard(stackPresenter.TopSlot, playerCard, GetLargeTexture(playerCard), x => { PlayerPlaysCard(handIndex, x); });
    
            StackPresenter.StackEntry[] entries = new StackPresenter.StackEntry[stack.Length];
            for (int i = 0; i < entries.Length; i++)
            {
                entries[i] = new StackPresenter.StackEntry
                {
                    card = stack[i],
                    frontTexture = GetLargeTexture(stack[i])
                };
            }
            stackPresenter.SetData(entries);
            stackPresenter.PlayTakeCardAnimation();
        }
    
        /// <summary>
        /// The target slot gets the dragged card, or is cleared when card is null. The source slot
        /// shows whatever the controller's hand holds at fromIndex. Both drop callbacks are rebound
        /// to their own index. For example, dragging from slot 0 to slot 2: slot 2 shows the card
        /// with callback index 2 and slides in from slot 0's default position, and slot 0 is
        /// cleared if Hand[0] is null.
        /// </summary>
        public void PlayerMovesHandCard(int fromIndex, int toIndex, PlayerCard card)
        {
            HandCardSlot fromSlot = handCardSlots[fromIndex];
            HandCardSlot toSlot = handCardSlots[toIndex];
            // Get the would-be card at HandCardPresenter.HandIndex before the move happens
            PlayerCard wouldBePlayerCard = _battleController.Player.Hand[fromIndex];
    
            if (card == null)
            {
                //We were moving in an empty spot, we don't need a new card animation.
                toSlot.Card.SetData(null, null, null);
            }
            else
            {
                //We were dragging around a card, and are now dropping it on an empty spot.
                //Set the dragged card as the toSlot card and give it a position to slide into. 
                toSlot.Card.SetData(card, GetLargeTexture(card), x => { PlayerPlaysCard(toIndex, x); });
                toSlot.Card.PlayerMovesCard(fromSlot.Card.DefaultPosition);
            }

            if (wouldBePlayerCard == null)
            {
                fromSlot.Card.SetData(null, null, null);
            }
            else
            {
                fromSlot.Card.SetData(wouldBePlayerCard, GetLargeTexture(wouldBePlayerCard), x => { PlayerPlaysCard(fromIndex, x); });
            }
        }
    
        /// <summary>
        /// The table slot shows the new card while the hand slot runs its own play step for the
        /// card that left it.
        /// </summary>
        public void PlayPlayerCard(int handIndex, int tableIndex, BattleCard card, bool cardCanAttack)
        {
            playerTableCardSlots[tableIndex].Card.PlayCard(card, GetLargeTexture(card), cardCanAttack);
            handCardSlots[handIndex].Card.PlayCard();
        }
    
        public void PlayOpponentCard(int handIndex, int tableIndex, BattleCard card, bool cardCanAttack)
        {
            opponentTableCardSlots[tableIndex].Card.PlayCard(card, GetLargeTexture(card), cardCanAttack);
        }
    
        public void BattleSlotTaken(int handIndex)
        {
            handCardSlots[handIndex].Card.BattleSlotTaken();
        }
    
        /// <summary>
        /// Matches by reference against each table card's OriginalCard. Player slots are searched
        /// before opponent slots, and empty slots are skipped.
        /// </summary>
        public BattleCardPresenter GetTableCardPresenter(PlayerCard card)
        {
            // Check the player table cards
            for (int i = 0; i < playerTableCardSlots.Length; i++)
            {
                BattleCardSlot slot = playerTableCardSlots[i];
                if (slot.Card.Card != null && slot.Card.Card.OriginalCard == card)
                {
                    return slot.Card;
                }
            }
            // Check the opponent table cards
            for (int i = 0; i < opponentTableCardSlots.Length; i++)
            {
                BattleCardSlot slot = opponentTableCardSlots[i];
                if (slot.Card.Card != null && slot.Card.Card.OriginalCard == card)
                {
                    return slot.Card;
                }
            }
            //Did not find it, return null. :(
            return null;
        }

        /// <summary>
        /// No bounds check; index must lie within the slot array, as in GetOpponentTableSlot below.
        /// </summary>
        public BattleCardSlot GetPlayerTableSlot(int index)
        {
            return playerTableCardSlots[index];
        }

        public BattleCardSlot GetOpponentTableSlot(int index)
        {
            return opponentTableCardSlots[index];
        }
    
        /// <summary>
        /// Matches the hand card by reference, not by properties, so two copies of the same card
        /// resolve to their own slots.
        /// </summary>
        public HandCardPresenter GetHandCardPresenter(PlayerCard card)
        {
            // Check the hand cards
            for (int i = 0; i < handCardSlots.Length; i++)
            {
                HandCardSlot slot = handCardSlots[i];
                if (slot.Card.Card != null && slot.Card.Card == card)
                {
                    return slot.Card;
                }
            }
            //Did not find it, return null. :(
            return null;
        }
    
        public void InsufficientEnergy(int handIndex)
        {
            handCardSlots[handIndex].Card.InsufficientEnergy();
        }
    
        /// <summary>
        /// Passes a delay of 0, so the routine applies the damage on its first step without
        /// waiting.
        /// </summary>
        public void PlayerTakesDamage(BattlePlayer player, float damage, int column)
        {
            if (player.IsPlayer)
                StartCoroutine(PlayerLosingHealthRoutine(damage, 0, column));
            else
                StartCoroutine(OpponentLosingHealthRoutine(damage, 0, column));
        }
    
        /// <summary>
        /// The swoosh runs from the target side's own table slot to that side's damage position for
        /// the same index, converted from battleRoot local space as in DoDamage.
        /// </summary>
        public void ShowRampageAttack(BattlePlayer targetPlayer, int slotIndex)
        {
            BattleCardSlot[] slots = targetPlayer.IsPlayer ? playerTableCardSlots : opponentTableCardSlots;
            Vector3[] damagePositions = targetPlayer.IsPlayer ? playerDamagePositions : opponentDamagePositions;
            DoAttack(slots[slotIndex].transform.position, battleRoot.transform.TransformPoint(damagePositions[slotIndex]), rampageSwooshColor);
        }
    
        /// <summary>
        /// Picks the health bar of the given side; the same pattern picks the energy bar in
        /// RemovePlayerEnergy.
        /// </summary>
        public void ReceivePlayerHealth(BattlePlayer player)
        {
            (player.IsPlayer ? playerHealth : opponentHealth).OnHealthAdded();
            AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.ReviveUsed);
        }
    
        public void RemovePlayerEnergy(BattlePlayer player)
        {
            (player.IsPlayer ? playerEnergy : opponentEnergy).OnEnergyDecreased();
            AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.Drain);
        }
    
        public void EnergizePlayed()
        {
            AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.Energize);
        }
    
        /// <summary>
        /// The attacker is taken from the acting side and the target from the other side. For
        /// example, the player at index 1 with targetIndex 2 goes from playerTableCardSlots[1] to
        /// opponentTableCardSlots[2]. When the target slot is empty or its card is dead, the swoosh
        /// aims at the damage position, converted from battleRoot local space to world space.
        /// Otherwise it aims at the target card.
        /// </summary>
        public void DoDamage(BattlePlayer player, int index, int targetIndex)
        {
            BattleCardSlot battleCardSlot = player.IsPlayer ? playerTableCardSlots[index] : opponentTableCardSlots[index];
            BattleCardSlot targetCardSlot = player.IsPlayer ? opponentTableCardSlots[targetIndex] : playerTableCardSlots[targetIndex];
            BattleCard targetCard = targetCardSlot.Card.Card;
            if (targetCard == null || targetCard.IsDead)
            {
                //Attacking empty slot or dead card, skipping card swoosh effect.
                Vector3 targetPosition = player.IsPlayer ? opponentDamagePositions[targetIndex] : playerDamagePositions[targetIndex];
                targetPosition = battleRoot.transform.TransformPoint(targetPosition);
                battleCardSlot.Card.DoDamageAnimation();
                DoAttack(battleCardSlot.transform.position, targetPosition, attackSwooshColor);
            }
            else
            {
                // Attacking a card
                battleCardSlot.Card.DoDamageAnimation();
                DoAttack(battleCardSlot.transform.position, targetCardSlot.Card.transform.position, attackSwooshColor);
            }
        }
    
        /// <summary>
        /// Same targeting as DoDamage, drawn in the poison swoosh colour.
        /// </summary>
        public void DoPoisonDamage(BattlePlayer player, int index, int targetIndex)
        {
            BattleCardSlot battleCardSlot = player.IsPlayer ? playerTableCardSlots[index] : opponentTableCardSlots[index];
            BattleCardSlot targetCardSlot = player.IsPlayer ? opponentTableCardSlots[targetIndex] : playerTableCardSlots[targetIndex];
            BattleCard targetCard = targetCardSlot.Card.Card;
            if (targetCard == null || targetCard.IsDead)
            {
                //Attacking empty slot or dead card, skipping card swoosh effect.
                Vector3 targetPosition = player.IsPlayer ? opponentDamagePositions[targetIndex] : playerDamagePositions[targetIndex];
                targetPosition = battleRoot.transform.TransformPoint(targetPosition);
                battleCardSlot.Card.DoDamageAnimation();
                DoAttack(battleCardSlot.transform.position, targetPosition, poisonSwooshColor);
            }
            else
            {
                // Attacking a card
                battleCardSlot.Card.DoDamageAnimation();
                DoAttack(battleCardSlot.transform.position, targetCardSlot.Card.transform.position, poisonSwooshColor);
            }
        }
    
        /// <summary>
        /// Same targeting as DoDamage, but the attacker plays its strike-back animation and the
        /// swoosh uses the strike-back colour.
        /// </summary>
        public void DoStrikeBackDamage(BattlePlayer fromPlayer, int fromIndex, int toIndex)
        {
            BattleCardSlot attackingCardSlot = fromPlayer.IsPlayer ? playerTableCardSlots[fromIndex] : opponentTableCardSlots[fromIndex];
            BattleCardSlot targetCardSlot = fromPlayer.IsPlayer ? opponentTableCardSlots[toIndex] : playerTableCardSlots[toIndex];
            BattleCard targetCard = targetCardSlot.Card.Card;
            if (targetCard == null || targetCard.IsDead)
            {
                //Attacking empty slot or dead card, skipping card swoosh effect.
                Vector3 targetPosition = fromPlayer.IsPlayer ? opponentDamagePositions[toIndex] : playerDamagePositions[toIndex];
                targetPosition = battleRoot.transform.TransformPoint(targetPosition);
                attackingCardSlot.Card.DoStrikeBackAnimation();
                DoAttack(attackingCardSlot.transform.position, targetPosition, strikeBackSwooshColor);
            }
            else
            {
                // Attacking a card
                attackingCardSlot.Card.DoStrikeBackAnimation();
                DoAttack(attackingCardSlot.transform.position, targetCardSlot.Card.transform.position, strikeBackSwooshColor);
            }
        }
    
        /// <summary>
        /// This method and the ones below to ReceiveRecurringEffect only pick the side's table card
        /// by index and pass the value on to it.
        /// </summary>
        public void TakeDamage(BattlePlayer player, int index, float damage)
        {
            (player.IsPlayer ? playerTableCardSlots[index] : opponentTableCardSlots[index]).Card.TakeDamage(damage);
        }
    
        public void KillCard(BattlePlayer player, int index)
        {
            (player.IsPlayer ? playerTableCardSlots[index] : opponentTableCardSlots[index]).Card.KillCard();
        }
    
        public void ReceiveHeal(BattlePlayer player, int index, float healAmount)
        {
            (player.IsPlayer ? playerTableCardSlots[index] : opponentTableCardSlots[index]).Card.ReceiveHeal(healAmount);
        }
    
        public void ReceiveStun(BattlePlayer player, int index, float duration)
        {
            (player.IsPlayer ? playerTableCardSlots[index] : opponentTableCardSlots[index]).Card.ReceiveStun(duration);
        }

        public void ReceivePoison(BattlePlayer player, int index, float duration)
        {
            (player.IsPlayer ? playerTableCardSlots[index] : opponentTableCardSlots[index]).Card.ReceivePoison(duration);
        }
    
        public void ReceiveRecurringEffect(BattlePlayer player, int index, CardProperties.Trait trait)
        {
            (player.IsPlayer ? playerTableCardSlots[index] : opponentTableCardSlots[index]).Card.ReceiveRecurringEffect(trait);
        }
    
        /// <summary>
        /// The heal direction is the slot offset cast to the Direction enum. For example, index 1
        /// healing index 2 gives (Direction)1, so the cast relies on Direction's numeric values
        /// being these offsets.
        /// </summary>
        public void GiveHeal(BattlePlayer player, int index, int toIndex)
        {
            (player.IsPlayer ? playerTableCardSlots[index] : opponentTableCardSlots[index]).Card.GiveHeal((CardProperties.Direction)(toIndex - index));
            AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.HealUsed);
        }
    
        /// <summary>
        /// Both branches end with BattleEndAnimationEnded on the controller. A timeout first plays
        /// the times-up banner, and any other result waits one second.
        /// </summary>
        public void BattleEnded(BattleResult result)
        {
            if (result.BattleTimedOut)
            {
                StartCoroutine(CoEndBattleAfterTimeOut());
            }
            else
            {
                StartCoroutine(CoEndBattleAfterDelay());
            }
        }
    
        /// <summary>
        /// Both energy bars and the timer text refresh together in one call.
        /// </summary>
        public void UpdateUI()
        {
            playerEnergy.OnEnergyIncreased();
            opponentEnergy.OnEnergyIncreased();
            UpdateBattleTime();
        }
    
        /// <summary>
        /// An infinite time shows a localized symbol. Otherwise the cast truncates, so 4.7 seconds
        /// left shows as 4.
        /// </summary>
        public void UpdateBattleTime()
        {
            float secondsLeft = _battleController.BattleSecondsLeft;
            if (float.IsInfinity(secondsLeft))
            {
                TextLocalizer.SetOriginalText(timing, Localization.Key("positive_infinity_symbol"), forceUpdate:true, isTranslated: true );
            }
            else
            {
                TextLocalizer.SetOriginalText(timing, Localization.Integer((int)secondsLeft), forceUpdate:true, isTranslated: false );
            }
        }
    
        public void ShowBattleTime(bool active)
        {
            timing.gameObject.SetActive(active);
        }
    
        public void ShowTimesUp()
        {
            timesUp.SetActive(true);
        }
    
        /// <summary>
        /// Turning interaction off also aborts every hand drag, so no card is left held while input
        /// is blocked.
        /// </summary>
        public void SetInteractionEnabled(bool enabled)
        {
            physicsRaycaster.enabled = enabled;
            if (!enabled)
            {
                for (int i = 0; i < handCardSlots.Length; i++)
                {
                    handCardSlots[i].Card.AbortDrag();
                }
            }
        }
    
        /// <summary>
        /// Hides the battle view and hands off to the end-of-battle presenter. The background is
        /// tinted by the outcome, and on a defeat the material's progress is set to 0. Only this
        /// background changes, because Start cloned its material.
        /// </summary>
        public void ShowBattleResult(EndOfBattleSceneData sceneData)
        {
            bool playerWon = sceneData.BattleResult.PlayerWon;
            uiRoot.SetActive(false);
            battleRoot.SetActive(false);
            _endOfBattlePresenter.Show(sceneData);
            background.color = playerWon ? victoryBackgroundColor : defeatBackgroundColor;
            if (!playerWon)
            {
                background.material.SetFloat(BackgroundMaterialProgressName, 0f);
            }
        }
    
        /// <summary>
        /// Shows the alert and then pauses the controller. The hidden-callback registered on the
        /// alert resumes play, so closing the card info continues the battle.
        /// </summary>
        public void ShowInfo(PlayerCard card)
        {
            // Guard against showing more than one info at a time
            if (!_battleController.MayShowCardInfoAlert || AlertController.Instance.IsAlertShowing())
                return;
    
            AlertController.Instance.Show<CardInfoAlert>(x =>
            {
                x.Init(card.Properties, card.Level);
                x.AddOnHiddenEvent(alert =>
                {
                    _battleController.Play();
                });
            });
            _battleController.Pause();
        }
    
        /// <summary>
        /// A missing entry logs a warning and returns null, and callers pass that null straight on
        /// to the card presenters.
        /// </summary>
        private Texture GetLargeTexture(ICard card)
        {
            if (!_cardTextures.ContainsKey(card.Properties.SpriteIdentifier))
            {
                //This shouldn't mess up in production, card textures should always be preloaded from the local bundles before a battle is shown.
                Debug.LogWarningFormat("Card Texture for '{0}' could not be found in the card texture dictionary.", card.Properties.SpriteIdentifier);
                return null;
            }
    
            return _cardTextures[card.Properties.SpriteIdentifier];
        }
    
        /// <summary>
        /// Skips identifiers already cached, so repeated calls and duplicate cards load each
        /// texture once. A missing sprite or texture is logged and left out of the cache.
        /// </summary>
        private void LoadLargeTextures(List<PlayerCard> cards)
        {
            foreach (PlayerCard playerCard in cards)
            {
                if (!_cardTextures.ContainsKey(playerCard.Properties.SpriteIdentifier))
                {
                    Sprite cardSprite = RootController.Instance.CardSpriteLoadingController.GetCardFullSprite(playerCard.Properties.SpriteIdentifier);
                    Texture cardTexture = cardSprite != null ? cardSprite.texture : null;
                    if (cardTexture == null)
                    {
                        Debug.LogWarningFormat("Unable to get large texture for '{0}'", playerCard.Properties.SpriteIdentifier);
                        continue;
                    }
                    _cardTextures.Add(playerCard.Properties.SpriteIdentifier, cardTexture);
                }
            }
        }
    
        /// <summary>
        /// Looks up the drop target by reference among the player's table slots. A slot from the
        /// opponent side, or any other slot, gives -1 and is ignored with a warning. Otherwise the
        /// controller decides whether the play goes ahead.
        /// </summary>
        private void PlayerPlaysCard(int handIndex, BattleCardSlot battleCardSlot)
        {
            int tableIndex = Array.IndexOf(playerTableCardSlots, battleCardSlot);
            if (tableIndex == -1)
            {
                Debug.LogWarning("A Hand Card was dropped on a Battle Card Slot that doesn't belong to the Player.");
                return;
            }
    
            _battleController.PlayerPlaysCard(handIndex, tableIndex);
        }
    
        private IEnumerator CoEndBattleAfterDelay()
        {
            // Fixed one-second pause before the controller is told the end animation has finished.
            yield return new WaitForSeconds(1.0f);
            _battleController.BattleEndAnimationEnded();
        }
    
        /// <summary>
        /// Shows the times-up banner, waits at least four seconds, then checks each frame until
        /// layer 0 of its animator is in the Done state. Only then is the banner hidden and the
        /// controller notified.
        /// </summary>
        private IEnumerator CoEndBattleAfterTimeOut()
        {
            var animator = timesUp.GetComponent<Animator>();
            timesUp.SetActive(true);

            yield return new WaitForSeconds(4.0f);

            while (animator.GetCurrentAnimatorStateInfo(0).shortNameHash != DoneStateNameHash)
            {
                yield return null;
            }
            timesUp.SetActive(false);
            _battleController.BattleEndAnimationEnded();
        }
    
    
        /// <summary>
        /// Spawns a fresh effect instance for every attack, so several swooshes can play at the
        /// same time.
        /// </summary>
        public void DoAttack(Vector3 origin, Vector3 target, Color swooshColor)
        {
            GameObject go = Instantiate(attackEffectPrefab);
            AttackEffectPresenter attack = go.GetComponent<AttackEffectPresenter>();
            if (attack == null)
            {
                Debug.LogErrorFormat("The prefab doesn't have a component of type {0}, so I can't play the attack effect.", typeof(AttackEffectPresenter));
                Destroy(go);
                return;
            }
            attack.Play(origin, target, swooshColor);
        }
    
        private IEnumerator PlayerLosingHealthRoutine(float damage, float delay, int column)
        {
            // Only a clearly positive delay waits; 0, negative values and values approximately
            // equal to zero apply the damage at once.
            if (delay > 0 && !Mathf.Approximately(delay, 0))
            {
                yield return new WaitForSeconds(delay);
            }
            
            // The health bar gets the damage truncated to int (12.8 becomes 12) along with the
            // column, while the vignette gets the float value.
            playerHealth.OnDamageTaken((int)damage, column);
            playerHealthVignet.TakeDamage(damage);
            AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.PlayerIsHit);
        }

        /// <summary>
        /// Same delay rule as the player routine, but with no vignette on the opponent side.
        /// </summary>
        private IEnumerator OpponentLosingHealthRoutine(float damage, float delay, int column)
        {
            if (delay > 0 && !Mathf.Approximately(delay, 0))
            {
                yield return new WaitForSeconds(delay);
            }
            
            opponentHealth.OnDamageTaken((int)damage, column);
            AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.PlayerIsHit);
        }
    }
}
