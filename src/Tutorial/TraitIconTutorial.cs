/*
 * Points at one trait icon on a card presenter, shows the trait explanation text, and ends on the
 * next click. The first step is entered from SetData, not from OnTutorialStarted. The presenter
 * and trait must therefore be passed in before anything appears.
 */
using TCG.Battle;
using TCG.Properties;
using TCG.UI;
using UnityEngine;
using IXBERO.Localization;

namespace TCG.Tutorial
{
  /// <summary>
  /// Points at a trait icon of a card and explains it.
  /// </summary>
  public class TraitIconTutorial : TutorialBase
  {
    private enum Step
    {
      TapOnIcon,
      TutorialEnd
    }

    /// <summary>
    /// Passed to PointAt together with TraitPointerRotation to shift and turn the pointer relative
    /// to the icon's RectTransform.
    /// </summary>
    private static readonly Vector2 TraitPointerOffset = new Vector2(-0.3f, -0.25f);

    private const float TraitPointerRotation = 40;

    private Step _step;
    private CardAtLevelPresenter _presenter;
    private CardProperties.Trait _trait;

    public TraitIconTutorial(TutorialController controller) : base(controller) {}

    /// <summary>
    /// Takes a card at level presenter, finds the selected trait icon
    /// and points at it.
    /// </summary>
    public void SetData(CardAtLevelPresenter presenter, CardProperties.Trait trait)
    {
      _presenter = presenter;
      _trait = trait;
      
      GoToStep(Step.TapOnIcon);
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
        case Step.TapOnIcon:
          // Each missing piece (presenter, active icon, RectTransform) is logged and jumps
          // straight to TutorialEnd. A bad setup therefore ends the tutorial instead of leaving it
          // stuck on this step.
          if (_presenter == null)
          {
            Debug.LogError("_presenter is null");
            GoToNextStep();
            break;
          }

          // Try to get the active icon from the card presenter
          TraitIconPresenter icon = _presenter.TraitIcons.GetActiveIcon(_trait);
          // The icon is checked for null first, so gameObject is never read from a missing icon.
          var iconPaths = icon == null ? null : icon.gameObject;
          if (iconPaths == null)
          {
            Debug.LogError("The presenter doesn't have a TraitIcons object.");
            GoToNextStep();
            break;
          }
          // Get the rect transform of the icon
          RectTransform rectTransform = iconPaths.GetComponent<RectTransform>();
          if (rectTransform == null)
          {
            Debug.LogError("The icon doesn't have a rect transform.");
            GoToNextStep();
            break;
          }

          PointAt(rectTransform, TraitPointerOffset, TraitPointerRotation);

          ShowCenterText(Localization.Key("tutorial_trait_icon"));
          RunOnClick(GoToNextStep);
          break;

        case Step.TutorialEnd:
          EndTutorial(true, true);
          break;
      }
    }
  }
}
