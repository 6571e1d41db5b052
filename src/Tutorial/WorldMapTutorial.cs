/*
 * Runs a step-by-step world-map tutorial: two click-through messages, then a prompt to select the
 * first battleground with a pointer that follows the map camera, then a pointer at the battle
 * button. The later steps advance on map events rather than clicks: selecting territory 0 moves
 * forward, selecting -1 from the last step moves back, and any scene load ends the tutorial.
 * OnTutorialStarted must find a MapViewDirector in the scene before it registers handlers, and
 * OnTutorialEnded removes them in reverse order.
 */
using System;
using TCG.Controller;
using TCG.Track;
using UnityEngine;
using IXBERO.Localization;
using TCG.SceneLoading;

namespace TCG.Tutorial
{
	public class WorldMapTutorial : TutorialBase
	{
		/// <summary>
		/// Pointer placement for territory 0, passed to PointAtBattleground.
		/// </summary>
		private static readonly Vector2 FrozenWastesPointerOffset = new Vector2(-0.1f, 0.45f);
		private const float FozenWastesPointerRotation = 310;
		private const int FrozenWastesIndex = 0;
		/// <summary>
		/// Selection index that, in the last step, sends the tutorial back one step.
		/// </summary>
		private const int ZoomOutIndex = -1;
		private MapViewDirector _director;
		private bool _nextStepWhenZoomIn;
		private bool _prevStepWhenZoomOut;
		private bool _endTutorialWhenEnteringBattleScene;

		private Step _step;

		public WorldMapTutorial(TutorialController controller) : base(controller) { }
		/// <summary>
		/// The values are consecutive, so GoToNextStep and GoToPrevStep can use enum arithmetic;
		/// TutorialEntry has no case in GoToStep.
		/// </summary>
		private enum Step
		{
			TutorialEntry,
			IntroduceTheBattlegroundsToThePlayer,
			ChallengePlayerToDefeatAllArenas,
			TellPlayerToGoToTheFirstBattleground,
			PointToFirstArena,
		}

		#region lifecycle

		public override void OnTutorialStarted()
		{
			base.OnTutorialStarted();
			MonoBehaviourSingleton<Tracking>.Instance.TrackEvent(EventIDs.TutorialWorldmapStart);
			SetVariables();
			RegisterEventHandlers();
			GoToStep(Step.IntroduceTheBattlegroundsToThePlayer);
		}

		public override void OnTutorialEnded()
		{
			UnregisterEventHandlers();
			UnsetVariables();
			base.OnTutorialEnded();
		}

		private void SetVariables()
		{
			_director = UnityEngine.Object.FindObjectOfType<MapViewDirector>();
			_nextStepWhenZoomIn = false;
			_prevStepWhenZoomOut = false;
			_endTutorialWhenEnteringBattleScene = false;
		}

		private void UnsetVariables()
		{
			_director = null;
		}

		private void RegisterEventHandlers()
		{
			Loader.InitializingEntryPointsEvent += OnSceneWillLoad;
			_director.MapPresenter.OnCameraChangedEvent += MapCameraChanged;
			_director.OnTerritorySelectedEvent += OnTerritoryChanged;
		}

		private void UnregisterEventHandlers()
		{
			_director.OnTerritorySelectedEvent -= OnTerritoryChanged;
			_director.MapPresenter.OnCameraChangedEvent -= MapCameraChanged;
			Loader.InitializingEntryPointsEvent -= OnSceneWillLoad;
		}

		#endregion

		#region directions

		private void GoToNextStep()
		{
			GoToStep(_step + 1);
		}

		private void GoToPrevStep()
		{
			GoToStep(_step - 1);
		}

		private void GoToStep(Step nextStep)
		{
			_step = nextStep;
			switch (_step)
			{
				case Step.IntroduceTheBattlegroundsToThePlayer:
					EnableScreenClick();
					ShowCenterText(Localization.Key("tutorial_world_map_begin"), false, true, true);
					RunOnClick(GoToNextStep);
					break;
				case Step.ChallengePlayerToDefeatAllArenas:
					ShowCenterText(Localization.Key("tutorial_world_map_goal"), false, false, true);
					RunOnClick(GoToNextStep);
					break;
				// Resetting the flags here also clears the battle-scene ending when the player
				// zooms back out from the last step.
				case Step.TellPlayerToGoToTheFirstBattleground:
					DisableScreenClick();
					var battlegroundName = CalrofenLocalizations.GetBattlegroundName(1);
					ShowCenterText(Localization.Format(Localization.Key("tutorial_world_map_go_to_frozen_wastes"), battlegroundName), false, false, true);
					_nextStepWhenZoomIn = true;
					_prevStepWhenZoomOut = false;
					_endTutorialWhenEnteringBattleScene = false;
					_director.NavigateToTerritoryInOverviewMode(FrozenWastesIndex, new Vector2(0, -0.25f));
					// Points at the territory at once; later camera moves call MapCameraChanged
					// again to keep the pointer on it.
					MapCameraChanged();
					break;
				case Step.PointToFirstArena:
					ShowCenterText(Localization.Key("tutorial_world_map_start_battle"), false, false, true);
					PointAt("battleButtonWorldMap");
					_prevStepWhenZoomOut = true;
					_endTutorialWhenEnteringBattleScene = true;
					ShowAlertsInFrontOfTutorial();
					break;
			}
		}

		/// <summary>
		/// Any scene load ends the tutorial, and only loading BattleView from the last step passes
		/// true.
		/// </summary>
		private void OnSceneWillLoad(string sceneName)
		{
			if (_endTutorialWhenEnteringBattleScene && sceneName == "BattleView")
			{
				_endTutorialWhenEnteringBattleScene = false;
				EndTutorial(true, true);
			}
			else
			{
				EndTutorial(false, true);
			}
		}

		/// <summary>
		/// Each flag is cleared before moving, so one selection event moves at most one step.
		/// </summary>
		private void OnTerritoryChanged(int battlegroundIndex)
		{
			if (_nextStepWhenZoomIn && battlegroundIndex == FrozenWastesIndex)
			{
				_nextStepWhenZoomIn = false;
				GoToNextStep();
			}
			else if (_prevStepWhenZoomOut && battlegroundIndex == ZoomOutIndex)
			{
				_prevStepWhenZoomOut = false;
				GoToPrevStep();
			}
		}

		private void PointAtFrozenWastes()
		{
			PointAtBattleground(FrozenWastesIndex, FrozenWastesPointerOffset, FozenWastesPointerRotation);
		}

		private void PointAtBattleground(int battlegroundIndex, Vector2 pointerOffset, float pointerRotation)
		{
			var collider = _director.MapPresenter.GetTerritoryPresenter(battlegroundIndex).PolygonCollider;
			// Turns the collider's world-space bounds into a Rect, which PointAt places using the
			// map camera.
			var bounds = Rect.MinMaxRect(collider.bounds.min.x, collider.bounds.min.y, collider.bounds.max.x, collider.bounds.max.y);
			PointAt(bounds, _director.MapPresenter.MapCamera, pointerOffset, pointerRotation);
		}

		private void MapCameraChanged()
		{
			if (_step == Step.TellPlayerToGoToTheFirstBattleground)
			{
				PointAtFrozenWastes();
			}
		}
		#endregion
	}
}
