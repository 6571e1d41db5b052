/*
 * Tween track that moves a Transform from a start pose toward the pose of the _to transform.
 * Initialize and Reset capture the start pose and snap the component to it. With _dynamicFrom, the
 * start is the component's own current pose; otherwise it is the pose of _from.
 * UpdateComponentValue interpolates position, rotation and scale by evaluatedTime, skipping
 * whichever Ignore flags are set. It reads _to on every update, so a moving target is followed.
 */
using UnityEngine;

namespace Tweening
{
    public sealed class TransformToTargetTweenerTrack : TweenerTrack<Transform, Transform>
    {
        [SerializeField]
        private bool IgnorePosition;

        [SerializeField]
        private bool IgnoreRotation;

        [SerializeField]
        private bool IgnoreScale;

        /// <summary>
        /// A snapshot of the start pose, so moving the component during the tween does not shift
        /// the start.
        /// </summary>
        private TransformValues _fromValues;

        /// <summary>
        /// Holds world position and rotation but local scale, matching how UpdateComponentValue and
        /// Align apply them.
        /// </summary>
        private struct TransformValues
        {
            public Vector3 position;
            public Vector3 localScale;
            public Quaternion rotation;

            public TransformValues(Transform transform)
            {
                position = transform.position;
                localScale = transform.localScale;
                rotation = transform.rotation;
            }
        }

        public override void InitializeComponentValue()
        {
            if (_dynamicFrom)
            {
                _fromValues = new TransformValues(_component);
            }
            else
            {
                _fromValues = new TransformValues(_from);
            }

            // With _dynamicFrom, the snapshot comes from the component itself, so this alignment
            // leaves it where it is.
            Align(_component, _fromValues);
        }

        public override void ResetComponentValue()
        {
            if (_dynamicFrom)
            {
                _fromValues = new TransformValues(_component);
            }
            else
            {
                _fromValues = new TransformValues(_from);
            }

            Align(_component, _fromValues);
        }

        /// <summary>
        /// evaluatedTime is not clamped. Moving from (0,0,0) toward (10,0,0), 0.5 gives (5,0,0) and
        /// 1.2 overshoots to (12,0,0). Rotation uses LerpUnclamped for the same reason.
        /// </summary>
        public override void UpdateComponentValue(float evaluatedTime)
        {
            if (!IgnorePosition)
            {
                _component.position = _fromValues.position +
                                      evaluatedTime * (_to.position - _fromValues.position);
            }

            if (!IgnoreRotation)
            {
                _component.rotation = Quaternion.LerpUnclamped(
                    _fromValues.rotation,
                    _to.rotation,
                    evaluatedTime);
            }

            if (!IgnoreScale)
            {
                _component.localScale = _fromValues.localScale +
                                        evaluatedTime * (_to.localScale - _fromValues.localScale);
            }
        }

        /// <summary>
        /// Copies every part whose Ignore flag is off from another transform. It does nothing if
        /// either transform is null.
        /// </summary>
        private void Align(Transform subject, Transform with)
        {
            if (subject == null || with == null)
            {
                return;
            }

            if (!IgnorePosition)
            {
                subject.position = with.position;
            }

            if (!IgnoreRotation)
            {
                subject.rotation = with.rotation;
            }

            if (!IgnoreScale)
            {
                subject.localScale = with.localScale;
            }
        }

        /// <summary>
        /// Same as the overload above, but copies from a captured snapshot. Only the subject needs
        /// to be non-null.
        /// </summary>
        private void Align(Transform subject, TransformValues with)
        {
            if (subject == null)
            {
                return;
            }

            if (!IgnorePosition)
            {
                subject.position = with.position;
            }

            if (!IgnoreRotation)
            {
                subject.rotation = with.rotation;
            }

            if (!IgnoreScale)
            {
                subject.localScale = with.localScale;
            }
        }
    }
}
