/*
 * Watches drags on its object and tells fast swipes from ordinary drag ends. Begin and drag
 * callbacks are always forwarded to inspector-assigned UnityEvents. Each pointer's press position,
 * latest position and start time are recorded per pointer ID. When a tracked drag ends, its
 * average speed in inches per second decides which event fires: swipeTriggerEvent with a
 * SwipeEventData, or endDragTriggerEvent with the raw pointer data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace TCG.Swiping
{
    using TCG.Utilities;

    /// <summary>
    /// Event payload for a swipe: straight-line start and end positions in screen pixels, average
    /// speed in inches per second, and the pointer that made it.
    /// </summary>
    public class SwipeEventData : BaseEventData
    {

        public SwipeEventData(EventSystem eventSystem)
            : base(eventSystem)
        { }

        public Vector2 start;
        public Vector2 end;

        public float velocity;

        public int pointerId;
    }

    public class SwipeTrigger : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        [SerializeField]
        private SwipeTriggerEvent swipeTriggerEvent;

        [SerializeField]
        private DragTriggerEvent dragTriggerEvent;

        [SerializeField]
        private EndDragTriggerEvent endDragTriggerEvent;

        [SerializeField]
        private BeginDragTriggerEvent beginDragTriggerEvent;

        [SerializeField]
        private float swipeVelocityThreshold = 4.3f; // inches per second

        /// <summary>
        /// Keyed by pointer ID, so several fingers are tracked separately.
        /// </summary>
        private Dictionary<int, Swipe> _swipes = new Dictionary<int, Swipe>();

        public class Swipe
        {
            public Vector2 start;
            public Vector2 end;
            public DateTime startTime;
        }

        /// <summary>
        /// Straight-line distance from start to end in inches, divided by the time since the record
        /// was made. Example: 688 px at 160 dpi is 4.3 in; over 1 s that is 4.3 in/s, which meets
        /// the default threshold.
        /// </summary>
        public static float GetSwipeVelocity(Swipe swipe)
        {
            var currentDelta = swipe.end - swipe.start;
            var elapsedTime = (DateTime.UtcNow - swipe.startTime);

            var distanceInches = currentDelta.magnitude / Screen.dpi;
            var velocity = (distanceInches / (float)elapsedTime.TotalSeconds); // inches per second

            return velocity;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            beginDragTriggerEvent.Invoke(eventData);

            // A repeated begin for a pointer already tracked keeps the first record.
            if (!_swipes.ContainsKey(eventData.pointerId))
            {
                // The start is the press position, so the distance covers movement made before
                // dragging began, while timing starts only at this call.
                var swipe = new Swipe
                {
                    start = eventData.pressPosition,
                    end = eventData.position,
                    startTime = DateTime.UtcNow
                };

                _swipes.Add(eventData.pointerId, swipe);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            dragTriggerEvent.Invoke(eventData);

            if (!_swipes.ContainsKey(eventData.pointerId))
                return;

            _swipes[eventData.pointerId].end = eventData.position;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (!_swipes.ContainsKey(eventData.pointerId))
                return;

            var swipe = _swipes[eventData.pointerId];

            var velocity = GetSwipeVelocity(swipe);

            // Removed before the events fire, so the pointer ID is free for its next drag.
            _swipes.Remove(eventData.pointerId);

            // Listeners receive exactly one of the two outcomes: swipe or end-drag.
            if (velocity >= swipeVelocityThreshold)
            {
                var swipeData = new SwipeEventData(EventSystem.current)
                {
                    start = swipe.start,
                    end = swipe.end,
                    velocity = velocity,
                    pointerId = eventData.pointerId
                };

                swipeTriggerEvent.Invoke(swipeData);
            }
            else
            {
                endDragTriggerEvent.Invoke(eventData);
            }
        }

        /// <summary>
        /// Non-generic subclasses let Unity serialize these events and show them in the inspector.
        /// </summary>
        [Serializable]
        public class SwipeTriggerEvent : UnityEvent<SwipeEventData>
        { }
        [Serializable]
        public class DragTriggerEvent : UnityEvent<PointerEventData>
        { }
        [Serializable]
        public class BeginDragTriggerEvent : UnityEvent<PointerEventData>
        { }
        [Serializable]
        public class EndDragTriggerEvent : UnityEvent<PointerEventData>
        { }
    }
}
