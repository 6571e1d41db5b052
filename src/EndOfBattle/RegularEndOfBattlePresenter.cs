/*
 * End of a campaign or tournament battle. A victory shows the won pack (or the pack opened at
 * once) and any goody coins; a defeat hands over to the defeat screen. Leaving goes back to the
 * campaign view of the main scene, which opens a pack won for immediate opening.
 */
using IXBERO.Localization;
using TCG.Audio;
using TCG.SceneLoading;
using TCG.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.EndOfBattle
{
	public class RegularEndOfBattlePresenter : EndOfBattlePresenter
	{
		[SerializeField] private GameObject victoryScreen;
		[SerializeField] private Image rewardPackImage;
		[SerializeField] private CardPackImages cardPackImages;
		[SerializeField] private GameObject noFreeSlotIndicator;
		[SerializeField] private TextMeshProUGUI goodyCoinsText;
		[SerializeField] private DefeatScreenPresenter defeatScreen;

		public override void Show(EndOfBattleSceneData sceneData)
		{
			base.Show(sceneData);

			if (Result.PlayerWon)
			{
				victoryScreen.SetActive(true);
				AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.Victory);
				rewardPackImage.sprite = cardPackImages.GetLargeSprite(Result.RewardType);
				noFreeSlotIndicator.SetActive(Result.InstantiatedReward == null && !Result.DidHaveUnusedSlot);
				goodyCoinsText.gameObject.SetActive(Result.GoodyCoins > 0);
				TextLocalizer.SetOriginalText(goodyCoinsText, Localization.Integer(Result.GoodyCoins));
			}
			else
			{
				defeatScreen.Init(this, Result);
			}
		}

		public void OnContinueButtonClicked()
		{
			LeaveBattleScene();
		}

		public override void LeaveBattleScene()
		{
			base.LeaveBattleScene();
			SceneData.TargetView = ViewController.ViewType.Campaign;
			RegularLoader.LoadScene("Main", SceneData);
		}
	}
}
