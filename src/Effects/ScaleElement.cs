/*
 * Pulses localScale along an axis around the scale captured when the component is enabled, and
 * puts that scale back when it is disabled.
 */
using UnityEngine;

namespace TCG.Effects
{
    public class ScaleElement : MonoBehaviour
    {
        [SerializeField] private AnimationCurve curve;
        [SerializeField] private float amount       = 0.1f;
        [SerializeField] private float speed        = 1f;
        [SerializeField] private Vector3 axis;
        private Vector3 _originalScale;
        private Vector3 _lowerBound;
        private Vector3 _upperBound;

        private void OnEnable()
        {
            _originalScale = gameObject.transform.localScale;
            // With scale (1,1,1), axis (1,1,0) and amount 0.1, a curve value of 0 gives
            // (1.1,1.1,1) and a value of 1 gives (0.9,0.9,1).
            _lowerBound    = _originalScale + axis * amount;
            _upperBound    = _originalScale - axis * amount;
        }

        private void OnDisable()
        {
            transform.localScale = _originalScale;
        }

        private void Update()
        {
            // The curve reads global time, so whether the pulse repeats depends on the curve's
            // wrap mode. Lerp clamps values outside 0..1.
            transform.localScale = Vector3.Lerp(_lowerBound, _upperBound, curve.Evaluate(Time.time * speed));
        }
    }
}
