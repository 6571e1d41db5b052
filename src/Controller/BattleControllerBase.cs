/*
 * Runs a real-time battle one frame at a time. Update moves a scalable battle clock forward, ticks
 * card timers and resolves claimed powers. It then settles every attack whose time has come, and
 * while both sides live it starts new attacks and adds energy. All attacks sit in one shared
 * pending list: AddAttack and its siblings queue them, FinishPendingAttacks picks the due ones,
 * DealDamage applies their effects and ProcessDeadCards clears the slots of dead cards. Reset must
 * run before SetupBattleWithPlayers, and Update does nothing until StartBattle sets StartTime. The
 * presenter is told about every visible change, and subclasses fill and apply the final result.
 */
using System;
using System.Collections.Generic;
using TCG.ExtensionMethods;
using TCG.Model;
using TCG.Properties;
using TCG.SceneLoading;
using TCG.Utilities;
using UnityEngine;

namespace TCG.Controller
{
    /// <summary>
    /// Subclasses must supply FillBattleResult and ApplyBattleResults, and may override Reset,
    /// StartBattle, UpdateTime, EndBattle and the scene-data hooks to change setup, the clock or
    /// how the battle ends.
    /// </summary>
    public abstract class BattleControllerBase : MonoBehaviour
    {
        [SerializeField] protected TCG.Battle.BattlePresenter battlePresenter;
        [SerializeField] protected TCG.EndOfBattle.EndOfBattlePresenter endOfBattlePresenter;
        /// <summary>
        /// Exposed through AiController; IncreaseEnergy notifies it every unpaused frame in which
        /// both sides are still alive.
        /// </summary>
        [SerializeField] private TCG.Battle.AiControllerBase aiController;
        /// <summary>
        /// Changed only through SetPaused, so OnBattlePausedEvent fires only when the value really
        /// flips.
        /// </summary>
        private bool _paused;
        /// <summary>
        /// Multiplies Time.deltaTime in UpdateTime, so card timers, attack timing and energy gain
        /// all scale together.
        /// </summary>
        private float _battleTimeScale = 1.0f;
        /// <summary>
        /// Attacks that have been started and are waiting to hit.
        /// </summary>
        private List<PendingAttack> _pendingAttacks;
        /// <summary>
        /// StartBattle sets the first flag and EndBattle the second; Reset leaves both as they are.
        /// </summary>
        private bool _battleStarted, _battleEnded;
        /// <summary>
        /// Reset starts it as Tie; PlayerDied or BattleTimedOut overwrite Result, and
        /// FillBattleResult in a subclass fills the rest.
        /// </summary>
        protected TCG.Battle.BattleResult _result;
        
        #region Events

        public event Action OnBattleWillStartEvent;
        public event Action OnBattleDidStartEvent;
        public event Action OnBattleDidEndEvent;
        public event Action<int> OnPlayerDrewCardEvent; // args: hand index
        public event Action<int> OnPlayerCardPlayedEvent; // args: table index
        public event Action<int> OnOpponentDrewCardEvent; // args: hand index
        public event Action<int> OnOpponentCardPlayedEvent; // args: table index
        public event Action<List<PendingAttack>> OnAttacksProcessedEvent; // args: pending attack list
        public event Action<List<CardDiedEvent>> OnCardsDiedEvent; // args: event list
        public event Action<bool> OnBattlePausedEvent; // args: is paused

        #endregion Events
        
        #region Properties

        public BattlePlayer Player { get; protected set; }
        public BattlePlayer Opponent { get; protected set; }
        public float CurrentTime { get; private set; }
        public float DeltaTime { get; private set; }
        public float StartTime { get; private set; }
        public float BattleDurationInSeconds { get; protected set; }
        /// <summary>
        /// Before StartBattle both times are NaN, so this yields 0 rather than NaN; after the start
        /// it is battle-clock time, which stops while paused and is scaled.
        /// </summary>
        public float SecondsElapsedInBattle
        {
            get
            {
                var result = CurrentTime - StartTime;
                if (float.IsNaN(result) || result <= 0) return 0;
                return result;
            }
        }
        /// <summary>
        /// Clamped at 0, so with a duration of 120 and 130 seconds elapsed it reports 0. Under
        /// Reset's infinite duration it stays infinite.
        /// </summary>
        public float BattleSecondsLeft
        {
            get
            {
                var result = BattleDurationInSeconds - SecondsElapsedInBattle;
                if (result < 0) result = 0;
                return result;
            }
        }
        public bool IsStarted { get { return _battleStarted; } }
        public bool IsPaused { get { return _paused; } }
        public bool IsEnded { get { return _battleEnded; } }
        /// <summary>
        /// Read by SetupBattleWithPlayers for both sides, so any change through the public setter
        /// must come after Reset and before setup.
        /// </summary>
        public float EnergyStart { get; set; }
        /// <summary>
        /// Lazily yields the occupied slots, the player's table first and then the opponent's,
        /// skipping empty (null) slots.
        /// </summary>
        private IEnumerable<BattleCard> TableCards
        {
            get
            {
                foreach (var card in Player.Table)
                {
                    if (card == null) continue;
                    yield return card;
                }
                foreach (var card in Opponent.Table)
                {
                    if (card == null) continue;
                    yield return card;
                }
            }
        }
        public TCG.Battle.AiControllerBase AiController { get { return aiController; } }
        public TCG.Battle.BattlePresenter BattlePresenter { get { return battlePresenter; } }
        public TCG.EndOfBattle.EndOfBattlePresenter EndOfBattlePresenter { get { return endOfBattlePresenter; } }
        public bool MayShowCardInfoAlert { get; protected set; }

