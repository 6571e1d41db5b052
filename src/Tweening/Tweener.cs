/*
 * Plays its tracks together: Play takes each track's start value, then updates every track each
 * frame with the time since Play until the longest track (delay plus duration) has ended, and
 * fires FinishedPlaying. Playing again restarts from the start values.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Tweening
{
    public class Tweener : MonoBehaviour
    {
        public delegate void FinishedPlayingEventHandler(Tweener tweener);

        public event FinishedPlayingEventHandler FinishedPlaying;

        [SerializeField]
        private List<TweenerTrackBase> tracks = new List<TweenerTrackBase>();

        private IEnumerator _playRoutine;

        public void Play()
        {
            if (_playRoutine != null)
            {
                StopCoroutine(_playRoutine);
            }

            foreach (TweenerTrackBase track in tracks)
            {
                track.InitializeComponentValue();
            }

            StartCoroutine(_playRoutine = PlayTracks());
        }

        private IEnumerator PlayTracks()
        {
            float length = 0f;
            foreach (TweenerTrackBase track in tracks)
            {
                length = Mathf.Max(length, track.Delay + track.Duration);
            }

            float time = 0f;
            while (true)
            {
                foreach (TweenerTrackBase track in tracks)
                {
                    track.Evaluate(time);
                }

                if (time >= length)
                {
                    break;
                }

                yield return null;
                time += Time.deltaTime;
            }

            _playRoutine = null;
            if (FinishedPlaying != null)
            {
                FinishedPlaying(this);
            }
        }
    }
}
