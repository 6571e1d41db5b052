/*
 * Provides the shared base for concrete tutorials. On start it takes the presenter singleton and
 * routes overlay clicks to a single queued action. Its small helpers pass text, pointer, highlight
 * and battle calls on to the presenter or the battle controller. Presenter is assigned only in
 * OnTutorialStarted, so every helper needs that call first. EndTutorial clears all visuals and
 * then asks the controller to end the tutorial.
 */
using System;
using TCG.Audio;
using UnityEngine;

namespace TCG.Tutorial
{
    public abstract class TutorialBase
    {
        protected TutorialController Controller { get; private set; }
        protected TutorialPresenter Presenter { get; private set; }
        public bool IsStarted { get; private set; }

        /// <summary>
        /// One-shot callback for the next overlay click. RunOnClick sets it, and it is cleared as
        /// it fires.
        /// </summary>
        private Action _runOnClick;

        public TutorialBase(TutorialController controller)
        {
            Controller = controller;
        }

        // Implement in concrete class to define the starting behaviour of this tutorial.
        // When overriding, remember to call `base.OnTutorialStarted()` to enable default tutorial behaviour.
        public virtual void OnTutorialStarted()
        {
            IsStarted = true;

            Presenter = TutorialPresenter.Instance;
            Presenter.ScreenClickedEvent += OnOverlayClicked;
        }

        // Implement in concrete class to permit tutorial-specific cleanup.
        // When overriding, remember to call `base.OnTutorialEnded()` to enable default tutorial behaviour.
        public virtual void OnTutorialEnded()
        {
            Presenter.ScreenClickedEvent -= OnOverlayClicked;
            IsStarted = false;
        }

        // Should be called by the tutorial when it finishes.
        public virtual void EndTutorial(bool markAsFinished = true, bool animateOut = true)
        {
            // Texts, pointer, highlight, drag hints and the click overlay are cleared first, and
            // sorting goes back in front of alerts. The controller is told only after that, so
            // whatever runs next starts from the default overlay state.
            HideTexts(animateOut);
            HidePointers();
            HideHighlights();
            Presenter.SetDragAnimationToSlot1Visible(false);
            Presenter.SetDragAnimationToSlot2Visible(false);
            DisableScreenClick();

            ShowTutorialInFrontOfAlerts();

            Controller.EndCurrentTutorial(markAsFinished);
        }

        private void OnOverlayClicked()
        {
            if (_runOnClick != null)
            {
                // The field is cleared before the call so the action can queue its next step with
                // RunOnClick without that new action being wiped afterwards. A click with nothing
                // queued does nothing.
                var onClick = _runOnClick;
                _runOnClick = null;
                onClick();
            }
        }

        public void RunOnClick(Action action)
        {
            // Turns on the full-screen click overlay so clicks can reach the presenter's event. A
            // second call before any click replaces the earlier action.
            EnableScreenClick();
            _runOnClick = action;
        }

        protected void PointAt(RectTransform target, Camera cam, Vector2 relativeOffset, float rotation)
        {
            Presenter.PointAt(target, cam, relativeOffset, rotation);
        }
        protected void PointAt(Rect target, Camera cam, Vector2 relativeOffset, float rotation)
        {
            Presenter.PointAt(target, cam, relativeOffset, rotation);
        }
        protected void PointAt<T>(T target, Camera cam, Vector2 relativeOffset, float rotation, Func<T, Vector2, Vector3> PointerWorldLocation)
        {
            Presenter.PointAt(target, cam, relativeOffset, rotation, PointerWorldLocation);
        }

        protected void PointAt(RectTransform target, Vector2 relativeOffset, float rotation)
        {
            Presenter.PointAt(target, relativeOffset, rotation);
        }

        protected void EnableScreenClick() { Presenter.SetClickOverlayActive(true); }
        protected void DisableScreenClick() { Presenter.SetClickOverlayActive(false); }

        protected void ShowTutorialInFrontOfAlerts() { Presenter.SortBeforeAlerts(true); }
        protected void ShowAlertsInFrontOfTutorial() { Presenter.SortBeforeAlerts(false); }

        protected void ShowText(IXBERO.Localization.Localization.RawString text, string positionKey, bool showOverlay = false, bool playSound = false, bool animateIn = true)
        {
            // positionKey is looked up in the presenter's serialized text positions, and an
            // unknown key logs an error there.
            Presenter.ShowText(text, Presenter.GetTextPosition(positionKey), showOverlay, animateIn);

            if (playSound)
                AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.TutorialStart);
        }

        protected void ShowCenterText(IXBERO.Localization.Localization.RawString text, bool showOverlay = false, bool playSound = false, bool animateIn = true)
        {
            ShowText(text, "center", showOverlay, playSound, animateIn);
        }

        protected void HideTexts(bool animateOut = true) { Presenter.HideAllText(animateOut); }

        // Opting for not having TextPositions containing rotation info because they are mostly used for 2D sprites, however,
        // rotation is important in Pointers since they have UI Particles which is pretty useful.
        protected void PointAt(string pointerKey) { Presenter.PointAt(Presenter.GetPosition(pointerKey)); }

        protected void HidePointers() { Presenter.HidePointer(); }

        protected void Highlight(string highlightKey, bool clicksGoThroughOverlay = true)
        {
            // The flag is passed inverted: the presenter receives !clicksGoThroughOverlay as
            // clickOverlayEnabled, so the default true yields false.
            Presenter.HighlightRect(Presenter.GetHighlightRect(highlightKey), !clicksGoThroughOverlay);
        }
        protected void HideHighlights() { Presenter.HideHighlight(); }

        protected void PlayBattle()
        {
            Controller.BattleController.Play();
        }

        protected void PauseBattle()
        {
            Controller.BattleController.Pause();
        }

        protected void EnableAi()
        {
            Controller.BattleController.AiController.SetEnabled(true);
        }

        protected void DisableAi()
        {
            Controller.BattleController.AiController.SetEnabled(false);
        }
    }
}
