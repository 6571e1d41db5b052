/*
 * Runs a two-message tutorial that announces a player level-up. It tracks a start event, shows the
 * levelling-up text and waits for a screen click, shows the health-increase text, and ends on the
 * next click. Steps advance by adding one to the Step enum, so the enum's declaration order is the
 * playback order.
 */
using IXBERO.Localization;
using TCG.UI;
using TCG.Track;

namespace TCG.Tutorial
{
  /// <summary>
  /// Explains to the player that they are levelling up and that their health increases.
  /// </summary>
  public class PlayerLevelUpTutorial : TutorialBase
  {
    private enum Step
    {
      TutorialEntry,
      TellThatPlayerIsLevellingUp,
      TellThatPlayerHealthIncreases,
      TutorialExit
    }

    private Step _step;

    public PlayerLevelUpTutorial(TutorialController controller) : base(controller) { }

    public override void OnTutorialStarted()
    {
      base.OnTutorialStarted();
      
      // Tracking
      MonoBehaviourSingleton<Tracking>.Instance.TrackEvent(EventIDs.TutorialLevelupStart);

      // Starts past TutorialEntry, which has no case in GoToStep.
      GoToStep(Step.TellThatPlayerIsLevellingUp);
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
        case Step.TellThatPlayerIsLevellingUp:
          ShowCenterText(Localization.Key("tutorial_levelup_enough_xp"), false, true, true);
          // Screen clicks are enabled once, here; the health step that follows does not enable
          // them again.
          EnableScreenClick();
          RunOnClick(GoToNextStep);
          break;

        case Step.TellThatPlayerHealthIncreases:
          ShowCenterText(Localization.Key("tutorial_levelup_health_increase"));
          RunOnClick(GoToNextStep);
          break;

        case Step.TutorialExit:
          EndTutorial(true, true);
          break;
      }
    }


  }
}
