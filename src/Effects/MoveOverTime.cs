/*
 * Moves a transform in world space in a straight line from a start point to an end point over a
 * duration, and raises an event once on arrival. Move records the endpoints and rate. Update
 * advances normalized progress and sets the position. MoveToDefaultTarget picks the destination
 * from inspector settings. Calling Move while a move is running restarts it from the given start.
 */
using UnityEngine;

namespace TCG.Effects
{
    public class MoveOverTime : MonoBehaviour
    {
        public delegate void MoveCompletionHandler(Vector3 from, Vector3 to, MoveOverTime movedObject);

        public enum MovementType
        {
            TargetPosition,
            TargetObject,
        }

        [Range(0,100)]
        [SerializeField] private float defaultDuration = 1f;
        [SerializeField] private MovementType movementType;
        [SerializeField] private Vector3 defaultTarget = Vector3.zero;
        [SerializeField] private GameObject defaultTargetObject;

        private bool _isMoving;
        /// <summary>
        /// _tPerSec is progress per second, the reciprocal of the duration.
        /// </summary>
        private float _tPerSec;
        private float _t;
        private Vector3 _start;
        private Vector3 _end;

        public event MoveCompletionHandler OnMoveCompletionEvent;

        protected void Update()
        {
            if (_isMoving)
            {
                // With a duration of 2, _tPerSec is 0.5. After one second _t is 0.5 and the object
                // is halfway. The final frame snaps exactly to _end.
                _t += Time.deltaTime * _tPerSec;
                if (_t >= 1)
                {
                    _t = 1;
                    _isMoving = false;
                    transform.position = _end;
                    // _isMoving is cleared before the handlers run, so a handler can call Move
                    // again to chain another move.
                    if (OnMoveCompletionEvent != null)
                    {
                        OnMoveCompletionEvent(_start, _end, this);
                    }
                }
                else
                {
                    transform.position = _start + _t * (_end - _start);
                }
            }
        }

        protected void OnDrawGizmosSelected()
        {
            // defaultTarget is drawn as a world position, matching how Move uses it.
            Gizmos.DrawSphere(defaultTarget, 10f);
        }

        public void Move(Vector3 to, float duration = -1)
        {
            Move(transform.position, to, duration);
        }

        public void Move(Vector3 from, Vector3 to, float duration = -1)
        {
            // Any negative duration, including the default -1, selects defaultDuration.
            if (duration < 0)
            {
                duration = defaultDuration;
            }
            _start = from;
            _end = to;
            _tPerSec = 1.0f / duration;
            _t = 0;
            _isMoving = true;
        }

        public void MoveToDefaultTarget(float duration = -1)
        {
            if (movementType == MovementType.TargetPosition)
            {
                Move(defaultTarget, duration);
            }
            else if (movementType == MovementType.TargetObject)
            {
                // The target object's position is read once here. Moving that object later does
                // not change where this move ends.
                Move(defaultTargetObject.transform.position, duration);
            }
        }
    }
}