        #endregion Properties

        #region Lifecycle

        void Awake()
        {
            // Registers this controller with the presenter once, when Unity wakes the component,
            // before any battle is set up.
            battlePresenter.SetBattleController(this);
        }

        /// <summary>
        /// Clears the players, sets every clock value to NaN so Update stays idle, and gives a
        /// fresh pending-attack list and a Tie result.
        /// </summary>
        public virtual void Reset()
        {
            Player = null;
            Opponent = null;
            CurrentTime = float.NaN;
            DeltaTime = float.NaN;
            StartTime = float.NaN;
            // An infinite duration keeps BattleSecondsLeft infinite until a subclass sets a real
            // limit.
            BattleDurationInSeconds = float.PositiveInfinity;
            _paused = false;
            _result = new TCG.Battle.BattleResult();
            _result.Result = TCG.Battle.BattleResult.ResultType.Tie;
            MayShowCardInfoAlert = true;
            _pendingAttacks = new List<PendingAttack>();
            var properties = new BattleProperties();
            // Starting energy comes from the balance defaults, but callers may replace it through
            // EnergyStart before setup.
            EnergyStart = properties.EnergyStartingValue;
        }

        public virtual void StartBattleAfterCountdown()
        {
            // Only starts the presenter's countdown timer; the battle itself starts in
            // StartBattle, which OnTimerPassed calls.
            battlePresenter.StartTimer();
        }

        public virtual void StartBattle()
        {
            // Listeners hear the will-start event before the opening hands are drawn, and the
            // did-start event only after the clock and the started flag are set.
            FireOnBattleWillStartEvent();
            DrawInitialCards();
            // Setting StartTime turns off the NaN guard in Update, so battle logic runs from the
            // next frame.
            StartTime = CurrentTime = Time.time;
            _battleStarted = true;
            FireOnBattleDidStartEvent();
        }

        /// <summary>
        /// Gives both sides the same starting energy and regeneration rate from EnergyStart and the
        /// balance values, then has the presenter build both sides, show the time and pick a
        /// background.
        /// </summary>
        protected void SetupBattleWithPlayers(BattlePlayer player, BattlePlayer opponent)
        {
            var properties = new BattleProperties();

            Player = player;
            Player.CurrentEnergy = EnergyStart;
            Player.EnergyGainPerSecond = properties.EnergyGainPerSecond;
            // Only the human player gets a pre-play time; the opponent's value is left untouched.
            Player.PrePlayTimeInSeconds = properties.PrePlayTimeInSeconds;

            Opponent = opponent;
            Opponent.CurrentEnergy = EnergyStart;
            Opponent.EnergyGainPerSecond = properties.EnergyGainPerSecond;

            battlePresenter.InitializePlayer();
            battlePresenter.InitializeOpponent();
            battlePresenter.UpdateBattleTime();
            battlePresenter.SetRandomBackgroundIndex();
        }

        public virtual void DrawInitialCards()
        {
            // The player's draws are shown through the presenter as well as fired as events. The
            // opponent's draws are unsorted and only fire OnOpponentDrewCardEvent.
            Player.DrawCards(ShowPlayerDrawsCard, null);
            Opponent.DrawCardsUnsorted(NotifyOpponentDrewCard);
        }

        protected void Update()
        {
            // StartTime stays NaN from Reset until StartBattle, so no logic or UI update runs
            // before the battle starts or after it ends.
            if (float.IsNaN(StartTime) || _battleEnded)
            {
                return;
            }

            UpdateTime();

            // While paused the clock is frozen by UpdateTime, and every battle step is skipped
            // here as well, as it is once UpdateTime has ended the battle by timeout.
            if (!IsPaused && !_battleEnded)
            {
                UpdateCardTimers();
                ProcessActions();
                ProcessAttacks();

                // A side may die during ProcessAttacks in this same frame; checking here stops new
                // attacks and energy gain right after that death.
                if (!Player.IsDead && !Opponent.IsDead)
                {
                    StartNewAttacks();
                    IncreaseEnergy();
                }
            }

            // Runs even while paused so the presenter keeps the screen current.
            UpdateUI();
        }

