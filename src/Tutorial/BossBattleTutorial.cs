/*
 * Shows two texts before a boss battle, the first naming the card won on the first victory, then
 * starts the battle countdown and ends. On start it looks up the BattleControllerCheckpoint in the
 * scene; if there is none, it logs an error and ends the tutorial at once with false for both
 * values, before any step runs. The steps advance in enum order on screen clicks. The last step
 * starts the checkpoint controller's countdown and then ends the tutorial. OnTutorialEnded drops
 * the controller reference.
 */
using IXBERO;
using IXBERO.Localization;
using TCG.Controller;
using TCG.Properties;
using TCG.Track;
using IXBERO.AlertSystem;
using TMPro;
using UnityEngine;

namespace TCG.Tutorial
{
    public class BossBattleTutorial : TutorialBase
    {
        private enum Step
        {
            GetReadyText,
            IfYouWinText,
            TutorialExit
        }

        // --------------------------------------------------------------------------------
        private Step _step;
        /// <summary>
        /// Found on start and read by the steps; GoToStep is only reached once it is non-null.
        /// </summary>
        private BattleControllerCheckpoint _battleController;

        // --------------------------------------------------------------------------------
        public BossBattleTutorial(TutorialController controller) : base(controller)
        {
        }

        // --------------------------------------------------------------------------------
        public override void OnTutorialStarted()
        {
            base.OnTutorialStarted();
            
            Tracking.Instance.TrackEvent(EventIDs.TutorialBossBattleStart);
            
            _battleController = Object.FindObjectOfType<BattleControllerCheckpoint>();
            if (_battleController == null)
            {
                Debug.LogErrorFormat("Couldn't find an instance of {0} in the scene. Closing tutorial.", typeof(BattleControllerCheckpoint));
                EndTutorial(false, false);
                return;
            }

            GoToStep(Step.GetReadyText);
        }

        // --------------------------------------------------------------------------------
        public override void OnTutorialEnded()
        {
            base.OnTutorialEnded();

            // Cleared so the finished tutorial keeps no reference to the scene's controller.
            _battleController = null;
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
                case Step.GetReadyText:
                {
                    // Builds card properties from the checkpoint's first-victory reward card only
                    // to get its localized name for the text.
                    CardProperties cardProperties = new CardProperties(_battleController.CheckPoint.Properties.FirstVictoryRewardCard);
                    ShowTextInBattleCenter(Localization.Format(Localization.Key("tutorial_boss_get_ready"), CalrofenLocalizations.GetCardName(cardProperties)));
                    RunOnClick(GoToNextStep);
                    break;
                }
                case Step.IfYouWinText:
                {
                    ShowTextInBattleCenter(Localization.Key("tutorial_boss_if_you_win"));
                    RunOnClick(GoToNextStep);
                    break;
                }
                case Step.TutorialExit:
                {
                    // The countdown is started first, then the tutorial ends.
                    _battleController.StartBattleAfterCountdown();
                    EndTutorial(true, true);
                    break;
                }
            }
        }

        // --------------------------------------------------------------------------------
        private void ShowTextInBattleCenter(Localization.RawString text, bool playSound = false)
        {
            // Places the text at the battleViewCenter anchor; sound is off unless requested, and
            // none of the calls above request it.
            ShowText(text, "battleViewCenter", false, playSound, true);
        }
    }
}
