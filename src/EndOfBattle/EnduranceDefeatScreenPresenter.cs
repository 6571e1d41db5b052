/*
 * Defeat screen for endurance mode. It follows the same flow as the regular defeat screen, but
 * retry restarts through the endurance controller.
 */
using TCG.Audio;
using TCG.Controller;
using UnityEngine;

namespace TCG.EndOfBattle
{
    public class EnduranceDefeatScreenPresenter : MonoBehaviour
    {
        [SerializeField] private BattleControllerEndurance battleControllerEndurance;
        [SerializeField] private Animator animator;
        static readonly int SkipAnimationHash = Animator.StringToHash("SkipAnimation");

        /// <summary>
        /// Set only in Init, so continue needs Init to have run first.
        /// </summary>
        private EndOfBattlePresenter _endOfBattlePresenter;

        public void Init(EndOfBattlePresenter presenter)
        {
            _endOfBattlePresenter = presenter;

            gameObject.SetActive(true);
            AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.Defeat);
        }

        public void OnRetryButtonClicked()
        {
            battleControllerEndurance.PlayerRestarts();
        }

        public void OnSkipClicked()
        {
            // The parameter hash is computed once and shared by all instances.
            animator.SetBool(SkipAnimationHash, true);
        }

        public void OnContinueButtonClicked()
        {
            _endOfBattlePresenter.LeaveBattleScene();
        }
    }
}