        /// <summary>
        /// Normal time scale is 1, use it to speed up the battle.
        /// </summary>
        public void SetBattleLogicTimeScale(float timescale)
        {
            // Takes effect at the next UpdateTime; with a scale of 2 and a frame of 0.016 seconds,
            // the battle clock moves on by 0.032.
            _battleTimeScale = timescale;
        }

        public void Pause()
        {
            SetPaused(true);
        }

        public void Play()
        {
            SetPaused(false);
        }

        /// <summary>
        /// Returns false and shows the insufficient-energy feedback when CanPlayCard refuses the
        /// card. It returns false without any feedback when PlayCard itself fails. On success it
        /// animates the card, fires the played event and refills the emptied hand slot.
        /// </summary>
        public bool PlayerPlaysCard(int handIndex, int tableIndex)
        {
            var card = Player.Hand[handIndex];
            if (!Player.CanPlayCard(card, true))
            {
                battlePresenter.InsufficientEnergy(handIndex);
                return false;
            }

            if (!Player.PlayCard(handIndex, tableIndex, CurrentTime))
            {
                return false;
            }

            // The card is read back from the table after PlayCard, so the presenter gets the card
            // object actually placed in the slot.
            var playedCard = Player.Table[tableIndex];
            var isFacingOpponent = playedCard.CanAttackFromPosition(true, tableIndex);
            battlePresenter.PlayPlayerCard(handIndex, tableIndex, Player.Table[tableIndex], isFacingOpponent);
            FireOnPlayerCardPlayedEvent(tableIndex);
            // The hand slot freed by the play is refilled, or the remaining hand cards are moved,
            // through the two presenter callbacks.
            Player.DrawCardIfPossible(handIndex, ShowPlayerDrawsCard, ShowPlayerMovesHandCard);
            return true;
        }

