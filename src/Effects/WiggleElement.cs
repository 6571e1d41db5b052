/*
 * Sets the local rotation each frame between two bounds: the starting angles plus and minus
 * degrees along axis. The position between them follows curve, sampled at time times speed plus a
 * random offset picked on each enable. The starting rotation is restored on disable.
 */
using UnityEngine;

namespace TCG.Effects {
	
	/// <summary>
	/// Makes this element wiggle using local rotation.
	/// </summary>
	public class WiggleElement : MonoBehaviour {

		public AnimationCurve curve;
		public float degrees = 30f;
		public float speed = 1f;
		[SerializeField]
		private Vector3 axis = Vector3.forward;

		private Vector3 _originalRotation;
		private Vector3 _leftBound;
		private Vector3 _rightBound;
		private float _timeOffset;

		#region Unity methods

		private void OnEnable() {
			_originalRotation = gameObject.transform.localEulerAngles;
			_leftBound = _originalRotation + axis * degrees;
			_rightBound = _originalRotation - axis * degrees;
			_timeOffset = Random.Range(0f, 1f);
		}

		private void OnDisable() {
			transform.localEulerAngles = _originalRotation;
		}

		private void Update() {
			// With degrees 30, axis forward and a start at z 0, a curve value of 0 gives z 30, 1
			// gives -30 and 0.5 gives 0.
			transform.localEulerAngles = Vector3.Lerp(_leftBound, _rightBound, curve.Evaluate(Time.time * speed + _timeOffset));
		}

		#endregion
	}
}
