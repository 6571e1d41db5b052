/*
 * Shared base for endurance victory screens. Init stores the presenter, activates the screen,
 * clears the skip flag and plays the victory clip. Continue hides the screen and hands the same
 * presenter to the used-cards popup. Subclasses that override Init must call it.
 */
using TCG.Audio;
using UnityEngine;

namespace TCG.EndOfBattle
{
    public abstract class EnduranceVictoryScreenBasePresenter : MonoBehaviour
    {
        protected const string SkipTrigger = "Skip";

        [SerializeField] protected Animator animator;
        [SerializeField] private EnduranceUsedCardsScreenPresenter usedCardsPresenter;

        protected EndOfBattlePresenter endOfBattlePresenter;

        public virtual void Init(EndOfBattlePresenter presenter)
        {
            endOfBattlePresenter = presenter;
            gameObject.SetActive(true);
            // Clearing the skip flag stops a skip from an earlier showing of this screen carrying
            // over.
            animator.SetBool(SkipTrigger, false);
            AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.Victory);
        }

        public virtual void OnContinueButtonClicked()
        {
            ShowUsedCardsPopup();
        }

        private void ShowUsedCardsPopup()
        {
            // This screen is deactivated before the popup opens, so only the popup stays visible.
            gameObject.SetActive(false);
            usedCardsPresenter.Init(endOfBattlePresenter);
        }
    }
}
