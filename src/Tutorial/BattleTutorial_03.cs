/*
 * Scripts the third tutorial battle, which introduces card traits: the opponent plays one card
 * each with fast attack, drain and ambush. GoToNextStep moves through the steps in enum order. The
 * opening step deals both hands and forces the first trait card into play, and each trait card
 * that lands pauses the battle and hands control to the shared trait explanation of the
 * controller's AbilitiesTutorial. That explanation asks for clicks through its WaitForTrigger
 * event and returns control through ExplanationFinished, which moves this script to its next step.
 * OnOpponentCardPlayed keeps the table slot of the latest opponent card for the explanations and
 * texts to read. After the last trait the AI is switched on and the battle runs to its end; the
 * player then gets a card pack and continues, and may restart after a loss.
 */
using Invoker;
using IXBERO.AlertSystem;
using IXBERO.Localization;
using TCG.Battle.Card;
using TCG.Model;
using TCG.Properties;
using TCG.Track;

namespace TCG.Tutorial
{
    public class BattleTutorial_03 : BattleTutorialBase
    {
        /// <summary>
        /// Order matters because GoToNextStep adds one. Initialize is only the value that
        /// ResetTutorial sets; StartBattleScript jumps straight to EnteringBattleView.
        /// </summary>
        private enum Step
        {
            Initialize,
            EnteringBattleView,
            OpponentPlayedCardWithFastAttack,
            ExplainHowToCounterFastAttack,
            PlayerPlaysCardToCounterFastAttack,
            OpponentPlaysCardWithDrain,
            OpponentPlayedCardWithDrain,
            ExplainEnergyAgain,
            OpponentPlaysCardWithAmbush,
            OpponentPlayedCardWithAmbush,
            WaitUntilBattleEnded,
            BattleEnded,
            RestartTutorial,
            ContinueToMainScene
        }

        // --------------------------------------------------------------------------------
        private Step _step;
        /// <summary>
        /// Table index of the most recently played opponent card, set in OnOpponentCardPlayed and
        /// read whenever that card is explained.
        /// </summary>
        private int _opponentTableSlot;
        
        // --------------------------------------------------------------------------------
        public BattleTutorial_03(TutorialController controller)
            : base(controller, new BattleTutorialProperties(2))
        {
        }

        // --------------------------------------------------------------------------------
        protected override void ResetTutorial()
        {
            base.ResetTutorial();

            _step = Step.Initialize;
        }

