/*
 * Toggles the battle's logic time scale between NormalSpeed and SlowSpeed and swaps the slow and
 * fast icons to match. It starts unslowed, with the fast icon shown.
 */
using TCG.Controller;
using TCG.UI;
using UnityEngine;

namespace TCG.Battle
{
    public class SpeedButton : MonoBehaviour
    {
        [SerializeField] private GameObject slowImage;
        [SerializeField] private GameObject fastImage;

        [SerializeField] private float NormalSpeed = 1;
        [SerializeField] private float SlowSpeed = .5f;

        private BattleControllerRegular _battleController;
        private bool _slowed;

        private void Start()
        {
            slowImage.SetActive(_slowed);
            fastImage.SetActive(!_slowed);
        }

        public void OnClicked()
        {
            ToggleSpeed();
        }

        /// <summary>
        /// Stays hidden unless the controller is a BattleControllerRegular, so other controller
        /// types never show the button.
        /// </summary>
        public void SetBattleController(BattleControllerBase battleController)
        {
            _battleController = battleController as BattleControllerRegular;
            gameObject.SetActive(_battleController != null);
        }

        /// <summary>
        /// The local flag, not the controller's current scale, decides the next value: with the
        /// defaults, the first click sets 0.5 and the second sets 1.
        /// </summary>
        private void ToggleSpeed()
        {
            _slowed = !_slowed;

            if (_slowed)
            {
                _battleController.SetBattleLogicTimeScale(SlowSpeed);
            }
            else
            {
                _battleController.SetBattleLogicTimeScale(NormalSpeed);
            }
			
            slowImage.SetActive(_slowed);
            fastImage.SetActive(!_slowed);
        }
    }
}
