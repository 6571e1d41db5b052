/*
 * Walks the player through a newly unlocked battleground with four centred texts, each advanced by
 * a screen click, then ends itself. OnTutorialStarted records the start and enters the first step.
 * GoToNextStep moves to the next Step member, so the enum order is the order of the texts, and the
 * final step calls EndTutorial. Only the third text also points at the battleground's unique
 * cards.
 */
using IXBERO;
using IXBERO.Localization;
using IXBERO.AlertSystem;
using TCG.Track;
using UnityEngine;

namespace TCG.Tutorial
{
    public class BattlegroundTutorial : TutorialBase
    {
        /// <summary>
        /// TutorialExit follows KeepThatInMind because steps advance by adding one to the current
        /// value.
        /// </summary>
        private enum Step
        {
            NewLand,
            NewCreatures,
            CreaturesToWin,
            KeepThatInMind,
            TutorialExit
        }

        // --------------------------------------------------------------------------------
        private Step _step;

        // --------------------------------------------------------------------------------
        public BattlegroundTutorial(TutorialController controller)
            : base(controller)
        {
        }
        
        // --------------------------------------------------------------------------------
        public override void OnTutorialStarted()
        {
            base.OnTutorialStarted();

            Tracking.Instance.TrackEvent(EventIDs.TutorialNewBattlegroundStart);
            GoToStep(Step.NewLand);
        }

        // --------------------------------------------------------------------------------
        private void GoToNextStep()
        {
            GoToStep(_step + 1);
        }

        // --------------------------------------------------------------------------------
        private void GoToStep(Step step)
        {
            _step = step;

            switch (_step)
            {
                case Step.NewLand:
                {
                    ShowCenterText(Localization.Format(Localization.Key("tutorial_battleground_new_land"), SharedKeys.GetCreatureTypeSingular()), false, false, true);
                    RunOnClick(GoToNextStep);
                    break;
                }
                case Step.NewCreatures:
                {
                    ShowCenterText(Localization.Format(Localization.Key("tutorial_battleground_new_creatures"), SharedKeys.GetCreatureTypePlural()), false, false, true);
                    RunOnClick(GoToNextStep);
                    break;
                }
                case Step.CreaturesToWin:
                {
                    ShowCenterText(Localization.Format(Localization.Key("tutorial_battleground_creatures_to_win"), SharedKeys.GetCreatureTypePlural()), false, false, true);
                    PointAt("uniqueBattlegroundCards");
                    RunOnClick(GoToNextStep);
                    break;
                }
                case Step.KeepThatInMind:
                {
                    ShowCenterText(Localization.Format(Localization.Key("tutorial_battleground_keep_that_in_mind"), SharedKeys.GetCreatureTypePlural()), false, false, true);
                    RunOnClick(GoToNextStep);
                    break;
                }
                case Step.TutorialExit:
                {
                    // Reached on the click after the fourth text; ends the tutorial with true for
                    // both values.
                    EndTutorial(true, true);
                    break;
                }
            }
        }
    }
}
