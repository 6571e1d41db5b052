/*
 * Runs the first arena battle's opening as a click-driven sequence of centered texts. It welcomes
 * the player, draws the initial cards and wishes good luck. It then starts the battle after the
 * countdown and starts the abilities tutorial. The battle start and end handlers are added when
 * the tutorial starts and removed when it ends, and a battle that ends early ends the tutorial
 * too.
 */
using IXBERO.Localization;
using TCG.Controller;
using TCG.UI;
using TCG.Utilities;

namespace TCG.Tutorial {
  public class FirstOfficialBattleTutorial : TutorialBase {
    /// <summary>
    /// Values are consecutive so GoToNextStep can add one. TutorialEntry has no case and only marks
    /// the start.
    /// </summary>
    enum Step {
      TutorialEntry = 0,
      TellFirstBattleIsAboutToBegin,
      ExplainDrawingOfDeckCards,
      WishGoodLuck,
      StartBattle
    }

    Step _step;

    public FirstOfficialBattleTutorial(TutorialController controller) : base(controller) { }

    public override void OnTutorialStarted() {
      base.OnTutorialStarted();
      MonoBehaviourSingleton<Track.Tracking>.Instance.TrackEvent(Track.EventIDs.TutorialArenaStart);
      SetVariables();
      RegisterEventHandlers();
      GoToNextStep();
    }

    public override void OnTutorialEnded() {
      UnregisterEventHandlers();

      base.OnTutorialEnded();
    }

    void SetVariables() {
      _step = Step.TutorialEntry;
    }

    void RegisterEventHandlers() {
      Controller.BattleController.OnBattleDidEndEvent += OnBattleEnded;
      Controller.BattleController.OnBattleDidStartEvent += OnBattleStarted;
    }

    void UnregisterEventHandlers() {
      Controller.BattleController.OnBattleDidEndEvent -= OnBattleEnded;
      Controller.BattleController.OnBattleDidStartEvent -= OnBattleStarted;
    }

    void GoToNextStep() {
      // Adds one to the enum. Past StartBattle no case matches, so nothing happens.
      GoToStep(_step + 1);
    }

    void GoToStep(Step nextStep) {
      _step = nextStep;

      switch(_step) {
        case Step.TellFirstBattleIsAboutToBegin:
          // Only this first step enables screen clicks; the later RunOnClick steps do not enable
          // them again.
          EnableScreenClick();
          ShowTextInBattleCenter(Localization.Key("tutorial_arena_welcome"), true);
          RunOnClick(GoToNextStep);
          break;
        case Step.ExplainDrawingOfDeckCards:
          ShowTextInBattleCenter(Localization.Key("tutorial_arena_four_cards"));
          // The initial cards are drawn while their explanation text is on screen.
          Controller.BattleController.DrawInitialCards();
          RunOnClick(GoToNextStep);
          break;
        case Step.WishGoodLuck:
          ShowTextInBattleCenter(Localization.Key("tutorial_arena_good_luck"));
          RunOnClick(GoToNextStep);
          break;
        case Step.StartBattle:
          // The battle is started and the abilities tutorial begun before this tutorial ends
          // itself.
          Controller.BattleController.StartBattleAfterCountdown();
          Controller.StartAbilitiesTutorial();
          EndTutorial(true, true);
          break;
      }
    }

    void OnBattleEnded() {
      EndTutorial(true, true);
    }

    void OnBattleStarted() {
      // Tracks the start of play after the countdown, separately from the tutorial-start event.
      MonoBehaviourSingleton<Track.Tracking>.Instance.TrackEvent(Track.EventIDs.TutorialArenaPostCountdown);
    }

    private void ShowTextInBattleCenter(Localization.RawString localizationKey, bool playSound = false) {
      ShowText(localizationKey, "battleViewCenter", false, playSound, true);
    }
  }
}
