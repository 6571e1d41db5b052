/*
 * Keeps a ScrollRect switched off while a linked ViewSwipeHandler works out a drag's direction. It
 * turns the ScrollRect back on when the drag turns out to run along an axis it can scroll, or when
 * resolution is cancelled. The three handlers are subscribed in OnEnable and removed in OnDisable,
 * so a disabled component never receives them. swipeHandler must be assigned in the inspector, or
 * OnEnable throws.
 */
using IXBERO.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TCG.Swiping
{
    [RequireComponent(typeof (ScrollRect))]
    /// <summary>
    /// The job of this script is to disable a ScrollRect component while the user is dragging it.
    /// Some context:
    /// 1) ScrollRect is an UI component used to scroll contents of view it is attached to.
    /// 2) ViewSwipeHandler is an UI component placed on a tech views and is used to switch to a different view with a swipe gesture.
    ///
    /// Now, what we need is to have one or no of them ScrollRect or ViewSwipeHandler handling user drag gestures at a single time,
    /// and resolve which one should be handling them once the gesture disambiguate itself as being a horizontal or a vertical gesture.
    /// </summary>
    public class ScrollDuringDragDisabler : UIBehaviour
    {
        [SerializeField]
        ViewSwipeHandler swipeHandler = null;

        private Vector2 _dragStart;

        private ScrollRect _scrollRect;

        protected override void Awake()
        {
            // RequireComponent ensures the ScrollRect exists, so it is cached once here.
            this._scrollRect = GetComponent<ScrollRect>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            this.swipeHandler.OnDragDirectionChangedEvent += this.OnDragDirectionChangedHandler;
            this.swipeHandler.OnDirectionResolutionStartedEvent += this.OnDirectionResolutionStartedHandler;
            this.swipeHandler.OnDirectionResolutionCancelledEvent += this.OnDirectionResolutionCancelledHandler;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            this.swipeHandler.OnDragDirectionChangedEvent -= this.OnDragDirectionChangedHandler;
            this.swipeHandler.OnDirectionResolutionStartedEvent -= this.OnDirectionResolutionStartedHandler;
            this.swipeHandler.OnDirectionResolutionCancelledEvent -= this.OnDirectionResolutionCancelledHandler;
        }

        public void OnDirectionResolutionStartedHandler()
        {
            // Off from the first drag frame, so the content does not move while the gesture is
            // still undecided.
            this._scrollRect.enabled = false;
        }

        public void OnDirectionResolutionCancelledHandler()
        {
            // Raised when a drag ends before any direction was decided, so the ScrollRect simply
            // comes back.
            this._scrollRect.enabled = true;
        }

        public void OnDragDirectionChangedHandler(ViewSwipeHandler.DragDirection direction)
        {
            // Only a direction this ScrollRect can scroll turns it back on; any other value,
            // Undecided included, leaves it off. Example: for a vertical-only list, a Vertical
            // drag re-enables it, while a Horizontal drag keeps it off so the swipe handler pages
            // views.
            if ((this._scrollRect.vertical && direction == ViewSwipeHandler.DragDirection.Vertical) ||
                (this._scrollRect.horizontal && direction == ViewSwipeHandler.DragDirection.Horizontal))
            {
                this._scrollRect.enabled = true;
            }
        }
    }
}
