/*
 * Runs one campaign checkpoint battle on top of the regular battle flow. SetupBattle stores the
 * checkpoint and tunes the opponent. FillBattleResult picks the reward pack and any bonus goody
 * coins. ApplyBattleResults grants that reward, reports the outcome, updates the checkpoint's
 * counts and saves. ApplyBattleResults reads InstantiatedReward and RewardType from _result, which
 * FillBattleResult sets. Give-up and restart are both tracked under the checkpoint's global index,
 * and a restart reloads the battle scene for the same checkpoint.
 */
using System;
using System.Collections.Generic;
using TCG.CardPacks;
using TCG.ExtensionMethods;
using TCG.Model;
using TCG.Properties;
using TCG.SceneLoading;
using TCG.Track;
using TCG.Tutorial;
using TCG.UI;
using UnityEngine;

namespace TCG.Controller
{
	public class BattleControllerCheckpoint : BattleControllerRegular
	{
		/// <summary>
		/// Set only in SetupBattle, so every other member here dereferences it and needs
		/// SetupBattle to have run first.
		/// </summary>
		public CheckpointData CheckPoint { get; private set; }

		public override void PlayerGivesUp ()
		{
			base.PlayerGivesUp ();

			MonoBehaviourSingleton<Tracking>.Instance.TrackEvent(EventIDs.ArenaGiveUp, CheckPoint.GlobalCheckpointIndex);
		}

		public override void PlayerRestarts ()
		{
			base.PlayerRestarts ();

			MonoBehaviourSingleton<Tracking>.Instance.TrackEvent(EventIDs.ArenaRestart, CheckPoint.GlobalCheckpointIndex);

			// A restart builds a fresh player and a fresh checkpoint opponent, so the reloaded
			// scene starts from the same checkpoint with new battle state.
			BattlePlayer player = BattlePlayer.CreatePlayerBattlePlayer (RootController.Instance.Player);
			BattlePlayer opponent = BattlePlayer.CreateOpponentForCheckpoint (CheckPoint);
			ISceneData sceneData = new BattleSceneData (player, opponent, CheckPoint);
			RegularLoader.LoadScene ("BattleView", sceneData);
		}

		public void SetupBattle(BattleSceneData battle)
		{
			if (Player != null) 
			{
				// Only logs; setup still goes on and replaces the existing players.
				Debug.LogError("Player is set more than once. Overriding existing Player.");
			}

			SetupBattleWithPlayers (battle.Player, battle.Opponent);
			
			CheckPoint = battle.Checkpoint;

			battlePresenter.SetBackgroundIndex(CheckPoint.TerritoryIndex);
		
			// Only until the checkpoint is first won does the opponent get the checkpoint's own
			// energy gain rate; after that its default rate stays.
			if(CheckPoint.TimesWon <= 0) 
			{
				Opponent.EnergyGainPerSecond = CheckPoint.Properties.OpponentEnergyGainPerSecond;
			}
		}

		protected override void FillBattleResult()
		{
			_result.Checkpoint = CheckPoint;

			if(_result.PlayerWon) 
			{
				bool isBossbattle = CheckPoint.IsBossCheckpoint();

				// TimesWon is still the count from before this battle here, because BattleEnded
				// only increments it later in ApplyBattleResults. So 0 means this is the first
				// win.
				if(isBossbattle && CheckPoint.TimesWon == 0 && CheckPoint.Properties.HasFirstVictoryReward) 
				{
					string cardToReward = CheckPoint.Properties.FirstVictoryRewardCard;
					int coins = CheckPoint.Properties.FirstVictoryRewardCoins;
					_result.InstantiatedReward = CardPackRootController.CreateSingleCardCardPack(cardToReward, 1, coins, CardFoundSource.Campaign);
					_result.RewardType = _result.InstantiatedReward.Properties.PackType;
				} 
				else 
				{
					TutorialController tutorialController = RootController.Instance.TutorialController;

					// The Tutorial2 pack is given once, on the first win that gets no
					// first-victory reward. The flag is set here while the result is filled, not
					// when it is applied.
					if(!tutorialController.IsTutorialCardPack2Given) 
					{
						tutorialController.IsTutorialCardPack2Given = true;
						_result.RewardType = CardPackType.Tutorial2;
					} 
					else 
					{
						ICollection<CardPackType> packs = isBossbattle ? CardPack.WinnablePacksBoss : CardPack.WinnablePacksRegular;
						_result.RewardType = CardPack.GetWeightedRandomPackType(packs);
					}
				}

				// ClaimGoody clears the checkpoint's flag, so the bonus is paid at most once for
				// each time the goody is enabled.
				bool canGetGoody = CheckPoint.ClaimGoody();

				if(canGetGoody) 
				{
					CampaignProperties cp = new CampaignProperties();
					// The multiplier is drawn between the configured minimum and maximum. With 0.5
					// and 1.5, a draw of 1.2 and CoinRewardAmount 100 give 120 coins. With both
					// percentages at their default of 1, the bonus is exactly CoinRewardAmount.
					float coinMult = UnityEngine.Random.Range(cp.GoodyCoinMinPercentage, cp.GoodyCoinMaxPercentage);
					_result.GoodyCoins = Mathf.RoundToInt(coinMult * _result.Checkpoint.Properties.CoinRewardAmount);
				}
			}
		}

		protected override void ApplyBattleResults()
		{
			if(_result.PlayerWon) 
			{
				CardPackRootController cardPackController = RootController.Instance.CardPackController;
				cardPackController.AddFreeVictoryPackProgress();

				// A first-victory card pack is applied at once. Any other reward becomes a pack
				// promise, and its return value is kept in DidHaveUnusedSlot.
				if(_result.InstantiatedReward != null) 
				{
					_result.InstantiatedReward.Apply();
				} 
				else 
				{
					_result.DidHaveUnusedSlot = 
						cardPackController.AddCardPackPromise(_result.RewardType, CheckPoint.Properties.TerritoryNumber, -1);
				}

				RootController.Instance.GameSparksControllerGame.SendCampaignBattleWonEvent(CheckPoint.TerritoryNumber, 
				                                                               CheckPoint.CheckpointNumber, 
				                                                               RootController.Instance.Player.ActiveBattleDeck);
			}
			else
			{
				RootController.Instance.GameSparksControllerGame.SendCampaignBattleLostEvent(CheckPoint.TerritoryNumber, 
				                                                               CheckPoint.CheckpointNumber, 
				                                                               RootController.Instance.Player.ActiveBattleDeck);
			}

			// The player is updated first, then the checkpoint counts and territory progress.
			// SaveAll comes last so it stores both.
			RootController.Instance.Player.OnBattleEnded (_result);

			CheckPoint.BattleEnded(_result.PlayerWon);

			RootController.Instance.SaveAll ();
		}

		protected override void FillSceneData(EndOfBattleSceneData sceneData)
		{
			base.FillSceneData(sceneData);
			
			// Permission is asked after a win outside the first territory, or after any result
			// from checkpoint index 2 upward. A win at territory 0, checkpoint 1 gives false.
			sceneData.AskForLocalNotificationPermission = (_result.PlayerWon && CheckPoint.TerritoryIndex > 0) 
				|| CheckPoint.CheckpointIndex >= 2;
		}
	}
}
