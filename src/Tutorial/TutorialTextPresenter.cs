/*
 * Shows and hides the animated lesson text box. Show and Hide record whether the box should be
 * visible, update the text and overlay, and fire exactly one animator trigger. When an enter or
 * exit animation ends, the animator calls back, and the matching event is raised with whether the
 * immediate variant ran. The frame is switched on before any trigger and switched off only in the
 * exit callback, because triggers cannot run on an inactive animator.
 */
using System;
using IXBERO.Localization;
using TMPro;
using UnityEngine;

namespace TCG.Tutorial
{
    public class TutorialTextPresenter : MonoBehaviour
    {
        // Animator parameter ids.
        private static readonly int EnterTriggerId = Animator.StringToHash("Enter");
        private static readonly int ExitTriggerId = Animator.StringToHash("Exit");
        private static readonly int EnterImmediatelyTriggerId = Animator.StringToHash("EnterImmediately");
        private static readonly int ExitImmediatelyTriggerId = Animator.StringToHash("ExitImmediately");
        
        public event Action<bool> OnTextEnteredEvent;
        public event Action<bool> OnTextExitedEvent;

        [SerializeField] private TextMeshProUGUI text;
        [SerializeField] private GameObject overlay;
        [SerializeField] private GameObject frame;
        [SerializeField] private Animator animator;

        /// <summary>
        /// True until Show is called. It is read at the end of an exit animation to decide whether
        /// the frame may be turned off.
        /// </summary>
        private bool _isHidden = true;
        
        public bool IsShowing
        {
            get { return !_isHidden; }
        }

        public void Show(Localization.RawString rawString, bool showOverlay, bool animateIn = true)
        {
            _isHidden = false;
            if (!frame.activeSelf)
            {
                // Can't run triggers on inactive animators so we only deactivate after animating out.
                frame.SetActive(true);
            }
            TextLocalizer.SetOriginalText(text, rawString, true, true);
            overlay.SetActive(showOverlay);
            SetOnlyTrigger(animateIn ? EnterTriggerId : EnterImmediatelyTriggerId);
        }

        public void Hide(bool animateOut = true)
        {
            _isHidden = true;
            SetOnlyTrigger(animateOut ? ExitTriggerId : ExitImmediatelyTriggerId);
            // The overlay goes away at once rather than waiting for the exit animation.
            if (overlay.activeSelf)
            {
                overlay.SetActive(false);
            }
        }

        // Called by the animator when the exit animation is done.
        private void ExitAnimationFinished(int immediate)
        {
            // The animator passes an int; any non-zero value counts as the immediate variant.
            FireOnTextExitedEvent(immediate != 0);
            // If Show was called while the exit animation played, the box must stay, so the frame
            // is left active.
            if (_isHidden)
            {
                frame.SetActive(false);
            }
        }

        // Called by the animator when the entrance animation is done.
        private void EnterAnimationFinished(int immediate)
        {
            FireOnTextEnteredEvent(immediate != 0);
        }

        /// <summary>
        /// Clearing all four triggers first stops a trigger left over from an earlier Show or Hide
        /// from firing after this one.
        /// </summary>
        private void SetOnlyTrigger(int triggerId)
        {
            ResetTriggers();
            animator.SetTrigger(triggerId);
        }

        private void ResetTriggers()
        {
            animator.ResetTrigger(EnterTriggerId);
            animator.ResetTrigger(ExitTriggerId);
            animator.ResetTrigger(EnterImmediatelyTriggerId);
            animator.ResetTrigger(ExitImmediatelyTriggerId);
        }

        private void FireOnTextEnteredEvent(bool immediate)
        {
            if (OnTextEnteredEvent != null)
            {
                OnTextEnteredEvent(immediate);
            }
        }

        private void FireOnTextExitedEvent(bool immediate)
        {
            if (OnTextExitedEvent != null)
            {
                OnTextExitedEvent(immediate);
            }
        }
    }
}
