/*
 * Plays a one-shot attack effect: a swoosh stretched from origin to target and a hit effect placed
 * at the target. The whole object then destroys itself once lifeTime seconds have passed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TCG.Effects
{
	public class AttackEffectPresenter : MonoBehaviour
	{
		[SerializeField] private GameObject hitEffect;
		[SerializeField] private GameObject swooshEffect;
		[SerializeField] private SpriteRenderer swooshSprite;
		[Tooltip("The length of the swoosh at scale 1."), SerializeField] private float swooshDefaultLength;

		[SerializeField] private float lifeTime = 4f;

		public void Play(Vector3 worldOrigin, Vector3 worldTarget, Color swooshColor)
		{
			var subtract = worldTarget - worldOrigin;
			// The swoosh's y scale is the distance divided by its length at scale 1: a distance of
			// 6 with swooshDefaultLength 2 gives scale 3. Its up axis is then turned to point at
			// the target.
			float swooshScale = subtract.magnitude / swooshDefaultLength;
			swooshEffect.transform.position = worldOrigin;
			swooshEffect.transform.localScale = new Vector3(swooshEffect.transform.localScale.x, swooshScale, swooshEffect.transform.localScale.z);
			swooshEffect.transform.rotation = Quaternion.FromToRotation(Vector3.up, subtract);
			swooshSprite.color = swooshColor;

			hitEffect.transform.position = worldTarget;
			StartCoroutine(DestroyAfterSeconds(lifeTime));
		}

		private IEnumerator DestroyAfterSeconds(float seconds)
		{
			yield return new WaitForSeconds(seconds);
			Destroy(gameObject);
		}
	}
}
