/*
 * Sends the speed to the animator's RotationSpeed parameter at start, on inspector edits and
 * through SetSpeed, only while the component is active and enabled.
 */
using UnityEngine;

namespace TCG.UI
{
	public class SpinnerPresenter : MonoBehaviour
	{
		[SerializeField] Animator animator;

		static readonly int RotationSpeedHash = Animator.StringToHash("RotationSpeed");
		[SerializeField] float speed = 1.0f;

		void Start()
		{
			SetSpeed(speed);
		}

		void OnValidate()
		{
			SetSpeed(speed);
		}

		public void SetSpeed(float rotationsPerSecond)
		{
			speed = rotationsPerSecond;

			if (isActiveAndEnabled)
			{
				animator.SetFloat(RotationSpeedHash, speed);
			}
		}
	}
}
