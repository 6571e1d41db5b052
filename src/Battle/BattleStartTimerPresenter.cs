/*
 * Runs the start-of-battle countdown. Awake hides the label, and StartTimer launches a coroutine
 * that counts down from counts to a fight message, playing a pling on each new number and a higher
 * pling on the last step. The coroutine then hides the label and calls the controller's
 * OnTimerPassed. Time stops advancing while the controller is paused, and the label's scale pulses
 * once per second through GetScaleVector.
 */
using System.Collections;
using System.Collections.Generic;
using IXBERO.Localization;
using TCG.Audio;
using TCG.Controller;
using TMPro;
using UnityEngine;

namespace TCG.Battle
{
    public class BattleStartTimerPresenter : MonoBehaviour
    {
        [SerializeField]
        private AnimationCurve moveOut;
        [SerializeField]
        private AnimationCurve moveIn;

        [Header("References"), SerializeField]
        private TextMeshProUGUI text;

        [SerializeField]
        private int counts = 3;

        protected void Awake()
        {
            text.gameObject.SetActive(false);
        }

        public void StartTimer(BattleControllerBase battleController)
        {
            StartCoroutine(CountDownRoutine(battleController));
        }

        private IEnumerator CountDownRoutine(BattleControllerBase battleController)
        {
            int timeInt = -1;
            float localTime = 0f;
			
            text.gameObject.SetActive(true);
            text.transform.localScale = GetScaleVector(localTime);
			
            while (localTime <= counts + 1)
            {
                while (battleController != null && battleController.IsPaused)
                {
                    yield return null;
                }

                // With counts 3, the value is 3 during the first second, then 2 and 1, and from
                // localTime 3 it is 0, which plays the higher sound and shows the fight text
                // instead of a number.
                int newTimeInt = Mathf.CeilToInt(counts - localTime);
                if (newTimeInt != timeInt)
                {
                    if (newTimeInt == 0)
                    {
                        PlayHigherSound();
                    }
                    else
                    {
                        PlaySound();
                    }
                }

                timeInt = newTimeInt;

                if (localTime < counts)
                {
                    TextLocalizer.SetOriginalText(text, Localization.Integer(timeInt));
                }
                else
                {
                    TextLocalizer.SetOriginalText(text, Localization.Key("fight_imperative_verb"));
                }

                text.transform.localScale = GetScaleVector(localTime);
                // localTime advances only here, after the pause wait, so paused frames don't count
                // toward the countdown.
                localTime += Time.deltaTime;

                yield return null;
            }

            text.gameObject.SetActive(false);
            battleController.OnTimerPassed();
        }

        /// <summary>
        /// Returns zero scale outside (0, totalTime), so the label starts invisible. Within each
        /// second, the first half samples moveIn at subTime times moveIn's last key time and the
        /// second half samples moveOut the same way; for example, subTime 0.25 with a one-second
        /// moveIn evaluates moveIn at 0.25.
        /// </summary>
        private Vector3 GetScaleVector(float localTime)
        {
            float moveInTime = moveIn.keys[moveIn.length - 1].time;
            float moveOutTime = moveOut.keys[moveOut.length - 1].time;

            float totalTime = (counts + 1) * moveInTime + moveOutTime;

            if (localTime <= 0f || localTime >= totalTime)
            {
                return Vector3.zero;
            }

            float subTime = localTime % 1f;
            float value;

            if (subTime < 0.5f)
            {
                value = moveIn.Evaluate(subTime * moveInTime);
            }
            else
            {
                value = moveOut.Evaluate(subTime * moveOutTime);
            }

            return Vector3.one * value;
        }

        private void PlaySound()
        {
            AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.BattleCountDownPling);
        }

        private void PlayHigherSound()
        {
            AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.BattleCountDownHighPling);
        }
    }
}
