/*
 * Scripts the second tutorial battle, which teaches the player to counter an opponent card by
 * placing a card opposite it. GoToNextStep walks the Step enum in order; each GoToStep case shows
 * a text or drag hint and registers one trigger, such as a screen click, the opponent drawing or
 * playing a card, an attack, a card dying or the battle ending. The script forces the opponent's
 * moves while the AI stays off, and it steers the player into the middle table slot by locking the
 * two outer slots until the free battle starts. The name of the first opponent card is kept
 * between steps so it can be named again after that card is defeated. At the end the player moves
 * on to the next battle tutorial, or after a loss chooses between restarting and continuing.
 */
using IXBERO;
using IXBERO.AlertSystem;
using IXBERO.Localization;
using TCG.Controller;
using TCG.Model;
using TCG.Properties;
using TCG.SceneLoading;
using TCG.Track;
using UnityEngine;
using UnityEngine.Assertions;
using Invoker;

namespace TCG.Tutorial
{
    public class BattleTutorial_02 : BattleTutorialBase
    {
        // --------------------------------------------------------------------------------
        private enum Step
        {
            /// <summary>
            /// Member order is the script order, since GoToNextStep adds one to the current value.
            /// </summary>
            EnteringBattleView,
            DrawInitialCards,
            OpponentPlaysFirstCard,
            TextOpponentPlayedCard,
            HighlightMiddleTableSlot,
            OpponentCardAttacks,
            OpponentCardHitPlayerCard,
            PlayerCardFightsBack,
            OpponentCardDefeated,
            ExplainDefeatingCards,
            OpponentPlaysSecondCard,
            TextCounterAllOpponentCards,
            RealtimeBattle,
            BattleEnded,
            LeaveScene
        }
        
        // --------------------------------------------------------------------------------
        private Step _step;
        /// <summary>
        /// Localized name of the opponent card played into table slot 1. It is captured when the
        /// card appears, reused after the card has been defeated, and then cleared.
        /// </summary>
        private Localization.RawString _opponentMiddleSlotCardKey;

        // --------------------------------------------------------------------------------
        public BattleTutorial_02(TutorialController controller)
            : base(controller, new BattleTutorialProperties(1))
        {
        }

        // --------------------------------------------------------------------------------
        protected override void ResetTutorial()
        {
            base.ResetTutorial();

            _step = Step.EnteringBattleView;
        }

        // --------------------------------------------------------------------------------
        public override void OnTutorialStarted()
        {
            base.OnTutorialStarted();

            // Resets the step every time the tutorial starts.
            ResetTutorial();
            Tracking.Instance.TrackEvent(EventIDs.TutorialBattleStarted_02);
        }

        // --------------------------------------------------------------------------------
        public override AIProperties GetAiProperties()
        {
            return Properties.AIProperties;
        }

        // --------------------------------------------------------------------------------
        public override BattlePlayer CreateTutorialPlayer()
        {
            return BattlePlayer.CreateTutorialPlayer(Properties);
        }

        // --------------------------------------------------------------------------------
        public override BattlePlayer CreateTutorialOpponent()
        {
            return BattlePlayer.CreateTutorialOpponent(Properties);
        }

        // --------------------------------------------------------------------------------
        protected override void StartBattleScript()
        {
            // The battle starts frozen with the AI off, so every opponent move before the free
            // battle is triggered by the script itself.
            PauseBattle();
            DisableAi();
            EnableScreenClick();

            GoToStep(Step.EnteringBattleView);
        }

        // --------------------------------------------------------------------------------
        protected override void GoToNextStep()
        {
            GoToStep(_step + 1);
        }

