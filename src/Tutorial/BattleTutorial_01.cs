/*
 * Scripts the first tutorial battle as a step machine over the Step enum. StartBattleScript pauses
 * the battle, switches off the AI and enables screen clicks, then enters the first step. Each case
 * of GoToStep sets up texts, pointers or a card info alert and registers one trigger that later
 * calls GoToNextStep, which moves to the next enum member; the trigger is a screen click, the
 * alert closing, a card being played, an attack or the battle ending. The battle stays paused
 * while the player reads and runs only in steps that wait on combat. OnPlayerCardPlayed keeps the
 * first table slot the player used, and the last step ends the tutorial and reloads the battle
 * scene.
 */
using IXBERO;
using IXBERO.Localization;
using TCG.Battle.Card;
using TCG.Controller;
using TCG.Model;
using TCG.Properties;
using TCG.SceneLoading;
using TCG.Track;
using IXBERO.AlertSystem;
using UnityEngine;
using UnityEngine.Assertions;

namespace TCG.Tutorial
{
    /// <summary>
    /// Player, opponent and AI setup all come from the Properties that the base constructor
    /// receives, built here from BattleTutorialProperties(0); the other battle tutorials pass 1 and
    /// 2.
    /// </summary>
    public class BattleTutorial_01 : BattleTutorialBase
    {
        // --------------------------------------------------------------------------------
        private enum Step
        {
            /// <summary>
            /// Member order is the script order: GoToNextStep adds one to the current value, so
            /// inserting, removing or reordering members changes the flow. Adding one past
            /// LeaveScene gives a value that no case matches, so nothing would happen.
            /// </summary>
            EnteringBattleView,
            ShowDetailedPlayerCard,
            PointToEnergyCost,
            PointToDamage,
            PointToHealth,
            HideDetailedPlayerCard,
            PointToOpponentHealth,
            TellPlayerThatCardsCostEnergy,
            ShowDragAnimation,
            ShowSpentPlayerEnergy,
            TellPlayerAboutEnergyRegain,
            PlayerCardAttacks,
            PlayerCardDealtDamageToOpponent,
            RealtimeBattle,
            BattleEnded,
            LeaveScene
        }

        // --------------------------------------------------------------------------------
        private Step _step;
        /// <summary>
        /// Table slot of the first card the player put down, or -1 until one is recorded;
        /// ResetTutorial sets it and ShowDragAnimation reads it.
        /// </summary>
        private int _firstPlayerCardPosition;
        
        // --------------------------------------------------------------------------------
        public BattleTutorial_01(TutorialController controller)
            : base(controller, new BattleTutorialProperties(0))
        {
        }

        // --------------------------------------------------------------------------------
        protected override void ResetTutorial()
        {
            base.ResetTutorial();

            _step = Step.EnteringBattleView;
            // -1 marks that no card has been recorded yet; OnPlayerCardPlayed stores a slot only
            // while this value is still in place.
            _firstPlayerCardPosition = -1;
        }

        // --------------------------------------------------------------------------------
        public override void OnTutorialStarted()
        {
            base.OnTutorialStarted();

            // Called after the base start hook, so the step and the remembered slot are cleared
            // every time the tutorial starts.
            ResetTutorial();
            Tracking.Instance.TrackEvent(EventIDs.TutorialBattleStarted_01);
        }

        // --------------------------------------------------------------------------------
        public override AIProperties GetAiProperties()
        {
            // The AI settings, the player and the opponent are all built from the same tutorial
            // Properties.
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
            // The battle starts frozen with the AI off, so nothing moves until a step calls
            // PlayBattle; clicks are enabled because the early steps advance on a screen tap.
            PauseBattle();
            DisableAi();
            HideTexts(true);
            EnableScreenClick();

            GoToStep(Step.EnteringBattleView);
        }
 
        // --------------------------------------------------------------------------------
        public override void ModifyPlayerStartEnergy(BattlePlayer player)
        {
            // The player starts with a full energy bar instead of the normal start amount; later
            // steps point at this bar to show a played card's cost being taken from it.
            player.CurrentEnergy = player.MaxEnergy;
        }
        
        // --------------------------------------------------------------------------------
        protected override void GoToNextStep()
        {
            // Depends on enum order; for example, from PointToDamage (3) the next step is
            // PointToHealth (4).
            GoToStep(_step + 1);
        }

