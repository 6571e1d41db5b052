/*
 * Turns pointer drags into paging between the navigation controller's pager tab views. OnBeginDrag
 * latches a single pointer and starts direction resolution. OnDrag decides Vertical or Horizontal
 * once the pointer has moved far enough, then moves the pager along with horizontal motion.
 * OnSwipe moves to the neighbouring tab, and OnEndDrag snaps to the most visible view; both end
 * the tracked drag. The three events let listeners such as a ScrollRect disabler follow the
 * resolution.
 */
using TCG.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;
using System.Linq;
using IXBERO.UI;

namespace TCG.Swiping
{
    /**
	 * The <c>ViewSwipeHandler</c> handles scroll events like a swipe in order to switch between root UI views.
	 * */

    public class ViewSwipeHandler : MonoBehaviour
    {
        public enum DragDirection
        {
            Undecided,
            Vertical,
            Horizontal
        }

        DragDirection _dragDirection;
        NavigationController _navigationController;
        List<ViewController> _tabButtons;


        /// <summary>
        /// Compared against a dot product, so it is the cosine of the largest allowed angle from
        /// horizontal; 0.707 accepts swipes within about 45 degrees.
        /// </summary>
        [Range(0, 1)]
        [Tooltip("The higher this number, the closer a swipe must be to 'left' or 'right' before it is accepted.")]
        [SerializeField]
        float swipeAcceptanceCriterion = 0.707f;

        [SerializeField]
        [Range(0, 1)]
        [Tooltip("The higher this number, the closer a swipe must be to 'up' or 'down' before it is regarded as a vertical drag.")]
        float verticalDragThreshold = 0.707f;
        /// <summary>
        /// Measured in inches, because OnDrag divides pixel distance by Screen.dpi.
        /// </summary>
        [SerializeField]
        float dragDecideThreshold = 0.5f;

        // Event system stuff
        Vector2 _dragStart = Vector2.zero;

        /// <summary>
        /// -1 means no pointer is tracked; IsDragging depends on this.
        /// </summary>
        int _dragTouchId = -1;

        public event Action<DragDirection> OnDragDirectionChangedEvent;
        private void FireOnDragDirectionChangedEvent()
        {
            if (OnDragDirectionChangedEvent != null)
                OnDragDirectionChangedEvent(_dragDirection);
        }

        public event Action OnDirectionResolutionStartedEvent;
        private void FireOnDirectionResolutionStartedEvent()
        {
            if (OnDirectionResolutionStartedEvent != null)
                OnDirectionResolutionStartedEvent();
        }

        public event Action OnDirectionResolutionCancelledEvent;
        private void FireOnDirectionResolutionCancelledEvent()
        {
            if (OnDirectionResolutionCancelledEvent != null)
                OnDirectionResolutionCancelledEvent();
        }

        public bool IsDragging
        {
            get { return _dragTouchId != -1; }
        }

        public DragDirection CurrentDragDirection
        {
            get { return _dragDirection; }
            private set
            {
                // Listeners are told only about real changes, so setting the same direction twice
                // fires nothing.
                if(_dragDirection != value)
                {
                    _dragDirection = value;
                    FireOnDragDirectionChangedEvent();
                }
            }
        }

        public int TrackedPointerId
        {
            get { return _dragTouchId; }
        }

        protected void Start()
        {
            // Needs the NavigationController singleton to exist by Start; its pager tab list gives
            // the order SwitchViewToDirection walks.
            _navigationController = UIBehaviourSingleton<NavigationController>.Instance;
            _tabButtons = _navigationController.PagerTabViews;

            // false avoids raising a cancellation event at startup.
            ResetDrag(false);
        }

