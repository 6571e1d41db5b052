/*
 * Shows a player's energy as a row of segments plus an optional label. Initialize must run first:
 * it stores the player and starts a start-up coroutine that fills segments one by one. An increase
 * redraws at once, while a decrease first plays each lost segment's disappear animation 0.1 s
 * apart and then redraws. Every redraw stops the start-up coroutine and records the energy drawn,
 * and the next decrease uses that record as its starting point.
 */
using System.Collections;
using System.Collections.Generic;
using IXBERO.Localization;
using TCG.Battle;
using TCG.Model;
using TMPro;
using UnityEngine;

namespace TCG.Battle
{
	public class SegmentedEnergyBarPresenter : MonoBehaviour
	{
		private const float SecondsBetweenDisappearAnimation = 0.1f;
		private const float InitializeAnimationDuration = 2f;

		[SerializeField] private TextMeshProUGUI text;
		[SerializeField] private EnergyBarSegment[] segments;

		private BattlePlayer _player;
		private float _lastPlayerEnergy;
		private IEnumerator _InitializeAnimation;

		public void Initialize(BattlePlayer player)
		{
			_player = player;
			StartCoroutine(_InitializeAnimation = InitializeAnimation((int)_player.CurrentEnergy));
		}

		public void OnEnergyIncreased()
		{
			UpdateSegments();
		}

		public void OnEnergyDecreased()
		{
			StartCoroutine(CoDisappearAnimation());
		}

		private void UpdateSegments()
		{
			TryStopInitializeAnimation();

			// Expects one segment per point of MaxEnergy and only logs an error when the counts
			// differ.
			if (segments.Length != (int)_player.MaxEnergy)
				Debug.LogErrorFormat("The number of fill elements ({0}) doesn't match the player's maximum energy ({1}).",
					segments.Length, (int)_player.MaxEnergy);

			int energy = (int)_player.CurrentEnergy;
			_lastPlayerEnergy = _player.CurrentEnergy;

			if (text != null)
				TextLocalizer.SetOriginalText(text, Localization.Integer(energy));

			// Segments below the integer part are full, the segment at it holds the fraction, and
			// those above are empty: 3.4 energy fills segments 0-2, sets segment 3 to 0.4 and
			// empties the rest.
			for (int i = 0; i < segments.Length; i++)
			{
				var segment = segments[i];
				if (i < energy)
					segment.SetFill(true, 1f);
				else if (i > energy)
					segment.SetFill(false, 0f);
				else
					segment.SetFill(false, (_player.CurrentEnergy - energy) / 1f);
			}
		}

		private void TryStopInitializeAnimation()
		{
			if (_InitializeAnimation != null)
			{
				StopCoroutine(_InitializeAnimation);
			}
		}

		private IEnumerator CoDisappearAnimation()
		{
			// Runs from the last drawn top segment down to the current one. Example: drawn 5 and
			// now 3 gives floor(4.5) = 4 and 3, so segments 4 and 3 disappear.
			int lastHighestSegment = Mathf.Clamp(Mathf.FloorToInt(_lastPlayerEnergy - 0.5f), 0, segments.Length - 1);
			int currentHighestSegment = Mathf.Clamp(Mathf.FloorToInt(_player.CurrentEnergy), 0, segments.Length - 1);

			for (int i = lastHighestSegment; i >= currentHighestSegment; i--)
			{
				EnergyBarSegment segment = segments[i];
				segment.Disappear();
				yield return new WaitForSeconds(SecondsBetweenDisappearAnimation);
			}

			UpdateSegments();
			yield return null;
		}

		private IEnumerator InitializeAnimation(int energy)
		{
			if (text != null)
				TextLocalizer.SetOriginalText(text, Localization.Integer(0));

			yield return new WaitForSeconds(InitializeAnimationDuration);
			// Each segment gets an equal share of the duration: with 4 energy, each segment takes
			// 0.5 s, and the label counts up as each one finishes.
			float timePerSegment = InitializeAnimationDuration / energy;

			for (int i = 0; i < energy && i < segments.Length; i++)
			{
				float time = 0f;
				var segment = segments[i];
				while (time < timePerSegment)
				{
					time += Time.deltaTime;
					bool full = time >= timePerSegment;
					float percent = Mathf.Clamp(time / timePerSegment, 0f, 1f);
					segment.SetFill(full, percent);
					yield return null;
				}
				if (text != null)
					TextLocalizer.SetOriginalText(text, Localization.Integer(i + 1));
			}
			UpdateSegments();
		}
	}
}