        // --------------------------------------------------------------------------------
        private void GoToStep(Step nextStep)
        {
            // The field is set before the switch, so a trigger registered by this case advances
            // relative to the new step.
            _step = nextStep;

            switch (_step)
            {
                case Step.EnteringBattleView:
                {
                    // The texts below read the card at hand index 1, the value passed to this
                    // draw. Locking table slots 0 and 2 leaves only slot 1 open for the later
                    // drag.
                    _battleController.DrawPlayerCard(1, true, true);
                    _battleController.BattlePresenter.SetPlayerTableSlotLocked(0, true);
                    _battleController.BattlePresenter.SetPlayerTableSlotLocked(2, true);

                    Localization.RawString text = Localization.Format(Localization.Key("tutorial_battle_creature_at_side"), GetPlayerHandCardName(1));
                    ShowTextInBattleCenter(text);
                    RunOnClick(GoToNextStep);
                    break;
                }
                case Step.ShowDetailedPlayerCard:
                {
                    PlayerCard playerCard = Player.Hand[1];
                    // Opens the info alert for the card at hand index 1; the next three steps
                    // point at its energy, attack and health fields while the alert stays open.
                    ShowMinimalCardInfoAlert(playerCard.Properties, playerCard.Level);

                    Localization.RawString text = Localization.Format(Localization.Key("tutorial_battle_this_is_your_loyal"), CalrofenLocalizations.GetCardName(playerCard.Properties));
                    ShowTextBelowInfoAlert(text);
                    RunOnClick(GoToNextStep);
                    break;
                }
                case Step.PointToEnergyCost:
                {
                    ShowTextBelowInfoAlert(Localization.Key("energy_explanation"));
                    PointAt("cardInfoViewEnergy");
                    RunOnClick(GoToNextStep);
                    break;
                }
                case Step.PointToDamage:
                {
                    ShowTextBelowInfoAlert(Localization.Format(Localization.Key("damage_explanation"), SharedKeys.GetCreatureTypeSingular()));
                    PointAt("cardInfoViewAttack");
                    RunOnClick(GoToNextStep);
                    break;
                }
                case Step.PointToHealth:
                {
                    ShowTextBelowInfoAlert(Localization.Format(Localization.Key("health_explanation"), SharedKeys.GetCreatureTypeSingular()));
                    PointAt("cardInfoViewHealth");
                    RunOnClick(GoToNextStep);
                    break;
                }
                case Step.HideDetailedPlayerCard:
                {
                    // Advances from the alert's hide callback rather than a click, so the next
                    // step starts only once the info alert is gone; texts are hidden at once.
                    HideMinimalCardInfoAlert(GoToNextStep);
                    HideTexts(true);

                    break;
                }
                case Step.PointToOpponentHealth:
                {
                    ShowTextInBattleCenter(Localization.Key("tutorial_battle_this_is_opponent_health"));
                    PointAt("opponentHealthBar");
                    RunOnClick(GoToNextStep);
                    break;
                }
                case Step.TellPlayerThatCardsCostEnergy:
                {
                    ShowTextInBattleCenter(Localization.Format(Localization.Key("tutorial_battle_defeating_requires_help"), SharedKeys.GetCreatureTypePlural()));
                    PointAt("playerEnergyBar");
                    RunOnClick(GoToNextStep);
                    break;
                }
                case Step.ShowDragAnimation:
                {
                    ShowTextInBattleCenter(Localization.Format(Localization.Key("tutorial_battle_choose_creature"), SharedKeys.GetCreatureTypePlural()));
                    HidePointers();
                    DisableScreenClick(); // Card dragging should be enabled now.
                    ShowDragAnimation();
                    // From here no click advances the script; the only trigger is the player
                    // playing a card.
                    GoToNextStepWhenPlayerPlaysCard();
                    break;
                }
                case Step.ShowSpentPlayerEnergy:
                {
                    ShowTextBelowDeck(Localization.Format(Localization.Key("tutorial_battle_energy_cost_has_been_taken"), SharedKeys.GetCreatureTypeSingular()));
                    HideDragAnimations();
                    // Pauses so the player can read while the pointer marks the energy bar after
                    // the card's cost was taken.
                    PauseBattle();
                    PointAt("playerEnergyBar");
                    RunOnClick(GoToNextStep);
                    break;
                }
                case Step.TellPlayerAboutEnergyRegain:
                {
                    ShowTextBelowDeck(Localization.Key("energy_refills"));
                    HidePointers();
                    RunOnClick(GoToNextStep);
                    break;
                }
                case Step.PlayerCardAttacks:
                {
                    HideTexts(true);
                    // Combat runs until the player's card attacks; the next step pauses again and
                    // points at the opponent's health.
                    PlayBattle();
                    GoToNextStepWhenPlayerCardAttacks();
                    break;
                }
                case Step.PlayerCardDealtDamageToOpponent:
                {
                    HidePointers();
                    PauseBattle();

                    // Reads the card at table slot 1, the only slot left unlocked in the first
                    // step.
                    Localization.RawString text = Localization.Format(Localization.Key("tutorial_battle_hit_opponent"), GetPlayerTableCardName(1));
                    ShowTextOnOpponent(text);
                    PointAt("opponentHealthBar");
                    RunOnClick(GoToNextStep);
                    break;
                }
                case Step.RealtimeBattle:
                {
                    // From here clicks stay off and the battle runs without pauses until it ends,
                    // whatever the outcome.
                    Tracking.Instance.TrackEvent(EventIDs.TutorialBattleRealtime);
                    
                    DisableScreenClick();
                    HideTexts(true);
                    HidePointers();
                    PlayBattle();
                    GoToNextStepWhenBattleEnded();
                    break;
                }
                case Step.BattleEnded:
                {
                    // Shows the same text on a win or a loss; the result is used only in
                    // LeaveScene.
                    ShowTextInBattleCenter(Localization.Key("first_battle_congratulations"));
                    RunOnClick(GoToNextStep);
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

        // --------------------------------------------------------------------------------
        public override void OnPlayerCardPlayed(int tableIndex)
        {
            // Base handling runs first; only the first play is kept, and later plays leave the
            // value unchanged.
            base.OnPlayerCardPlayed(tableIndex);

            // Remember the first card the player played so we can show where exactly they have to drag their card.

            if (_firstPlayerCardPosition == -1)
            {
                _firstPlayerCardPosition = tableIndex;
            }
        }

        // --------------------------------------------------------------------------------
        private void ShowDragAnimation()
        {
            // The player can place his first creature in both free table slots. We just have to show the animation of the slot where he actually played his card.
            // First slot (index 1) IS the middle slot.

            if (_firstPlayerCardPosition != 1)
            {
                // Any value other than 1, including the initial -1 while no card has been
                // recorded, shows the animation towards slot 1; only a recorded 1 shows slot 2.
                Presenter.SetDragAnimationToSlot1Visible(true);
            }
            else
            {
                Presenter.SetDragAnimationToSlot2Visible(true);
            }
        }
    }
}