        public void OnSwipe(SwipeEventData eventData)
        {
            // Read before ResetDrag, which puts the direction back to Undecided.
            var wasDraggingHorizontal = CurrentDragDirection;
            if (IsTrackingPointerId(eventData.pointerId))
                ResetDrag();
            else
                return;

            // The tracked drag is reset even while disabled, so it cannot stay latched.
            if (!enabled)
                return;

            // Vertical drags never page; Undecided covers quick flicks that ended before reaching
            // dragDecideThreshold.
            if (wasDraggingHorizontal == DragDirection.Horizontal || wasDraggingHorizontal == DragDirection.Undecided)
            {
                var dirVect = (eventData.end - eventData.start).normalized;

                // A leftward swipe goes to the next tab (+1). Example: start (500,300), end
                // (200,320) gives a direction of about (-0.998, 0.067); its dot with left is
                // 0.998, which is at least 0.707, so it moves forward.
                if (Vector2.Dot(dirVect, Vector2.left) >= swipeAcceptanceCriterion)
                {
                    SwitchViewToDirection(1);
                }
                else if (Vector2.Dot(dirVect, Vector2.right) >= swipeAcceptanceCriterion)
                {
                    SwitchViewToDirection(-1);
                }
                else
                {
                    // Too diagonal to count as a swipe, so it settles on whatever view is most
                    // visible.
                    SnapToMostVisibleView();
                }
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!enabled || !IsTrackingPointerId(eventData.pointerId))
                return;

            if (CurrentDragDirection == DragDirection.Undecided)
            {
                var delta = (eventData.position - _dragStart);
                // Example: at 160 dpi, 80 px of movement is 0.5 in, which reaches the default
                // threshold and decides the direction.
                var dragDistInches = delta.magnitude / Screen.dpi;
                if (dragDistInches >= dragDecideThreshold)
                {
                    var dirVect = delta.normalized;
                    // The absolute dot with up is the cosine of the angle from vertical, so with
                    // 0.707 anything within about 45 degrees of up or down is Vertical.
                    var verticality = Mathf.Abs(Vector2.Dot(dirVect, Vector2.up));
                    if (verticality >= verticalDragThreshold)
                    {
                        CurrentDragDirection = DragDirection.Vertical;
                    }
                    else
                    {
                        CurrentDragDirection = DragDirection.Horizontal;
                    }
                }
            }

            if (CurrentDragDirection == DragDirection.Vertical)
            {
                // Don't handle this.
                return;
            }
            else if (CurrentDragDirection == DragDirection.Horizontal)
            {
                // The pointer delta is taken as a fraction of screen width and negated, so
                // dragging left advances the pager. Example: delta.x of -54 on a 1080 px screen
                // adds 0.05.
                var dragDist = eventData.delta.x / Screen.width;
                _navigationController.AddToPagerPosition(-dragDist);
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // A second pointer that starts while one is tracked is ignored.
            if (!IsDragging)
            {
                CurrentDragDirection = DragDirection.Undecided;

                _dragTouchId = eventData.pointerId;

                _dragStart = eventData.position;

                FireOnDirectionResolutionStartedEvent();
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (IsTrackingPointerId(eventData.pointerId))
                ResetDrag();
            else
                return;

            if (!enabled)
                return;

            SnapToMostVisibleView();
        }

        bool IsTrackingPointerId(int pointerId)
        {
            return _dragTouchId == pointerId;
        }

        void ResetDrag(bool fireResolutionEndedEvent=true)
        {
            // If a direction was already decided, resetting raises the direction-changed event
            // with Undecided. Only a drag that never left Undecided raises the cancellation event.
            if (_dragDirection != DragDirection.Undecided)
                CurrentDragDirection = DragDirection.Undecided;
            else if(fireResolutionEndedEvent)
                FireOnDirectionResolutionCancelledEvent();

            _dragTouchId = -1;
        }

        void SnapToMostVisibleView()
        {
            _navigationController.Show(_navigationController.MostVisibleView.Type);
        }

        void SwitchViewToDirection(int direction)
        {
            var currentView = _navigationController.MostVisibleView;
            if (currentView == null)
                return;
            var currentIndex = _tabButtons.IndexOf(currentView);
            // At the first or last tab, a swipe past the end does not page; it snaps back to the
            // most visible view instead.
            if (currentIndex < 0 || currentIndex + direction <0 || currentIndex + direction >= _tabButtons.Count)
            {
                SnapToMostVisibleView();
                return;
            }
            _navigationController.Show(_tabButtons[currentIndex + direction].Type);
        }
    }
}
