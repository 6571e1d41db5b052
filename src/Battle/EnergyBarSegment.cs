/*
 * One segment of the segmented energy bar: a fill image that shows how much of this unit of
 * energy is there, with the full look once complete, and an animation for a segment that is lost.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TCG.Battle
{
	public class EnergyBarSegment : MonoBehaviour
	{
		private static readonly int DisappearTriggerHash = Animator.StringToHash("Disappear");

		[SerializeField] private Image fill;
		[SerializeField] private GameObject fullLook;
		[SerializeField] private Animator animator;

		public void SetFill(bool full, float fraction01)
		{
			fill.fillAmount = Mathf.Clamp01(fraction01);
			fullLook.SetActive(full);
		}

		public void Disappear()
		{
			animator.SetTrigger(DisappearTriggerHash);
		}
	}
}
