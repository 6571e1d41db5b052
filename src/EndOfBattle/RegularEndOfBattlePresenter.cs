/*
 * End of a campaign or tournament battle. A victory shows the won pack (or the pack opened at
 * once) and any goody coins; a defeat hands over to the defeat screen. A tournament battle wins
 * no pack and shows the trophies after it with their change. Leaving a tournament battle goes back
 * to the tournament view of the main scene; leaving a lost campaign battle goes back to the world
 * map with the result; leaving any other goes to the campaign view of the main scene, which opens
 * a pack won for immediate opening.
 */
using System.Globalization;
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
		[SerializeField] private TextMeshProUGUI trophiesText;

		public override void Show(EndOfBattleSceneData sceneData)
		{
			base.Show(sceneData);
			bool tournament = Result.OnlineOpponent != null;
			trophiesText.gameObject.SetActive(tournament);
			long change = Result.TrophiesAfter - Result.TrophiesBefore;
			TextLocalizer.SetOriginalText(trophiesText, Localization.Format("{0} ({1})",
				Localization.Integer(Result.TrophiesAfter), Localization.Literal(change.ToString("+0;-0;0", CultureInfo.InvariantCulture))));

			if (Result.PlayerWon)
			{
				victoryScreen.SetActive(true);
				AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.Victory);
				rewardPackImage.gameObject.SetActive(!tournament);
				rewardPackImage.sprite = cardPackImages.GetLargeSprite(Result.RewardType);
				noFreeSlotIndicator.SetActive(!tournament && Result.InstantiatedReward == null && !Result.DidHaveUnusedSlot);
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
			if (Result.Checkpoint != null && !Result.PlayerWon)
			{
				RegularLoader.LoadScene("WorldMap", SceneData);
				return;
			}
			SceneData.TargetView = Result.OnlineOpponent != null ? ViewController.ViewType.Tournament : ViewController.ViewType.Campaign;
			RegularLoader.LoadScene("Main", SceneData);
		}
	}
}
