/*
 * Shows one tracked message about the player's starting cards and ends the tutorial on the next
 * click. GoToNextStep adds one to the current Step, so clicking the Text step lands on
 * TutorialExit, which is the only other case.
 */
using IXBERO.Localization;
using TCG.UI;
using TCG.Track;

namespace TCG.Tutorial
{
  /// <summary>
  /// Tells the player about the cards they get to start with.
  /// </summary>
  public class StartingCardPackTutorial : TutorialBase
  {
    private enum Step
    {
      Text,
      TutorialExit
    }

    private Step _step;

    public StartingCardPackTutorial(TutorialController controller) : base(controller) {}

    public override void OnTutorialStarted()
    {
      base.OnTutorialStarted();

      // Tracking
      MonoBehaviourSingleton<Tracking>.Instance.TrackEvent(EventIDs.TutorialStartingCardPack);

      GoToStep(Step.Text);
    }

    private void GoToNextStep()
    {
      GoToStep(_step + 1);
    }

    private void GoToStep(Step step)
    {
      _step = step;
      switch(_step)
      {
        case Step.Text:
          ShowCenterText(Localization.Key("cards_to_get_you_started"));
          RunOnClick(GoToNextStep);
          break;

        case Step.TutorialExit:
          EndTutorial(true, true);
          break;
      }
    }
  }
}