        // --------------------------------------------------------------------------------
        public override void OnTutorialStarted()
        {
            base.OnTutorialStarted();

            ResetTutorial();
            
            Tracking.Instance.TrackEvent(EventIDs.TutorialBattleStarted_03);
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
            // The battle starts paused with the AI off, so the opponent plays only the trait cards
            // this script chooses.
            PauseBattle();
            DisableAi();
            HideTexts(true);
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
                    HideTexts(true);
                    EnableScreenClick();

                    // Drawing is allowed again for both sides before the hands are dealt.
                    Player.CanDrawCards = true;
                    Opponent.CanDrawCards = true;

                    // Give the player all cards again so he can drag them.
                    for (int i = 0, count = Player.Hand.Length; i < count; ++i)
                    {
                        _battleController.DrawPlayerCard(i, false, true);
                    }

                    // The opponent also gets a full hand now, so we can later reload his hand.
                    _battleController.FillOpponentHand();

                    // Forces a fast-attack card into play, passing 1; the wait and pause
                    // registered just below take effect when the card lands on the table.
                    PlayOpponentCardWithTrait(CardProperties.Trait.FastAttacker, 1);

                    GoToNextStepWhenOpponentPlaysCard();
                    PauseBattleWhenOpponentPlaysCard();
                    break;
                }
                case Step.OpponentPlayedCardWithFastAttack:
                {
                    // This is the only trait explanation with the extensive text; drain and ambush
                    // get the short form.
                    StartTraitsTutorial(CardProperties.Trait.FastAttacker, true);
                    break;
                }
                case Step.ExplainHowToCounterFastAttack:
                {
                    // Builds the counter hint from the fast-attack card's properties, found
                    // through the slot saved when the card was played.
                    ShowTextOnPlayer(SharedKeys.GetTutorialCounterHighAttack(Opponent.Table[_opponentTableSlot].Properties));
                    RunOnClick(GoToNextStep);
                    break;
                }
                case Step.PlayerPlaysCardToCounterFastAttack:
                {
                    HideTexts(true);
                    DisableScreenClick(); // Card dragging should be enabled now.
                    // The hint points at slot 1, but this tutorial locks no slots, so the step
                    // advances on any card the player plays.
                    ShowDragAnimation(1);
                    GoToNextStepWhenPlayerPlaysCard();
                    
                    break;
                }
                case Step.OpponentPlaysCardWithDrain:
                {
                    HideDragAnimations();
                    // Combat resumes for the player's new card. When the delayed drain card lands,
                    // the battle pauses and the next step starts its explanation.
                    PlayBattle();

                    // The computer will determine his move after some seconds but we need to give the player some
                    // time to read the subtitles etc.
                    PlayCardWithTraitDelayed(CardProperties.Trait.Drain, 4f);

                    GoToNextStepWhenOpponentPlaysCard();
                    PauseBattleWhenOpponentPlaysCard();
                    break;
                }
                case Step.OpponentPlayedCardWithDrain:
                {
                    StartTraitsTutorial(CardProperties.Trait.Drain, false);
                    break;
                }
                case Step.ExplainEnergyAgain:
                {
                    // The battle is still paused from the drain card while this text waits for a
                    // click.
                    ShowTextOnPlayer(Localization.Format(Localization.Key("tutorial_battle_timing_is_critical"), SharedKeys.GetCreatureTypePlural()));
                    RunOnClick(GoToNextStep);
                    break;
                }
                case Step.OpponentPlaysCardWithAmbush:
                {
                    HideTexts(true);
                    // Clicks are turned off, so only the opponent's ambush card can advance this
                    // step.
                    DisableScreenClick();
                    
                    PlayBattle();

                    // The computer will determine his move after some seconds but we need to give the player some
                    // time to read the subtitles etc.
                    PlayCardWithTraitDelayed(CardProperties.Trait.Ambush, 4f);

                    GoToNextStepWhenOpponentPlaysCard();
                    PauseBattleWhenOpponentPlaysCard();
                    break;
                }
                case Step.OpponentPlayedCardWithAmbush:
                {
                    // Last trait explanation; when it finishes, the script moves on to
                    // WaitUntilBattleEnded.
                    StartTraitsTutorial(CardProperties.Trait.Ambush, false);
                    break;
                }
                case Step.WaitUntilBattleEnded:
                {
                    HideTexts(true);

                    // This is the first point at which the AI plays on its own; from here the
                    // battle runs without scripted moves until it ends.
                    EnableAi();
                    PlayBattle();
                    GoToNextStepWhenBattleEnded();
                    
                    break;
                }
                case Step.BattleEnded:
                {
                    // A win and the continue button both hand out the card pack and go on to the
                    // game; only a loss offers a restart.
                    if (_battleController.PlayerWon)
                    {
                        ShowTextInBattleCenter(Localization.Key("tutorial_battle_proven_yourself_worthy"));
                        RunOnClick(GiveCardPackAndContinueToGame);
                    }
                    else
                    {
                        AlertController.Instance.Show<GenericAlert>(alert =>
                        {
                            alert.ConfigureAsDoubleButtonAlert(Localization.Key("tutorial_battle_lost_replay_or_continue")
                                , Localization.Key("restart"), Localization.Key("continue_message_simple")
                                , () => RestartTutorial()
                                , () => GiveCardPackAndContinueToGame()
                            );
                            
                            // The alert cannot be dismissed without choosing one of the two
                            // buttons.
                            alert.Cancellable = false;
                            alert.CloseButtonEnabled = false;
                        });
                    }
                    
                    break;
                }
            }
        }
        
        // --------------------------------------------------------------------------------
        private void PlayCardWithTraitDelayed(CardProperties.Trait trait, float delaySeconds)
        {
            // The current step does not wait for the delay; only the opponent's card is held back,
            // and PlayOpponentCardWithTrait then receives -1 as its second value.
            CoroutineRunner.Run(ActionRoutine.InvokeAction(() => PlayOpponentCardWithTrait(trait, -1), delaySeconds));
        }
        
        // --------------------------------------------------------------------------------
        public override void OnOpponentCardPlayed(BattleCardPresenter presenter, int tableIndex)
        {
            // Remember this so we can use it in the dialog.
            _opponentTableSlot = tableIndex;

            // The slot is stored before the base runs, so if the base handling advances the step,
            // the new step already sees this slot.
            base.OnOpponentCardPlayed(presenter, tableIndex);
        }

        // --------------------------------------------------------------------------------
        private void StartTraitsTutorial(CardProperties.Trait trait, bool showExtensiveExplanation)
        {
            // Hands the opponent card at the saved slot to the controller's AbilitiesTutorial.
            // Both handlers are attached before StartExplanation, so even a request raised while
            // the explanation starts reaches them.
            AbilitiesTutorial abilitiesTutorial = Controller.AbilitiesTutorial;
            AbilitiesTutorial.TraitExplanationState state = abilitiesTutorial.InitTraitExplanation(trait, Opponent.Table[_opponentTableSlot].OriginalCard, _opponentTableSlot, showExtensiveExplanation);
            state.WaitForTrigger += OnTraitExplanationClickNeeded;
            state.ExplanationFinished += OnTraitExplanationFinished;
            state.StartExplanation();
        }

        // --------------------------------------------------------------------------------
        private void OnTraitExplanationClickNeeded(AbilitiesTutorial.TraitExplanationState state)
        {
            // Each click the explanation asks for advances the explanation's own steps, not this
            // tutorial's.
            RunOnClick(state.GoToNextStep);
        }

        // --------------------------------------------------------------------------------
        private void OnTraitExplanationFinished(AbilitiesTutorial.TraitExplanationState state)
        {
            // When the explanation ends, control returns to this script's step sequence.
            GoToNextStep();
        }
    }
}