        // --------------------------------------------------------------------------------
        private void GoToStep(Step nextStep)
        {
            _step = nextStep;

            switch (_step)
            {
                case Step.EnteringBattleView:
                {
                    ShowTextInBattleCenter(Localization.Key("tutorial_battle_this_time"));
                    RunOnClick(GoToNextStep);
                    // The battle stays paused while the first text waits for a click.
                    PauseBattle();
                    break;
                }
                case Step.DrawInitialCards:
                {
                    // The wait is registered before the draws, so the step advances on the
                    // opponent's draw even if that event fires during the calls just below.
                    GoToNextStepWhenOpponentDrawsCard();

                    // Fills the player's hand and draws two opponent cards, passing 1 and then 0,
                    // the same leading values that PlayOpponentCard(1, 1) and OpponentPlaysCard(0,
                    // 0) use later.
                    _battleController.FillPlayerHand();
                    _battleController.DrawOpponentCard(1, true);
                    _battleController.DrawOpponentCard(0, true);

                    // Give the player all cards again so he can drag them.
                    Player.CanDrawCards = true;
                    Opponent.CanDrawCards = true;
                    break;
                }
                case Step.OpponentPlaysFirstCard:
                {
                    // Registers the wait before forcing the move; the next step reads the card at
                    // the opponent's table slot 1.
                    GoToNextStepWhenOpponentPlaysCard();
                    PlayOpponentCard(1, 1);

                    break;
                }
                case Step.TextOpponentPlayedCard:
                {
                    BattleCard card = Opponent.Table[1];
                    // The name is captured now, while the card is on the table, because
                    // OpponentCardDefeated needs it after the card is gone.
                    _opponentMiddleSlotCardKey = CalrofenLocalizations.GetCardName(card.OriginalCard.Properties);
                    Localization.RawString text = Localization.Format(Localization.Key("tutorial_battle_we_better_counter"), _opponentMiddleSlotCardKey);

                    ShowTextInBattleCenter(text);
                    RunOnClick(GoToNextStep);
                    break;
                }
                case Step.HighlightMiddleTableSlot:
                {
                    // Clicks are off, so only a card played by the player advances. With slots 0
                    // and 2 locked and slot 1 highlighted, the card can only land in the middle,
                    // opposite the opponent's card.
                    DisableScreenClick();
                    HideTexts(true);
                    ShowDragAnimation(1);

                    _battleController.BattlePresenter.SetPlayerTableSlotLocked(0, true);
                    _battleController.BattlePresenter.SetPlayerTableSlotLocked(2, true);

                    _battleController.BattlePresenter.GetPlayerTableSlot(1).SetHighlight(true);

                    GoToNextStepWhenPlayerPlaysCard();
                    break;
                }
                case Step.OpponentCardAttacks:
                {
                    // Removes the highlight and the drag hint, then resumes combat until the
                    // opponent's card attacks.
                    _battleController.BattlePresenter.GetPlayerTableSlot(1).SetHighlight(false);
                    HideDragAnimations();
                    PlayBattle();
                    GoToNextStepWhenOpponentCardAttacks();
                    break;
                }
                case Step.OpponentCardHitPlayerCard:
                {
                    PauseBattle();
                    // Slot 1 is the only slot the player could have used, because of the locks set
                    // in the previous step.
                    BattleCard card = Player.Table[1];
                    ShowTextInBattleCenter(Localization.Format(Localization.Key("tutorial_battle_creature_hit"), CalrofenLocalizations.GetCardName(card.OriginalCard.Properties)));
                    RunOnClick(GoToNextStep);
                    break;
                }
                case Step.PlayerCardFightsBack:
                {
                    HideTexts(true);
                    PlayBattle();
                    // Combat runs until the opponent's card dies rather than waiting for a click.
                    GoToNextStepWhenOpponentCardDies();
                    break;
                }
                case Step.OpponentCardDefeated:
                {
                    PauseBattle();
                    ShowTextInBattleCenter(Localization.Format(Localization.Key("tutorial_battle_your_creature_defeated"), _opponentMiddleSlotCardKey));

                    // Cleared once the name has been shown for the last time.
                    _opponentMiddleSlotCardKey = null;
                    RunOnClick(GoToNextStep);
                    break;
                }
                case Step.ExplainDefeatingCards:
                {
                    ShowTextInBattleCenter(Localization.Key("tutorial_battle_it_is_important"));
                    RunOnClick(GoToNextStep);
                    break;
                }
                case Step.OpponentPlaysSecondCard:
                {
                    GoToNextStepWhenOpponentPlaysCard();
                    // This move goes straight through the battle controller with 0 for both
                    // values, unlike the first move, which went through PlayOpponentCard.
                    _battleController.OpponentPlaysCard(0, 0);

                    break;
                }
                case Step.TextCounterAllOpponentCards:
                {
                    ShowTextInBattleCenter(Localization.Key("tutorial_battle_counter_all_cards_and_attack"));
                    RunOnClick(GoToNextStep);
                    break;
                }
                case Step.RealtimeBattle:
                {
                    Tracking.Instance.TrackEvent(EventIDs.TutorialBattleRealtime);
                    
                    DisableScreenClick();
                    HideTexts(true);
                    HidePointers();

                    PlayBattle();

                    // Allow card to all slots.
                    _battleController.BattlePresenter.SetPlayerTableSlotLocked(0, false);
                    _battleController.BattlePresenter.SetPlayerTableSlotLocked(2, false);

                    // The battle "real-time": the battle continues until the game is won or lost.
                    GoToNextStepWhenBattleEnded();
                    break;
                }
                case Step.BattleEnded:
                {
                    // A win goes to the next battle tutorial on the next click.
                    if (_battleController.PlayerWon)
                    {
                        ShowTextInBattleCenter(Localization.Key("tutorial_battle_proven_yourself_worthy"));
                        RunOnClick(ContinueWithNextBattleTutorial);
                    }
                    else
                    {
                        // After a loss the alert offers restart or continue. It cannot be
                        // cancelled and has no close button, so one of the two buttons must be
                        // pressed.
                        AlertController.Instance.Show<GenericAlert>(alert =>
                        {
                            alert.ConfigureAsDoubleButtonAlert(Localization.Key("tutorial_battle_lost_replay_or_continue")
                                , Localization.Key("restart"), Localization.Key("continue_message_simple")
                                , () => RestartTutorial()
                                , () => ContinueWithNextBattleTutorial()
                            );
                            
                            alert.Cancellable = false;
                            alert.CloseButtonEnabled = false;
                        });
                    }
                    break;
                }
                case Step.LeaveScene:
                {
                    // Passes whether the player won to EndTutorial, then loads the BattleView
                    // scene.
                    EndTutorial(_battleController.PlayerWon, true);
                    RegularLoader.LoadScene("BattleView");
                    break;
                }
            }
        }
    }
}
