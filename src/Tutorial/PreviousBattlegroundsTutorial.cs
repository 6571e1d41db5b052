/*
 * Tells the player to fight in earlier battlegrounds, points at the previous-battleground button,
 * then waits for any finished touch before ending. Once the first text is clicked away, screen
 * clicks are turned off and a coroutine on the Presenter polls touches every frame. The tutorial
 * also ends if the WorldMap scene unloads. In that case EndTutorial's first argument is true only
 * if the text was already dismissed. OnTutorialEnded stops the polling coroutine and removes the
 * scene-unload handler that was subscribed at start.
 */
using System.Collections;
using UnityEngine;
using IXBERO.Localization;

using TCG.Track;
using TCG.SceneLoading;

namespace TCG.Tutorial
{
  /// <summary>
  /// This tutorial is shown when the player tries to access a 
  /// new battleground before unlocking it.
  /// </summary>
  public class PreviousBattlegroundsTutorial : TutorialBase
  {
    private enum Step
    {
      TellPlayerToBattleInPreviousBattlegrounds,
      KeepPointingToPreviousBattlegroundButton,
      TutorialExit
    }

    private IEnumerator _detectInputRoutine;

    private Step _step;

    public PreviousBattlegroundsTutorial(TutorialController controller) : base(controller) { }

    public override void OnTutorialStarted()
    {
      base.OnTutorialStarted();

      MonoBehaviourSingleton<Tracking>.Instance.TrackEvent(EventIDs.TutorialPreviousBattlegroundStart);

      RegisterEventHandlers();

      GoToStep(Step.TellPlayerToBattleInPreviousBattlegrounds);
    }

    public override void OnTutorialEnded()
    {
      StopDetectInputRoutine();

      UnregisterEventHandlers();

      base.OnTutorialEnded();
    }

    private void RegisterEventHandlers()
    {
      Loader.UnloadingSceneEvent += OnSceneUnloading;
    }

    private void UnregisterEventHandlers()
    {
      Loader.UnloadingSceneEvent -= OnSceneUnloading;
    }

    private void GoToNextStep()
    {
      GoToStep(_step + 1);
    }

    private void GoToStep(Step nextStep)
    {
      _step = nextStep;
      switch (_step)
      {
        case Step.TellPlayerToBattleInPreviousBattlegrounds:
          ShowCenterText(Localization.Key("tutorial_previous_battlegrounds_too_strong"), false, true, true);
          PointAt("previousBattlegroundButton");
          RunOnClick(GoToNextStep);
          break;

        case Step.KeepPointingToPreviousBattlegroundButton:
          HideTexts(true);
          DisableScreenClick();
          // The enumerator is kept so that StopDetectInputRoutine can stop this exact coroutine.
          Presenter.StartCoroutine(_detectInputRoutine = DetectInput());
          break;

        case Step.TutorialExit:
          EndTutorial(true, true);
          break;
      }
    }

    private void OnSceneUnloading(string scene)
    {
      if (scene == "WorldMap")
        EndTutorial(_step >= Step.KeepPointingToPreviousBattlegroundButton, true);
    }

    private IEnumerator DetectInput()
    {
      // Skips the frame the coroutine starts in, so a touch that ends in that same frame is not
      // taken as the player's next tap.
      yield return null;

      while (!HasInput())
        yield return null;

      // Cleared before advancing, so that StopDetectInputRoutine, run when the tutorial ends, does
      // not target the coroutine that is finishing here.
      _detectInputRoutine = null;
      GoToNextStep();
    }

    private bool HasInput()
    {
      // Only touch input is read; a mouse click never counts here.
      foreach (var touch in Input.touches)
      {
        if (touch.phase == TouchPhase.Ended)
          return true;
      }
      return false;
    }

    private void StopDetectInputRoutine()
    {
      if (_detectInputRoutine != null)
      {
        Presenter.StopCoroutine(_detectInputRoutine);
        _detectInputRoutine = null;
      }
    }
  }
}
