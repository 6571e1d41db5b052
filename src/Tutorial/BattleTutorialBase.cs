/*
 * Base for scripted tutorial battles, built as a step machine. A subclass arms one-shot triggers
 * with the GoToNextStepWhen methods. OnBattleStarted subscribes the handlers below to battle
 * controller and presenter events, and when a matching event arrives, the handler disarms its
 * trigger and calls the subclass's GoToNextStep. The helpers show hint texts at named anchors,
 * steer the opponent's plays and show card info alerts. Further helpers end the tutorial by
 * restarting, moving on, or granting a card pack and loading the main scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXBERO.AlertSystem;
using IXBERO.Localization;
using TCG.Battle;
using TCG.Battle.Card;
using TCG.Controller;
using TCG.Model;
using TCG.Properties;
using TCG.SceneLoading;
using TCG.UI;
using UnityEngine;

namespace TCG.Tutorial
{
    public abstract class BattleTutorialBase : TutorialBase
    {
        /// <summary>
        /// Assigned only in OnBattleStarted. Player, Opponent, BattlePresenter and the scene-ending
        /// helpers read it, so they fail before the battle has started.
        /// </summary>
        protected BattleControllerTutorial _battleController;

        private bool _nextStepWhenPlayerPlaysCard;
        private bool _nextStepWhenOpponentPlaysCard;
        private bool _pauseWhenOpponentPlaysCard;
        private bool _nextStepWhenCardAttacks;
        /// <summary>
        /// This field and _dyingCardPlayer name the side whose attack or death releases the
        /// matching trigger, so each trigger watches only one side at a time.
        /// </summary>
        private BattlePlayer _attackingCardPlayer;
        private bool _nextStepWhenCardDies;
        private bool _nextStepWhenBattleEnded;
        private bool _nextStepWhenPlayerDrawsCard;
        private bool _nextStepWhenOpponentDrawsCard;
        private BattlePlayer _dyingCardPlayer;
        private Alert _cardInfoAlert;

        public BattleTutorialBase(TutorialController controller, BattleTutorialProperties properties) : base(
            controller)
        {
            Properties = properties;
        }

        protected BattlePlayer Player
        {
            get { return _battleController.Player; }
        }

        protected BattlePlayer Opponent
        {
            get { return _battleController.Opponent; }
        }

        protected BattlePresenter BattlePresenter
        {
            get { return _battleController.BattlePresenter; }
        }

        public BattleTutorialProperties Properties { get; protected set; }

        /// <summary>
        /// Disarms the player-card, attack, death, battle-end and draw triggers and clears the
        /// watched sides. The opponent-play and pause flags keep their values.
        /// </summary>
        protected virtual void ResetTutorial()
        {
            _nextStepWhenPlayerPlaysCard = false;
            _nextStepWhenCardAttacks = false;
            _attackingCardPlayer = null;
            _nextStepWhenCardDies = false;
            _nextStepWhenBattleEnded = false;
            _nextStepWhenPlayerDrawsCard = false;
            _nextStepWhenOpponentDrawsCard = false;
            _dyingCardPlayer = null;
        }

        public abstract AIProperties GetAiProperties();

        public virtual void ModifyPlayerStartEnergy(BattlePlayer player)
        {
        }

        public virtual void OnBattleStarted(BattleControllerTutorial battleController)
        {
            // The controller is stored first because the BattlePresenter property reads it a few
            // lines below. StartBattleScript runs last, so the script's first step already has
            // every handler attached.
            _battleController = battleController;
            _battleController.OnPlayerCardPlayedEvent += OnPlayerCardPlayed;
            _battleController.OnOpponentCardPlayedEvent += OnOpponentCardPlayedModel;
            BattlePresenter.OpponentPlayAnimationFinishedEvent += OnOpponentCardPlayed;
            _battleController.OnAttacksProcessedEvent += OnAttacksProcessed;
            _battleController.OnCardsDiedEvent += OnCardsDefeated;
            _battleController.OnPlayerDrewCardEvent += OnPlayerCardDrawn;
            _battleController.OnOpponentDrewCardEvent += OnOpponentCardDrawn;
            StartBattleScript();
        }

        public virtual void OnBattleEnded()
        {
            _battleController.OnPlayerCardPlayedEvent -= OnPlayerCardPlayed;
            _battleController.OnOpponentCardPlayedEvent -= OnOpponentCardPlayedModel;
            BattlePresenter.OpponentPlayAnimationFinishedEvent -= OnOpponentCardPlayed;
            _battleController.OnAttacksProcessedEvent -= OnAttacksProcessed;
            _battleController.OnCardsDiedEvent -= OnCardsDefeated;
            _battleController.OnPlayerDrewCardEvent -= OnPlayerCardDrawn;
            _battleController.OnOpponentDrewCardEvent -= OnOpponentCardDrawn;
            // Handlers are removed first and a pending battle-end trigger fires afterwards, so the
            // final step runs with no battle events reaching this object.
            if (_nextStepWhenBattleEnded)
            {
                _nextStepWhenBattleEnded = false;
                GoToNextStep();
            }
        }


        public virtual void OnPlayerCardPlayed(int tableIndex)
        {
            if (_nextStepWhenPlayerPlaysCard)
            {
                // Each handler clears its flag before calling GoToNextStep. A step that re-arms
                // the same trigger therefore keeps it armed instead of having it cleared
                // afterwards.
                _nextStepWhenPlayerPlaysCard = false;
                GoToNextStep();
            }
        }

        /// <summary>
        /// Opponent plays are handled in two stages. The model event can pause the battle as soon
        /// as the card is played, while this presenter callback advances the step only after the
        /// play animation finishes.
        /// </summary>
        public virtual void OnOpponentCardPlayed(BattleCardPresenter presenter, int tableIndex)
        {
            if (_nextStepWhenOpponentPlaysCard)
            {
                _nextStepWhenOpponentPlaysCard = false;
                GoToNextStep();
            }
        }

        public void OnOpponentCardPlayedModel(int tableIndex)
        {
            if (_pauseWhenOpponentPlaysCard)
            {
                _pauseWhenOpponentPlaysCard = false;
                PauseBattle();
            }
        }

        public void OnAttacksProcessed(List<PendingAttack> attacks)
        {
            if (_nextStepWhenCardAttacks)
            {
                // Advances only if one of the processed attacks came from the watched side.
                // Otherwise the trigger stays armed for a later round.
                PendingAttack attack = attacks.Find(x => x.Attacker == _attackingCardPlayer);
                if (attack != null)
                {
                    _nextStepWhenCardAttacks = false;
                    GoToNextStep();
                }
            }
        }

        public void OnCardsDefeated(List<CardDiedEvent> dieEvents)
        {
            if (_nextStepWhenCardDies)
            {
                // As with attacks, a batch of deaths with none from the watched side leaves the
                // trigger armed.
                CardDiedEvent dieEvent = dieEvents.Find(x => x.Player == _dyingCardPlayer);
                if (dieEvent != null)
                {
                    _nextStepWhenCardDies = false;
                    GoToNextStep();
                }
            }
        }

        public void OnPlayerCardDrawn(int handIdex)
        {
            if (_nextStepWhenPlayerDrawsCard)
            {
                _nextStepWhenPlayerDrawsCard = false;
                GoToNextStep();
            }
        }

        public void OnOpponentCardDrawn(int handIdex)
        {
            if (_nextStepWhenOpponentDrawsCard)
            {
                _nextStepWhenOpponentDrawsCard = false;
                GoToNextStep();
            }
        }

        protected void ShowTextInBattleCenter(Localization.RawString text, bool playSound = false)
        {
            // The text helpers differ only in the anchor name passed to ShowText.
            ShowText(text, "battleViewCenter", false, playSound, true);
        }

        protected void ShowTextOnOpponent(Localization.RawString text, bool playSound = false)
        {
            ShowText(text, "onOpponentTableCards", false, playSound, true);
        }

        protected void ShowTextOnPlayer(Localization.RawString localizationKey, bool playSound = false)
        {
            ShowText(localizationKey, "onPlayerTableCards", false, playSound, true);
        }

        protected void ShowTextBelowInfoAlert(Localization.RawString localizationKey, bool playSound = false)
        {
            ShowText(localizationKey, "belowInfoCard", false, playSound, true);
        }


        protected void ShowTextBelowDeck(Localization.RawString localizationKey, bool playSound = false)
        {
            ShowText(localizationKey, "belowDeck", false, playSound, true);
        }

        protected Localization.RawString GetPlayerHandCardName(int handIndex)
        {
            // The slot must hold a card. Empty hand and table slots are null, and reading
            // Properties from one throws.
            return CalrofenLocalizations.GetCardName(Player.Hand[handIndex].Properties);
        }

        protected Localization.RawString GetPlayerTableCardName(int handIndex)
        {
            return CalrofenLocalizations.GetCardName(Player.Table[handIndex].Properties);
        }

        protected void ShowDragAnimation(int tableIndex)
        {
            // Only slot indexes 1 and 2 have a drag animation. Index 1 shows the first, index 2
            // the second, and any other value hides both.
            Presenter.SetDragAnimationToSlot1Visible(tableIndex == 1);
            Presenter.SetDragAnimationToSlot2Visible(tableIndex == 2);
        }

        protected void HideDragAnimations()
        {
            Presenter.SetDragAnimationToSlot1Visible(false);
            Presenter.SetDragAnimationToSlot2Visible(false);
        }

        protected abstract void GoToNextStep();

        protected void RestartTutorial()
        {
            // Restart and continue both reload BattleView with no scene data. They differ only in
            // the first EndTutorial argument.
            EndTutorial(false, true);

            RegularLoader.LoadScene("BattleView", null);
        }

        protected void ContinueWithNextBattleTutorial()
        {
            EndTutorial(true, true);
            RegularLoader.LoadScene("BattleView", null);
        }

        protected abstract void StartBattleScript();

        protected void GiveCardPackAndContinueToGame()
        {
            EndTutorial(true, true);
            // The tutorial is ended before the controller applies the results and leaves the
            // scene.
            _battleController.ApplyResultsAndLoadMainScene();
        }

        protected void ShowMinimalCardInfoAlert(CardProperties card, int level)
        {
            // The alert reference is captured in the show callback, so HideMinimalCardInfoAlert
            // works only after that callback has run. Before then, _cardInfoAlert is null or still
            // holds the previous alert.
            AlertController.Instance.Show<MinimalCardInfoAlert>(alert =>
            {
                _cardInfoAlert = alert;
                alert.Init(card, level);
            });
        }

        protected void HideMinimalCardInfoAlert(Action onHiddenCallback = null)
        {
            Alert.HiddenEventHandler onHidden = alert =>
            {
                if (onHiddenCallback != null)
                {
                    onHiddenCallback();
                }
            };
            // The hidden handler is attached before Hide, so it is registered even if Hide raises
            // the event at once. A null callback is skipped.
            _cardInfoAlert.AddOnHiddenEvent(onHidden);
            _cardInfoAlert.Hide();
        }

        protected void PlayOpponentCard(int handIndex = -1, int tableIndex = -1)
        {
            List<int> possibleSlots = new List<int>();

            // -1 means pick at random: the hand index among occupied slots and the table index
            // among empty ones. Indexes given explicitly are passed on unchecked.
            if (handIndex == -1)
            {
                for (int i = 0, n = Opponent.Hand.Length; i < n; ++i)
                {
                    if (Opponent.Hand[i] != null)
                    {
                        possibleSlots.Add(i);
                    }
                }

                if (possibleSlots.Count == 0)
                {
                    Debug.LogWarning(GetType().Name + " ordered the opponent to play a card, but " +
                                     "the opponent has no cards in his hand. Ignoring order.");
                    return;
                }

                // Integer Random.Range excludes the maximum. For a hand of [empty, A, B], the
                // slots are [1, 2], and Range(0, 2) returns 0 or 1, so slot 1 or 2 is played.
                handIndex = possibleSlots[UnityEngine.Random.Range(0, possibleSlots.Count)];
                // Cleared so the table search can reuse the same list.
                possibleSlots.Clear();
            }

            if (tableIndex == -1)
            {
                for (int i = 0, n = Opponent.Table.Length; i < n; ++i)
                {
                    if (Opponent.Table[i] == null)
                    {
                        possibleSlots.Add(i);
                    }
                }

                if (possibleSlots.Count == 0)
                {
                    Debug.LogWarning(GetType().Name + " ordered the opponent to play a card, but " +
                                     "the opponent has no empty spots on the table. Ignoring order.");
                    return;
                }

                tableIndex = possibleSlots[UnityEngine.Random.Range(0, possibleSlots.Count)];
                possibleSlots.Clear();
            }

            _battleController.OpponentPlaysCard(handIndex, tableIndex);
        }

        protected void PlayOpponentCardWithTrait(CardProperties.Trait trait, int tableIndex = -1)
        {
            List<int> possibleHandIndexes = new List<int>();

            for (int i = 0, n = Opponent.Hand.Length; i < n; ++i)
            {
                if (Opponent.Hand[i] != null && Opponent.Hand[i].HasTrait(trait))
                {
                    possibleHandIndexes.Add(i);
                }
            }

            if (possibleHandIndexes.Count == 0)
            {
                Debug.LogError(GetType().Name + " ordered the opponent to play a card with " + trait +
                               ", but " +
                               "the opponent has no cards with this trait in his hand. Ignoring order.");
                return;
            }

            // The table index passes through, so -1 still means a random empty table slot. If none
            // is free, PlayOpponentCard logs a warning and the card isn't played.
            PlayOpponentCard(possibleHandIndexes[UnityEngine.Random.Range(0, possibleHandIndexes.Count)], tableIndex);
        }

        public abstract BattlePlayer CreateTutorialPlayer();

        public abstract BattlePlayer CreateTutorialOpponent();

        protected void GoToNextStepWhenPlayerDrawsCard()
        {
            _nextStepWhenPlayerDrawsCard = true;
        }

        protected void GoToNextStepWhenPlayerPlaysCard()
        {
            _nextStepWhenPlayerPlaysCard = true;
        }

        protected void GoToNextStepWhenPlayerCardAttacks()
        {
            _nextStepWhenCardAttacks = true;
            // The attack and death triggers each share one flag. Arming the player variant after
            // the opponent variant switches the watched side rather than adding a second trigger.
            _attackingCardPlayer = Player;
        }

        protected void GoToNextStepWhenOpponentCardAttacks()
        {
            _nextStepWhenCardAttacks = true;
            _attackingCardPlayer = Opponent;
        }

        protected void GoToNextStepWhenPlayerCardDies()
        {
            _nextStepWhenCardDies = true;
            _dyingCardPlayer = Player;
        }

        protected void GoToNextStepWhenOpponentCardDies()
        {
            _nextStepWhenCardDies = true;
            _dyingCardPlayer = Opponent;
        }

        protected void GoToNextStepWhenOpponentPlaysCard()
        {
            _nextStepWhenOpponentPlaysCard = true;
        }

        protected void PauseBattleWhenOpponentPlaysCard()
        {
            // Only pauses the battle, through PauseBattle, when the opponent's next card is
            // played. It doesn't advance a step.
            _pauseWhenOpponentPlaysCard = true;
        }

        protected void GoToNextStepWhenOpponentDrawsCard()
        {
            _nextStepWhenOpponentDrawsCard = true;
        }

        protected void GoToNextStepWhenBattleEnded()
        {
            _nextStepWhenBattleEnded = true;
        }
    }
}
