/*
 * Shows one tracked message explaining that battleground progress resets after the boss battle,
 * then ends the tutorial when the player clicks. GoToNextStep adds one to the current Step, so a
 * click on the only message lands on TutorialExit.
 */
using IXBERO.Localization;
using TCG.UI;
using TCG.Track;
using TCG.SceneLoading;

namespace TCG.Tutorial
{
  /// <summary>
  /// Explains to the player that battleground progress is reset after winning the boss battle.
  /// </summary>
  public class ReplayBattlegroundsTutorial : TutorialBase
  {
    private enum Step
    {
      ProgressIsResetAfterWinningBossBattle,
      TutorialExit
    }

    private Step _step;

    public ReplayBattlegroundsTutorial(TutorialController controller) : base(controller) { }

    public override void OnTutorialStarted()
    {
      base.OnTutorialStarted();

      // Tracking
      MonoBehaviourSingleton<Tracking>.Instance.TrackEvent(EventIDs.TutorialReplayBattlegroundStart);

      // Goes straight to the message; TutorialExit is reached only through a click.
      GoToStep(Step.ProgressIsResetAfterWinningBossBattle);
    }

    private void GoToNextStep()
    {
      GoToStep(_step + 1);
    }

    private void GoToStep(Step nextStep)
    {
      _step = nextStep;
      switch(_step)
      {
        case Step.ProgressIsResetAfterWinningBossBattle:
          ShowCenterText(Localization.Key("tutorial_replay_battleground_reset_progress"));
          RunOnClick(GoToNextStep);
          break;

        case Step.TutorialExit:
          EndTutorial(true, true);
          break;
      }
    }
  }
}