        /// <summary>
        /// Plays for the computer side and returns whether a card was placed. A slot holding a dead
        /// card counts as free, but a living card blocks the play.
        /// </summary>
        public bool OpponentPlaysCard(int handIndex, int tableIndex)
        {
            if (Opponent.Table[tableIndex] != null && !Opponent.Table[tableIndex].IsDead)
            {
                return false;
            }

            // play card if ai has enough energy
            if (Opponent.CurrentEnergy >= Opponent.Hand[handIndex].EnergyCost)
            {
                if (!Opponent.PlayCard(handIndex, tableIndex, CurrentTime))
                {
                    return false;
                }

                var playedCard = Opponent.Table[tableIndex];
                var isFacingOpponent = playedCard.CanAttackFromPosition(false, tableIndex);
                battlePresenter.PlayOpponentCard(handIndex, tableIndex, Opponent.Table[tableIndex], isFacingOpponent);
                FireOnOpponentCardPlayedEvent(tableIndex);
                // Refills the opponent's hand slot without sorting and without a presenter
                // animation; only the drew-card event fires.
                Opponent.DrawCardIfPossibleUnsorted(handIndex, NotifyOpponentDrewCard);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Ignored once the battle has ended. Otherwise it starts the battle and only then lets the
        /// player interact.
        /// </summary>
        public void OnTimerPassed()
        {
            if (IsEnded)
            {
                return;
            }
            StartBattle();
            battlePresenter.SetInteractionEnabled(true);
        }

        #endregion Lifecycle

        #region Core
        
        /// <summary>
        /// While paused DeltaTime is 0 and CurrentTime does not move, so card timers and energy
        /// gain see no time pass.
        /// </summary>
        protected virtual void UpdateTime()
        {
            if (_paused)
            {
                DeltaTime = 0;
            }
            else
            {
                DeltaTime = Time.deltaTime*_battleTimeScale;
                CurrentTime += DeltaTime;
            }
        }

        protected void UpdateUI()
        {
            battlePresenter.UpdateUI();
        }

        /// <summary>
        /// check all cards if they want to start an attack
        /// </summary>
        protected void StartNewAttacks()
        {
            // Player slots are checked before opponent slots, so within one frame the player's
            // attacks enter the pending list first.
            for (var index = 0; index < Player.Table.Length; index++)
            {
                StartAttackIfPossible(index, Player);
            }

            for (var index = 0; index < Opponent.Table.Length; index++)
            {
                StartAttackIfPossible(index, Opponent);
            }
        }

        protected BattlePlayer OpponentOf(BattlePlayer thisSide)
        {
            // Any value other than Player maps to Player, so this assumes only the two battle
            // sides are ever passed in.
            return thisSide == Player ? Opponent : Player;
        }

        /// <summary>
        /// Runs the due attacks through damage and then through death handling. Each stage fires
        /// its event only when it produced something, and it stops early when a stage is empty.
        /// </summary>
        protected void ProcessAttacks()
        {
            // Due attacks are gathered into a separate list first, because DealDamage removes
            // entries from the pending list and adds new ones to it.
            var finishedAttacks = FinishPendingAttacks();
            if (finishedAttacks.Count == 0)
            {
                return;
            }

            var processedAttacks = DealDamage(finishedAttacks);
            if (processedAttacks.Count == 0)
            {
                return;
            }
            FireOnAttacksProcessedEvent(processedAttacks);

            var deadCards = ProcessDeadCards(processedAttacks);
            if (deadCards.Count == 0)
            {
                return;
            }

            FireOnCardsDiedEvent(deadCards);
        }

        /// <summary>
        /// Picks the attacks that are due at the current battle time and leaves the pending list
        /// unchanged.
        /// </summary>
        protected List<PendingAttack> FinishPendingAttacks()
        {
            var finishedAttacks = new List<PendingAttack>();
            foreach (var attack in _pendingAttacks)
            {
                if (!attack.IsFinished(CurrentTime))
                {
                    continue;
                }
                finishedAttacks.Add(attack);
            }
            return finishedAttacks;
        }

        /// <summary>
        /// Applies each due attack in order and returns the ones handled. An attack on a player
        /// resolves at once. An attack on a card goes through stun, poison, damage over time,
        /// shield, damage and strike-back, in that order.
        /// </summary>
        protected List<PendingAttack> DealDamage(List<PendingAttack> finishedAttacks)
        {
            var processedAttacks = new List<PendingAttack>();
            foreach (var attack in finishedAttacks)
            {
                // Removing the attack before handling it means an attack is never applied twice,
                // even when its handling queues new attacks.
                _pendingAttacks.Remove(attack);
                processedAttacks.Add(attack);

                if (attack.IsAttackingPlayer)
                {
                    var playerDied = DealPlayerDamage(attack);
                    if (playerDied)
                    {
                        // The battle ends at once, and the due attacks after this one are never
                        // handled and stay in the pending list; Update stops running after
                        // EndBattle anyway.
                        PlayerDied(attack.Defender);
                        return processedAttacks;
                    }
                }
                else
                {
                    // The slot is read again at hit time because the card targeted at launch may
                    // have died or been replaced since then.
                    var defendingIndex = attack.ToIndex;
                    var defendingCard = attack.Defender.Table[defendingIndex];

                    if (defendingCard == null)
                    {
                        // card moved away while being attacked
                        attack.CardHealthAtImpact = 0;
                        TriggerRampageIfPossible(attack);
                        continue;
                    }

                    // The attacker spends its stun charge even when the defender's shield absorbs
                    // the effect.
                    if (attack.StunDefender)
                    {
                        attack.AttackingCard.ClaimStun();
                        battlePresenter.UpdateSpecialPowerMarkers(attack.Attacker == Player, attack.FromIndex);
                        if (!defendingCard.HasShieldLeft)
                        {
                            defendingCard.InflictStun(attack.AttackingCard.StunDuration);
                            battlePresenter.ReceiveStun(attack.Defender, attack.ToIndex, attack.AttackingCard.StunDuration);
                        }
                    }

                    // The poison charge is spent as well, but the poison effect is queued only
                    // when the defender has no shield left.
                    if (attack.PoisonDefender)
                    {
                        attack.AttackingCard.ClaimPoison();
                        battlePresenter.UpdateSpecialPowerMarkers(attack.Attacker == Player, attack.FromIndex);
                        if (!defendingCard.HasShieldLeft)
                        {
                            AddRecurringAttack(attack, attack.AttackingCard.PoisonInfliction);
                            battlePresenter.ReceivePoison(attack.Defender, attack.ToIndex, attack.AttackingCard.PoisonInfliction.Duration);
                        }
                    }

                    // Recurring attacks carry their damage-over-time effect. Each tick re-queues
                    // the effect when it deals damage and tells the presenter once it has
                    // finished.
                    if (attack.DamageOverTime != null && attack.IsFinished(CurrentTime))
                    {
                        var cardHasChanged = defendingCard != attack.DefendingCard;
                        // When the slot now holds a different card and the effect targets one
                        // card, the tick is dropped and not re-queued, so the effect ends.
                        if (attack.DamageOverTime.TargetSpecific() && cardHasChanged)
                        {
                            // card has moved since last dot tick, only stop
                            // effect if it's not general vampiric damage
                            continue;
                        }

                        var dotEffectDealtDamage = attack.DamageOverTime.DealDamage(CurrentTime);
                        if (dotEffectDealtDamage)
                        {
                            AddRecurringAttack(attack, attack.DamageOverTime);
                        }

                        var dotEffectJustEnded = attack.DamageOverTime.IsFinished(CurrentTime); 
                        if (dotEffectJustEnded)
                        {
                            battlePresenter.ReceiveRecurringEffect(attack.Defender, attack.ToIndex, attack.DamageOverTime.Trait);
                        }
                    }

                    // A shield that is claimed blocks both the damage and any strike-back for this
                    // hit.
                    if (defendingCard.ClaimShield())
                    {
                        battlePresenter.UpdateSpecialPowerMarkers(attack.Defender == Player, defendingIndex);
                        battlePresenter.UseShield(attack.Defender == Player, defendingIndex);
                        continue;
                    }

                    // Damage and neighbour heals apply before the strike-back check, and dead
                    // cards are removed only later in ProcessDeadCards, so a card brought to zero
                    // here can still strike back.
                    DealCardDamage(attack);

                    // The strike-back charge is spent and its markers refreshed even when the
                    // stunned defender cannot answer.
                    if (defendingCard.ClaimStrikeBack())
                    {
                        if (!defendingCard.IsStunned)
                        {
                            // The counter-attack swaps the two sides and slots and hits the
                            // opposing player directly when the original attacker's slot is now
                            // empty.
                            var strikeBackAttack = new PendingAttack
                            {
                                Attacker = attack.Defender,
                                Defender = attack.Attacker,
                                FromIndex = attack.ToIndex,
                                ToIndex = attack.FromIndex,
                                StartTime = CurrentTime,
                                AttackingCard = defendingCard,
                                IsAttackingPlayer = attack.Attacker.Table[attack.FromIndex] == null
                            };
                            _pendingAttacks.Add(strikeBackAttack);

                            battlePresenter.DoStrikeBackDamage(strikeBackAttack.Attacker, strikeBackAttack.FromIndex, strikeBackAttack.ToIndex);
                        }
                        battlePresenter.UpdateSpecialPowerMarkers(attack.Defender == Player, defendingIndex);
                    }
                }
            }
            return processedAttacks;
        }

        /// <summary>
        /// Records the defender's health before the hit so that rampage can later compare damage
        /// with it. Example: health 10 and damage 4 give a health at impact of 10 and leave 6.
        /// </summary>
        protected void DealCardDamage(PendingAttack attack)
        {
            var damage = attack.Damage;
            var toIndex = attack.ToIndex;
            var defendingCard = attack.Defender.Table[toIndex];
            attack.CardHealthAtImpact = defendingCard.CurrentHealth;
            defendingCard.CurrentHealth -= damage;
            // Neighbour heals are applied right after the damage and before ProcessDeadCards
            // checks IsDead.
            CheckForHeals(attack.Defender, toIndex, defendingCard);
            battlePresenter.TakeDamage(attack.Defender, toIndex, damage);
        }

        /// <summary>
        /// Takes damage straight off the defending player's health and returns whether that player
        /// is now dead, so DealDamage can end the battle.
        /// </summary>
        protected bool DealPlayerDamage(PendingAttack attack)
        {
            var defendingPlayer = attack.Defender;
            var damage = attack.Damage;
            defendingPlayer.CurrentHealth -= damage;
            battlePresenter.PlayerTakesDamage(defendingPlayer, damage, attack.ToIndex);
            return defendingPlayer.IsDead;
        }

        /// <summary>
        /// Looks at whatever card occupies each attacked slot now. A card that is dead is removed
        /// from the table, its death shown and recorded once, and rampage is checked for the attack
        /// that killed it.
        /// </summary>
        protected List<CardDiedEvent> ProcessDeadCards(List<PendingAttack> processedAttacks)
        {
            var cardsThatDied = new List<CardDiedEvent>();
            foreach (var attack in processedAttacks)
            {
                var index = attack.ToIndex;
                var defendingCard = attack.Defender.Table[index];

                // The check is made per card, so two attacks finishing the same card in one frame
                // still produce a single death event.
                if (defendingCard != null && defendingCard.IsDead && !cardsThatDied.Contains(x => x.Card == defendingCard))
                {
                    attack.Defender.KillCard(index);
                    battlePresenter.KillCard(attack.Defender, index);
                    cardsThatDied.Add(new CardDiedEvent(attack.Defender, defendingCard, index));
                    // Example: a card with health 3 hit for 5 dies and triggers rampage, but one
                    // with health 5 hit for 5 dies without it, because the damage must be strictly
                    // greater.
                    TriggerRampageIfPossible(attack);
                }
            }
            return cardsThatDied;
        }

        /// <summary>
        /// The side that died loses; the result is set before EndBattle fires the did-end event, so
        /// listeners see it.
        /// </summary>
        protected void PlayerDied(BattlePlayer playerThatDied)
        {
            _result.Result = playerThatDied.IsPlayer
                ? TCG.Battle.BattleResult.ResultType.OpponentWon
                : TCG.Battle.BattleResult.ResultType.PlayerWon;
            EndBattle();
        }

        protected void BattleTimedOut()
        {
            // Only lower health loses, so a tie in health, for example 10 against 10, goes to the
            // player.
            if (Player.CurrentHealth < Opponent.CurrentHealth)
            {
                _result.Result = TCG.Battle.BattleResult.ResultType.OpponentWon;
            }
            else
            {
                _result.Result = TCG.Battle.BattleResult.ResultType.PlayerWon;
            }
            _result.BattleTimedOut = true;
            EndBattle();
        }

        /// <summary>
        /// Setting the ended flag stops Update on the next frame; the result is then applied
        /// through ApplyAndShowBattleResult.
        /// </summary>
        protected virtual void EndBattle()
        {
            _battleEnded = true;
            FireOnBattleDidEndEvent();
        }

        /// <summary>
        /// The subclass fills the result before applying it, and the presenter receives it only
        /// after both steps.
        /// </summary>
        public void ApplyAndShowBattleResult()
        {
            FillBattleResult();
            ApplyBattleResults();
            battlePresenter.BattleEnded(_result);
        }

        protected abstract void FillBattleResult();
        protected virtual EndOfBattleSceneData CreateSceneData()
        {
            return new EndOfBattleSceneData();
        }
        protected virtual void FillSceneData(EndOfBattleSceneData sceneData)
        {
            sceneData.BattleResult = _result;
            // A reward pack that has already been created is opened right away on the end screen.
            sceneData.ImmediatelyOpenPack = _result.InstantiatedReward != null;
        }
        protected abstract void ApplyBattleResults();

        /// <summary>
        /// Creates the scene data through the virtual hooks so subclasses can supply their own type
        /// and fields before the presenter shows it.
        /// </summary>
        public void BattleEndAnimationEnded()
        {
            var sceneData = CreateSceneData();
            FillSceneData(sceneData);
            battlePresenter.ShowBattleResult(sceneData);
        }

        /// <summary>
        /// Each power is resolved for the player first and then for the opponent, and revives come
        /// before drains and ambushes.
        /// </summary>
        protected void ProcessActions()
        {
            ClaimRevives(Player);
            ClaimRevives(Opponent);
            ClaimDrains(Player);
            ClaimDrains(Opponent);
            ClaimAmbushes(Player);
            ClaimAmbushes(Opponent);
        }

        /// <summary>
        /// Every card whose revive claim succeeds this frame adds its level-based revive amount to
        /// the owning player's health.
        /// </summary>
        protected void ClaimRevives(BattlePlayer player)
        {
            for (int i = 0; i < player.Table.Length; i++)
            {
                var card = player.Table[i];
                if (card == null)
                {
                    continue;
                }
                if (card.ClaimRevive())
                {
                    player.CurrentHealth += card.Properties.GetReviveAmountAtLevel(card.Level);
                    BattlePresenter.ReceivePlayerHealth(player);
                    BattlePresenter.UpdateSpecialPowerMarkers(player.IsPlayer, i);
                    BattlePresenter.UseRevive(player.IsPlayer, i);
                }
            }
        }

        /// <summary>
        /// Drains from this side's cards lower the other side's energy, and the presenter shows the
        /// loss once per call however many cards drained.
        /// </summary>
        protected void ClaimDrains(BattlePlayer player)
        {
            // limit energy loss per frame so cards will
            // drain instead of energy dropping immediately
            var energyClaimed = false;
            var otherPlayer = OpponentOf(player);
            // The floor is 0 when the other side has positive energy, or its current value when it
            // is already negative. Example: energy 3 with a drain of 5 ends at 0, and energy -1
            // stays at -1.
            var minEnergy = Mathf.Min(0, otherPlayer.CurrentEnergy);

            for (int i = 0; i < player.Table.Length; i++)
            {
                var card = player.Table[i];
                if (card == null)
                {
                    continue;
                }
                if (card.ClaimDrain())
                {
                    otherPlayer.CurrentEnergy = Mathf.Max(minEnergy, otherPlayer.CurrentEnergy - card.Properties.DrainAmount);
                    BattlePresenter.UpdateSpecialPowerMarkers(player.IsPlayer, i);
                    energyClaimed = true;
                }
            }

            if (energyClaimed)
            {
                BattlePresenter.RemovePlayerEnergy(otherPlayer);
            }
        }

        /// <summary>
        /// Only refreshes markers when an ambush is claimed; the ambush effect itself lives in the
        /// card.
        /// </summary>
        protected void ClaimAmbushes(BattlePlayer player)
        {
            for (int i = 0; i < player.Table.Length; i++)
            {
                var card = player.Table[i];
                if (card == null)
                {
                    continue;
                }
                if (card.ClaimAmbush())
                {
                    BattlePresenter.UpdateSpecialPowerMarkers(player.IsPlayer, i);
                }
            }
        }

        /// <summary>
        /// Each direction value is used as an offset from the damaged slot to find a neighbour that
        /// may heal it. Heals are added to the card one by one, and the presenter shows their total
        /// once.
        /// </summary>
        protected void CheckForHeals(BattlePlayer battlePlayer, int defendingTableIndex, BattleCard defendingCard)
        {           
            var healAmount = 0f;

            foreach (CardProperties.Direction direction in Enum.GetValues(typeof(CardProperties.Direction)))
            {
                var healIndex = defendingTableIndex + (int) direction;
                // Slots run from 0 to 2, so offsets that leave the three-slot table are skipped.
                if (healIndex < 0 || healIndex >= 3) continue;

                var card = battlePlayer.Table[healIndex];
                if (card != null)
                {
                    var healed = card.ClaimHeal(healIndex, defendingTableIndex);
                    if (healed)
                    {
                        var amount = card.HealAmount;
                        healAmount += amount;
                        Debug.LogFormat("{0} healed {1} for {2} HP", healIndex, defendingTableIndex, amount);
                        defendingCard.CurrentHealth += amount;
                        battlePresenter.GiveHeal(battlePlayer, healIndex, defendingTableIndex);
                        battlePresenter.UpdateHealMarkers(battlePlayer == Player, healIndex);
                    }
                }
            }

            // The total heal is shown only when some heal actually happened.
            if (!Mathf.Approximately(healAmount, 0f))
            {
                battlePresenter.ReceiveHeal(battlePlayer, defendingTableIndex, healAmount);
            }
        }

        /// <summary>
        /// Both sides gain energy before the AI is told about it, so the AI sees the new values.
        /// </summary>
        protected void IncreaseEnergy()
        {
            IncreaseEnergyOfPlayer(Player);
            IncreaseEnergyOfPlayer(Opponent);
            AiController.NotifyEnergyIncreased();
        }

        /// <summary>
        /// Gain equals the rate times the scaled frame time. Example: 0.5 per second over 0.02
        /// seconds gives 0.01, or 0.02 when energized. No upper cap is applied here.
        /// </summary>
        protected void IncreaseEnergyOfPlayer(BattlePlayer player)
        {
            var energyForTimestep = player.EnergyGainPerSecond*DeltaTime;
            var energized = IsEnergized(player);
            if (energized)
            {
                energyForTimestep *= 2;
            }

            player.CurrentEnergy += energyForTimestep;
        }

        /// <summary>
        /// The loop does not stop at the first hit, so every card whose energize claim succeeds
        /// this frame spends it and updates its markers. A card already energizing also makes the
        /// result true.
        /// </summary>
        protected bool IsEnergized(BattlePlayer player)
        {
            var result = false;
            for (var i = 0; i < player.Table.Length; i++)
            {
                var card = player.Table[i];
                if (card != null)
                {
                    if (card.ClaimEnergize())
                    {
                        battlePresenter.UpdateSpecialPowerMarkers(card.IsPlayerCard, i);
                        battlePresenter.EnergizePlayed();
                        result = true;
                    }
                    else if (card.IsEnergizing())
                    {
                        result = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Card timers advance by the scaled, pause-aware DeltaTime rather than real frame time.
        /// </summary>
        protected void UpdateCardTimers()
        {
            foreach (var card in TableCards)
            {
                card.UpdateTime(DeltaTime);
            }
        }

        protected void ShowPlayerDrawsCard(int index, PlayerCard card)
        {
            // The presenter gets a copy of the current stack along with the drawn card.
            battlePresenter.PlayerTakesCard(index, card, Player.Stack.ToArray());
            NotifyPlayerDrewCard(index, card);
        }

        protected void ShowPlayerMovesHandCard(int fromIndex, int toIndex, PlayerCard card)
        {
            battlePresenter.PlayerMovesHandCard(fromIndex, toIndex, card);
        }

        protected void NotifyPlayerDrewCard(int index, PlayerCard card)
        {
            FireOnPlayerDrewCardEvent(index);
        }

        protected void NotifyOpponentDrewCard(int index, PlayerCard card)
        {
            FireOnOpponentDrewCardEvent(index);
        }

        /// <summary>
        /// Only a deployed card whose attack has cooled down starts attacks, one for each of its
        /// attack directions that lands on the table.
        /// </summary>
        private void StartAttackIfPossible(int index, BattlePlayer player)
        {
            var card = player.Table[index];
            if (card == null || !card.IsDeploymentComplete || !card.IsAttackCooledDown)
            {
                return;
            }

            foreach (CardProperties.Direction direction in card.OriginalCard.AttackDirections)
            {
                // Opposite sides face each other in mirror image, so the player adds the direction
                // offset and the opponent subtracts it. Example: an offset of 1 from slot 0
                // targets slot 1 for the player, but gives -1 for the opponent, which is skipped.
                var targetIndex = player == Player ? index + (int) direction : index - (int) direction;
                if (targetIndex < 0 || targetIndex >= 3)
                {
                    continue;
                }

                AddAttack(player, card, index, targetIndex);
            }
        }

        /// <summary>
        /// Only attacks aimed at a card can trigger rampage. Rampage attacks aim at the player, so
        /// they never set off another rampage.
        /// </summary>
        private void TriggerRampageIfPossible(PendingAttack finishedAttack)
        {
            if (finishedAttack.AttackingCard.HasRampageTrait && !finishedAttack.IsAttackingPlayer && (finishedAttack.Damage > finishedAttack.CardHealthAtImpact))
            {
                AddRampageAttack(finishedAttack);
            }
        }

        /// <summary>
        /// The target card is taken when the attack starts, and an empty target slot makes this an
        /// attack on the player. Stun and poison are decided now from the attacker's remaining
        /// charges.
        /// </summary>
        private void AddAttack(BattlePlayer player, BattleCard attackingCard, int index, int targetIndex)
        {
            var defendingCard = OpponentOf(player).Table[targetIndex];

            var attack = new PendingAttack
            {
                Attacker = player,
                Defender = OpponentOf(player),
                FromIndex = index,
                ToIndex = targetIndex,
                StartTime = CurrentTime,
                AttackingCard = attackingCard,
                DefendingCard = defendingCard,
                StunDefender = attackingCard.HasStunLeft,
                PoisonDefender = attackingCard.HasPoisonLeft,
                IsAttackingPlayer = defendingCard == null
            };
            _pendingAttacks.Add(attack);
            // The card's attack is started as soon as the attack is queued, and the presenter
            // plays the poison or the plain attack animation.
            attackingCard.StartAttack(float.NaN);

            if (attack.PoisonDefender)
            {
                battlePresenter.DoPoisonDamage(player, index, targetIndex);
            }
            else
            {
                battlePresenter.DoDamage(player, index, targetIndex);
            }
        }

        /// <summary>
        /// A rampage follow-up starts at the current time from the same slots and always hits the
        /// defending player.
        /// </summary>
        private void AddRampageAttack(PendingAttack attack)
        {
            var rampageAttack = new RampageAttack
            {
                Attacker = attack.Attacker,
                Defender = attack.Defender,
                FromIndex = attack.FromIndex,
                ToIndex = attack.ToIndex,
                StartTime = CurrentTime,
                AttackingCard = attack.AttackingCard,
                CardHealthAtImpact = attack.CardHealthAtImpact,
                IsAttackingPlayer = true
            };
            _pendingAttacks.Add(rampageAttack);
            battlePresenter.ShowRampageAttack(rampageAttack.Defender, rampageAttack.ToIndex);
        }

        /// <summary>
        /// Queues the next tick of a damage-over-time effect; a null effect queues nothing.
        /// </summary>
        private void AddRecurringAttack(PendingAttack attack, DamageOverTime damageOverTime)
        {
            if (damageOverTime == null) return;

            // The original target card and start time are kept so the next tick can detect a
            // changed slot. Stun and poison are off so they are not applied again.
            var recurringAttack = new RecurringAttack
            {
                Attacker = attack.Attacker,
                AttackingCard = attack.AttackingCard,
                DefendingCard = attack.DefendingCard,
                Defender = attack.Defender,
                FromIndex = attack.FromIndex,
                IsAttackingPlayer = attack.IsAttackingPlayer,
                StartTime = attack.StartTime,
                ToIndex = attack.ToIndex,
                DamageOverTime = damageOverTime,
                StunDefender = false,
                PoisonDefender = false
            };
            _pendingAttacks.Add(recurringAttack);
        }

        /// <summary>
        /// Setting the current value again does nothing and fires no event.
        /// </summary>
        private void SetPaused(bool paused)
        {
            if (_paused != paused)
            {
                _paused = paused;
                OnBattlePausedEvent.Fire(_paused);
            }
        }

        #endregion Core

        #region Event Firing

        /// <summary>
        /// Each Fire helper raises one event through the TCG.ExtensionMethods Fire extension with
        /// the arguments it was given.
        /// </summary>
        protected void FireOnBattleWillStartEvent()
        {
            OnBattleWillStartEvent.Fire();
        }

        protected void FireOnBattleDidStartEvent()
        {
            OnBattleDidStartEvent.Fire();
        }

        protected void FireOnBattleDidEndEvent()
        {
            OnBattleDidEndEvent.Fire();
        }

        protected void FireOnPlayerDrewCardEvent(int handIndex)
        {
            OnPlayerDrewCardEvent.Fire(handIndex);
        }

        protected void FireOnPlayerCardPlayedEvent(int tableIndex)
        {
            OnPlayerCardPlayedEvent.Fire(tableIndex);
        }

        protected void FireOnOpponentDrewCardEvent(int handIndex)
        {
            OnOpponentDrewCardEvent.Fire(handIndex);
        }

        protected void FireOnOpponentCardPlayedEvent(int tableIndex)
        {
            OnOpponentCardPlayedEvent.Fire(tableIndex);
        }

        protected void FireOnAttacksProcessedEvent(List<PendingAttack> processedAttacks)
        {
            OnAttacksProcessedEvent.Fire(processedAttacks);
        }

        protected void FireOnCardsDiedEvent(List<CardDiedEvent> cardsThatDied)
        {
            OnCardsDiedEvent.Fire(cardsThatDied);
        }

        #endregion Event Firing
    }
}
