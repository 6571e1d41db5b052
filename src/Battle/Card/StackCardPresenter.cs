/*
 * One card of the draw stack view: shows the card's front texture and plays the take animation
 * when the top card is drawn.
 */
using TCG.Model;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.Battle.Card
{
	public class StackCardPresenter : MonoBehaviour
	{
		private static readonly int TakeTriggerHash = Animator.StringToHash("Take");

		[SerializeField] private RawImage frontImage;
		[SerializeField] private Animator animator;

		public void SetData(PlayerCard card, Texture frontTexture)
		{
			frontImage.texture = frontTexture;
		}

		public void PlayTakeCardAnimation()
		{
			animator.SetTrigger(TakeTriggerHash);
		}
	}
}
