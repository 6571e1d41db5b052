/*
 * Moves a UI element away from its starting anchored position in proportion to device tilt, and
 * smooths each frame's step toward the target. The tilt is read straight from the accelerometer,
 * or it is built up over frames from the gyroscope rotation rate. Awake caches the rect transform,
 * its start position and a per-axis magnitude, and the coroutine scales the tilt vector by that
 * magnitude. OnDisable stops any running coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using TCG.ExtensionMethods;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TCG.UI
{
    /// <summary>
    /// A class that creates parallax effect based on device tilt.
    /// </summary>
    [ExecuteInEditMode]
    public class ParallaxFromDeviceTilt : MonoBehaviour
    {
        /// <summary>
        /// The rect transform that will move when parallax happens.
        /// </summary>
        private RectTransform _rectTransform;
        /// <summary>
        /// The original position of the rect transform.
        /// </summary>
        private Vector2 _originalPosition = Vector2.zero;
        /// <summary>
        /// The magnitude of parallax effect.
        /// </summary>
        [SerializeField]
        private float magnitude = -30;
        /// <summary>
        /// The parallax magnitude.
        /// </summary>
        private Vector2 _parallaxMagnitude = Vector2.zero;
        /// <summary>
        /// Velocity is used for damping the position change.
        /// </summary>
        private Vector2 _positionVelocity = Vector2.zero;
        
        private bool acc;
        private bool gyro;
        
        protected void Awake()
        {
            _rectTransform = transform as RectTransform;
            _originalPosition = _rectTransform.anchoredPosition;
            // The same magnitude applies to x and y, and the negative default moves the element
            // against the tilt; for example, magnitude -30 with a tilt x of 0.5 gives an x offset
            // of -15.
            _parallaxMagnitude = Vector2.one * magnitude;
        }

        protected void OnEnable()
        {
        }

        protected void OnDisable()
        {
            StopAllCoroutines();
        }

        /// <summary>
        /// Does the parallax effect.
        /// </summary>
        protected IEnumerator CoDoParallax()
        {
            // With neither tilt source selected the routine ends at once and the element stays
            // where it is.
            if(!acc && !gyro)            
                yield break;

            Vector3 rotVector = Vector3.zero;
            while(true)
            {
                if (acc)
                {
                    // The accelerometer reading is used as an absolute tilt and clamped to unit
                    // length, so the offset never exceeds the magnitude on either axis.
                    rotVector = Vector3.ClampMagnitude(Input.acceleration, 1);
                }
                else if (gyro)
                {
                    Vector3 gyroRot = Input.gyro.rotationRate;
                    // The gyroscope gives a rate, so each frame's reading is added to the running
                    // vector with its axes swapped, then clamped to unit length.
                    rotVector += new Vector3(gyroRot.y, -gyroRot.x, gyroRot.y) / 45f;
                    rotVector = Vector3.ClampMagnitude(rotVector, 1);
                }

                // The magnitude cast to Vector3 has z = 0, so the z part of the tilt drops out of
                // the target.
                Vector2 target = Vector3.Scale((Vector3)_parallaxMagnitude, rotVector) + (Vector3)_originalPosition;
                // Smoothing time is 0.05 seconds with no speed cap, and the velocity field carries
                // over between frames.
                Vector2 current = Vector2.SmoothDamp(_rectTransform.anchoredPosition, target, ref _positionVelocity, 0.05f, Mathf.Infinity, Time.deltaTime);
                _rectTransform.anchoredPosition = current;

                yield return null;
            }
        }
    }
}
