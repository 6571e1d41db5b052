/*
 * Defeat screen for regular battles. Init activates it and plays the defeat clip. The buttons then
 * restart from the checkpoint, set the animator's skip flag, or leave the battle through the
 * owning presenter.
 */
using UnityEngine;
using TCG.Audio;
using TCG.Battle;
using TCG.Controller;

namespace TCG.EndOfBattle
{
    public class DefeatScreenPresenter : MonoBehaviour
    {
        [SerializeField] private BattleControllerCheckpoint battleControllerCheckpoint;
        [SerializeField] private Animator animator;

        private EndOfBattlePresenter _endOfBattlePresenter;
        static readonly int SkipAnimationHash = Animator.StringToHash("SkipAnimation");

        /// <summary>
        /// _endOfBattlePresenter is set only here, so Init must run before the continue button can
        /// work.
        /// </summary>
        public void Init(EndOfBattlePresenter presenter, BattleResult result)
        {
            _endOfBattlePresenter = presenter;

            gameObject.SetActive(true);
            AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.Defeat);
        }

        public void OnRetryButtonClicked()
        {
            battleControllerCheckpoint.PlayerRestarts();
        }

        public void OnSkipClicked()
        {
            // This sets a bool rather than a trigger, so the skip state stays on until something
            // clears it.
            animator.SetBool(SkipAnimationHash, true);
        }

        public void OnContinueButtonClicked()
        {
            _endOfBattlePresenter.LeaveBattleScene();
        }
    }
}
