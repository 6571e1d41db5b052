/*
 * Flashes a card's attack-direction arrows during an attack. Init hides all six arrow images and
 * picks those that match the card's attack directions. Player cards use the north arrows and
 * opponent cards the mirrored south arrows. Init also sets how long the arrows stay visible.
 * StartAttack then runs one coroutine that shows the chosen arrows for that time and hides them
 * again. Init must run before StartAttack, or no arrows are chosen.
 */
using System.Collections;
using System.Collections.Generic;
using TCG.Model;
using TCG.UI;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.Battle
{
    public class AttackDirectionArrows : MonoBehaviour
    {
        [SerializeField]
        private Image attackArrowNW;

        [SerializeField]
        private Image attackArrowN;

        [SerializeField]
        private Image attackArrowNE;

        [SerializeField]
        private Image attackArrowSE;

        [SerializeField]
        private Image attackArrowS;

        [SerializeField]
        private Image attackArrowSW;

        private List<Image> _attackArrows = new List<Image>();
        private float _arrowShowDurationSeconds;
        
        /// <summary>
        /// Non-null while the arrows are shown; it stops a second display from overlapping.
        /// </summary>
        private IEnumerator _runningCoroutine;

        public void Init(bool isOpponentCard, BattleCard card)
        {
            HideAllArrows();

            _attackArrows.Clear();

            var attackDirections = card.OriginalCard.AttackDirections;

            if (attackDirections.Contains(Properties.CardProperties.Direction.Right))
            {
                // The opponent faces the other way, so Right maps to SW for it and to NE for the
                // player.
                _attackArrows.Add(isOpponentCard ? attackArrowSW : attackArrowNE);
            }

            if (attackDirections.Contains(Properties.CardProperties.Direction.Middle))
            {
                _attackArrows.Add(isOpponentCard ? attackArrowS : attackArrowN);
            }

            if (attackDirections.Contains(Properties.CardProperties.Direction.Left))
            {
                _attackArrows.Add(isOpponentCard ? attackArrowSE : attackArrowNW);
            }

            // Clamps 0.7 between the attack duration and the attack speed minus 0.01. A duration
            // of 0.5 and a speed of 1.0 give 0.7. A duration of 0.9 gives 0.9. A duration of 0.5
            // and a speed of 0.6 give 0.59.
            _arrowShowDurationSeconds = Mathf.Clamp(0.7f, card.AttackDurationInSeconds, card.Properties.AttackSpeedInSeconds - 0.01f);
        }

        public void StartAttack()
        {
            if (_runningCoroutine != null)
            {
                // A call while the arrows are showing is ignored; it does not restart the timer.
                return;
            }

            StartCoroutine(_runningCoroutine = CoShowAttackArrows());
        }

        private IEnumerator CoShowAttackArrows()
        {
            ShowAttackArrows(true);
            
            yield return new WaitForSeconds(_arrowShowDurationSeconds);
            
            ShowAttackArrows(false);
            // Cleared after hiding so the next StartAttack can run.
            _runningCoroutine = null;
        }

        private void ShowAttackArrows(bool show)
        {
            foreach (var t in _attackArrows)
            {
                t.enabled = show;
            }
        }

        private void HideAllArrows()
        {
            attackArrowNE.enabled = false;
            attackArrowN.enabled = false;
            attackArrowNW.enabled = false;
            attackArrowSW.enabled = false;
            attackArrowS.enabled = false;
            attackArrowSE.enabled = false;
        }
    }
}
