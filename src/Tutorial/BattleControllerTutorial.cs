/*
 * Battle controller for tutorial battles. SetupBattle builds both players from a tutorial script,
 * and StartBattle defers the real start and hands control to that script. The script then draws
 * cards through the public Draw and Fill methods, because the usual initial draw is suppressed.
 * Each processed attack is re-announced to listeners after the attacking card's attack duration.
 * When the script ends, ApplyResultsAndLoadMainScene grants a tutorial card pack and loads the
 * main scene on the card collection.
 */
using System;
using System.Collections.Generic;
using TCG.Battle.Card;
using TCG.CardPacks;
using TCG.Controller;
using TCG.Model;
using TCG.Properties;
using TCG.SceneLoading;
using TCG.UI;
using TCG.Utilities;
using UnityEngine;

namespace TCG.Tutorial
{
    public class BattleControllerTutorial : BattleControllerBase
    {
        /// <summary>
        /// Invoked when the animation of a card attack has finished.
        /// Allows the presenter to play a hit reaction animation.
        /// </summary>
        public event Action<PendingAttack> OnAttackAnimationFinishedEvent;

        public BattleTutorialBase Tutorial { get; private set; }

        public bool PlayerWon
        {
            get { return _result.PlayerWon; }
        }

        /// <summary>
        /// Null when the AI controller isn't an AiControllerTutorial, in which case SetupBattle
        /// fails at SetAiProperties.
        /// </summary>
        public AiControllerTutorial TutorialAi
        {
            get { return AiController as AiControllerTutorial; }
        }

        public void SetupBattle(BattleTutorialBase tutorial)
        {
            Tutorial = tutorial;
            // The players must exist before the start energy is adjusted and the AI is configured,
            // so this call comes first.
            SetupBattleWithPlayers(Tutorial.CreateTutorialPlayer(), Tutorial.CreateTutorialOpponent());
            Tutorial.ModifyPlayerStartEnergy(Player);
            TutorialAi.SetAiProperties(Tutorial.GetAiProperties());
            MayShowCardInfoAlert = false;
            BattlePresenter.SetBackgroundIndex(0);
        }

        public override void StartBattle()
        {
            OnAttacksProcessedEvent += OnAttacksStarted;
            UpdateUI();
            // Neither side draws by itself from here on. DrawPlayerCard and DrawOpponentCard can
            // still draw by passing ignoreCanDraw.
            Player.CanDrawCards = false;
            Opponent.CanDrawCards = false;

            // The base start and the script hookup run together through InvokeAction with 1f
            // rather than in this call. This way the script subscribes to the battle events in the
            // same step that starts the battle.
            StartCoroutine(Invoker.ActionRoutine.InvokeAction(() =>
            {
                base.StartBattle();
                Tutorial.OnBattleStarted(this);
            }, 1f));
        }

        protected override void EndBattle()
        {
            base.EndBattle();
            // The base end runs first. Then the attack handler is removed and the script is told,
            // which lets it unsubscribe and advance a step that waits for the battle's end.
            OnAttacksProcessedEvent -= OnAttacksStarted;
            Tutorial.OnBattleEnded();
        }

        public override void DrawInitialCards()
        {
            // We don't want to draw cards in the tutorial
        }

        public void ApplyResultsAndLoadMainScene()
        {
            FillBattleResult();
            ApplyBattleResults();
            EndOfBattleSceneData sceneData = new EndOfBattleSceneData
            {
                ImmediatelyOpenPack = true,
                BattleResult = _result,
                AskForLocalNotificationPermission = false,
                TargetView = ViewController.ViewType.CardCollection
            };
            RegularLoader.LoadScene("Main", sceneData);
        }

        /// <summary>
        /// Replaces the base result handling. Only the reward is applied, and nothing happens if no
        /// reward was created.
        /// </summary>
        protected override void ApplyBattleResults()
        {
            if (_result.InstantiatedReward != null)
            {
                _result.InstantiatedReward.Apply();
            }
        }

        protected override void FillBattleResult()
        {
            // The result always grants a Tutorial1 card pack, whether or not the player won.
            _result.DidHaveUnusedSlot = true;
            _result.RewardType = CardPackType.Tutorial1;
            _result.InstantiatedReward = CardPackRootController.CreateTutorialCardPack(_result.RewardType);
        }

        protected override void FillSceneData(EndOfBattleSceneData sceneData)
        {
            base.FillSceneData(sceneData);
            sceneData.TargetView = ViewController.ViewType.CardCollection;
        }

        private void OnAttacksStarted(List<PendingAttack> attacks)
        {
            foreach (PendingAttack attack in attacks)
            {
                // Each closure gets its own attack because foreach declares a fresh variable per
                // iteration. Each call is scheduled with that card's AttackDurationInSeconds.
                StartCoroutine(Invoker.ActionRoutine.InvokeAction(
                    () => { FireOnAttackAnimationFinishedEvent(attack); },
                    attack.AttackingCard.AttackDurationInSeconds));
            }
        }


        public void FillPlayerHand()
        {
            Player.DrawCards(ShowPlayerDrawsCard, ShowPlayerMovesHandCard);
        }

        public void FillOpponentHand()
        {
            Opponent.DrawCardsUnsorted(NotifyOpponentDrewCard);
        }

        /// <summary>
        /// ignoreCanDraw selects the draw calls that don't consult the can-draw state. unsorted
        /// selects the variants that take only the draw callback and skip the hand-move callback.
        /// </summary>
        public void DrawPlayerCard(int slot, bool ignoreCanDraw = false, bool unsorted = false)
        {
            if (ignoreCanDraw)
            {
                if (unsorted)
                {
                    Player.DrawCardUnsorted(slot, ShowPlayerDrawsCard);
                }
                else
                {
                    Player.DrawCard(slot, ShowPlayerDrawsCard, ShowPlayerMovesHandCard);
                }
            }
            else
            {
                if (unsorted)
                {
                    Player.DrawCardIfPossibleUnsorted(slot, ShowPlayerDrawsCard);
                }
                else
                {
                    Player.DrawCardIfPossible(slot, ShowPlayerDrawsCard, ShowPlayerMovesHandCard);
                }
            }
        }

        public void DrawOpponentCard(int slot, bool ignoreCanDraw = false)
        {
            if (ignoreCanDraw)
            {
                Opponent.DrawCardUnsorted(slot, NotifyOpponentDrewCard);
            }
            else
            {
                Opponent.DrawCardIfPossibleUnsorted(slot, NotifyOpponentDrewCard);
            }
        }

        protected void FireOnAttackAnimationFinishedEvent(PendingAttack attack)
        {
            OnAttackAnimationFinishedEvent.Fire(attack);
        }
    }
}
