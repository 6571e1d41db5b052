/*
 * Picks and sets up one of four battle controllers when the battle scene loads, based on the type
 * of scene data and on the tutorial state. It then starts that battle once the loader raises its
 * scene-loaded event. Selecting a controller resets it, activates its object and raises
 * OnBattleControllerSelectedEvent so listeners can switch to it. CurrentBattleController exposes
 * the same choice. Setup happens in OnSceneLoaded, while the start is deferred to the loader's
 * event. At start, a pending tutorial may take over instead of the normal countdown.
 */
using System;
using TCG.Controller;
using TCG.Model;
using TCG.Tutorial;
using TCG.Utilities;
using UnityEngine;

namespace TCG.SceneLoading {
	public class BattleSceneEntryPoint : SceneEntryPoint {

		private enum OpponentType 
        { 
            Checkpoint, 
            Unknown
        }

        private const string ArgOpponentType = "OpponentType";
        private const string ArgCheckpointId = "CheckpointId";

        [SerializeField] private BattleControllerCheckpoint _regularBattleController;
        [SerializeField] private BattleControllerTutorial _tutorialBattleController;
        [SerializeField] private BattleControllerTournament _tournamentBattleController;
        [SerializeField] private BattleControllerEndurance _enduranceBattleController;

        private BattleControllerBase _baseBattleController;
        private CheckpointData _checkpoint;

		public event Action<BattleControllerBase> OnBattleControllerSelectedEvent;

		public BattleControllerBase CurrentBattleController {
			get { return _baseBattleController; }
		}

		/// <summary>
		/// Checks run in order: regular battle data wins even when a battle tutorial is due, and a
		/// due battle tutorial takes precedence over tournament and endurance data. If nothing
		/// matches, no controller is selected here.
		/// </summary>
		public override void OnSceneLoaded(ISceneData data)
        {
            // Cleared on every load, so only regular battle data supplies a checkpoint to the boss
            // tutorial check in StartBattle.
            _checkpoint = null;

            TutorialController ctrl = Controller.RootController.Instance.TutorialController;
            if (data is BattleSceneData)
            {
                BattleSceneData battleData = (BattleSceneData)data;
                // SetupBattle runs after selection, because the selection calls Reset, which would
                // otherwise run after the setup.
                SelectBattleController(_regularBattleController);
                _regularBattleController.SetupBattle(battleData);
                _checkpoint = battleData.Checkpoint;
            }
            else if (ctrl.ShouldStartBattleTutorial())
            {
                BattleTutorialBase tut = ctrl.StartNextBattleTutorial();
                SelectBattleController(_tutorialBattleController);
                _tutorialBattleController.SetupBattle(tut);
            }
            else if (data is TournamentBattleSceneData)
            {
                BattleControllerTournament controller = _tournamentBattleController;
                SelectBattleController(controller);
                controller.SetupBattle((TournamentBattleSceneData)data);
            }
            else if (data is EnduranceBattleSceneData)
            {
                SelectBattleController(_enduranceBattleController);
                _enduranceBattleController.SetupBattle((EnduranceBattleSceneData)data);
            }

            // Wait until fade out is done before starting the battle
            Loader.SceneLoadedEvent += OnLoaderFadeOutCompleted;
        }

        private void OnLoaderFadeOutCompleted(string scene) {
            // Unsubscribes first, so this handler starts the battle only once per scene load.
            Loader.SceneLoadedEvent -= OnLoaderFadeOutCompleted;

            StartBattle();
        }

        private void SelectBattleController(BattleControllerBase controller) {
            _baseBattleController = controller;

            _baseBattleController.Reset();
            _baseBattleController.gameObject.SetActive(true);

            EventTools.Fire(OnBattleControllerSelectedEvent, _baseBattleController);
        }

        private void StartBattle() {
            TutorialController ctrl = Controller.RootController.Instance.TutorialController;
            // The tutorial controller starts directly. Otherwise the first-official-battle
            // tutorial, then the boss tutorial for this checkpoint, take priority; when either of
            // them starts, this method never calls StartBattleAfterCountdown.
            if (_baseBattleController == _tutorialBattleController)
            {
                _tutorialBattleController.StartBattle();
            }
            else if (ctrl.ShouldStartFirstOfficialBattleTutorial())
            {
                ctrl.StartFirstOfficialBattleTutorial();
            }
            else if (ctrl.ShouldStartBossBattleTutorial(_checkpoint))
            {
                ctrl.StartBossBattleTutorial();
            }
            else
            {
                // Normal path: the countdown starts, and the abilities tutorial is started right
                // after it.
                _baseBattleController.StartBattleAfterCountdown();
                ctrl.StartAbilitiesTutorial();
            }
        }
	}
}
