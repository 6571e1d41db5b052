/*
 * Victory screen for tiers that fail the even-tier test. It shows one pack image for the
 * controller's uneven reward, grayed out when the battle result had no unused slot. The pack
 * appears at once, while its animation root stays hidden until AnimateRewards runs.
 */
using TCG.Audio;
using TCG.Battle;
using TCG.CardPacks;
using TCG.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.EndOfBattle
{
    public class EnduranceVictoryScreenUnevenPresenter : EnduranceVictoryScreenBasePresenter
    {
        [Header("Card packs")]
        [SerializeField] private Image cardPackImage;
        [SerializeField] private GameObject cardPackAnimationRoot;
        [SerializeField] private GameObject cardPackRoot;
        [SerializeField] private CardPackImages cardPackImages;
        [SerializeField] private Material grayscaleMaterial;
        [SerializeField] private Material normalMaterial;

        public void Init(EndOfBattlePresenter presenter, BattleResult result)
        {
            base.Init(presenter);
            // This is the same DidHaveUnusedSlot flag that sends leaving to the tier view instead
            // of the main menu.
            cardPackImage.material = result.DidHaveUnusedSlot ? normalMaterial : grayscaleMaterial;
            SetCardPackReward(RootController.Instance.EnduranceController.UnevenPackTypeReward);
        }

        public void AnimateRewards()
        {
            cardPackAnimationRoot.SetActive(true);
        }

        public void OnSkipClicked()
        {
            // Skipping sets the base's skip flag and starts the reward animation right away, so
            // the pack animation still plays.
            animator.SetBool(SkipTrigger, true);
            AnimateRewards();
        }

        private void SetCardPackReward(CardPackType packType)
        {
            cardPackImage.sprite = cardPackImages.GetLargeSprite(packType);
            cardPackRoot.SetActive(true);
            cardPackAnimationRoot.SetActive(false);
        }
    }
}
