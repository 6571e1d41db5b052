/*
 * Chooses the endurance result screen and the scene to return to. Show runs the base, then
 * branches on win or loss and on the parity of the previous tier index. LeaveBattleScene repeats
 * the same parity test, so the two methods stay consistent.
 */
using TCG.Controller;
using TCG.SceneLoading;
using TCG.UI;
using UnityEngine;

namespace TCG.EndOfBattle
{
    public class EnduranceEndOfBattlePresenter : EndOfBattlePresenter
    {
        [SerializeField] private EnduranceVictoryScreenUnevenPresenter victoryScreenUneven;
        [SerializeField] private EnduranceVictoryScreenEvenPresenter victoryScreenEven;
        [SerializeField] private EnduranceDefeatScreenPresenter defeatScreen;

        public override void Show(EndOfBattleSceneData sceneData)
        {
            base.Show(sceneData);

            // A win on a tier the parity test marks even shows the rerollable card screen. Any
            // other win shows the single-pack screen with the battle result. A loss shows the
            // defeat screen.
            if (Result.PlayerWon)
            {
                var controller = RootController.Instance.EnduranceController;
                if (controller.IsIndexEvenTierNumber(controller.PreviousTierIndex))
                {
                    victoryScreenEven.Init(this);
                }
                else
                {
                    victoryScreenUneven.Init(this, sceneData.BattleResult);
                }
            }
            else
            {
                defeatScreen.Init(this);
            }
        }

        public override void LeaveBattleScene()
        {
            base.LeaveBattleScene();

            if (Result.PlayerWon)
            {
                bool isEvenTier = RootController.Instance.EnduranceController.IsIndexEvenTierNumber(RootController.Instance.EnduranceController.PreviousTierIndex);
                // A win on an even tier returns to the tier view. A win on another tier goes to
                // the main menu's campaign view only when DidHaveUnusedSlot is true, and otherwise
                // returns to the tier view. A loss always returns to the tier view.
                if (isEvenTier || !Result.DidHaveUnusedSlot)
                {
                    ReturnToEnduranceScene();
                }
                else
                {
                    ReturnToMainMenu();
                }
            }
            else
            {
                ReturnToEnduranceScene();
            }
        }

        private void ReturnToEnduranceScene()
        {
            // TargetView is written into the shared SceneData before loading, so the target scene
            // opens on that view.
            SceneData.TargetView = ViewController.ViewType.EnduranceTiers;
            RegularLoader.LoadScene("EnduranceMode", SceneData);
        }

        private void ReturnToMainMenu()
        {
            SceneData.TargetView = ViewController.ViewType.Campaign;
            RegularLoader.LoadScene("Main", SceneData);
        }
    }
}
