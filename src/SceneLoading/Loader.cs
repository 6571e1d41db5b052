/*
 * Switches scenes in two stages. A static request first loads a loading scene on top of the open
 * scenes. The Loader in that scene then runs one coroutine: it fades, unloads every previously
 * open scene, loads the target with activation held back, waits out a minimum time, activates the
 * target, hands the request data to its SceneEntryPoint components and removes the loading scene.
 * Static fields carry the request across that scene boundary, so LoadSceneWithScene must run
 * before the loading scene's Awake and Start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TCG.SceneLoading
{
	/// <summary>
	/// Subclasses supply Fade and may override the stage hooks, the minimum time and the activation
	/// gate.
	/// </summary>
	public abstract class Loader : MonoBehaviour
	{
		#region Events
		public delegate void InitializingEntryPointsEventHandler(String sceneName);
		public delegate void SceneLoadedEventHandler(String sceneName);
		public delegate void SceneUnloadedEventHandler(String sceneName);
		public delegate void UnloadingSceneEventHandler(String sceneName);

		public static event InitializingEntryPointsEventHandler InitializingEntryPointsEvent;

		private static void FireInitializingEntryPointsEvent(String sceneName)
		{
			if (Loader.InitializingEntryPointsEvent != null)
			{
				Loader.InitializingEntryPointsEvent(sceneName);
			}
		}

		public static event SceneLoadedEventHandler SceneLoadedEvent;

		private static void FireSceneLoadedEvent(String sceneName)
		{
			if (Loader.SceneLoadedEvent != null)
			{
				Loader.SceneLoadedEvent(sceneName);
			}
		}

		public static event UnloadingSceneEventHandler UnloadingSceneEvent;

		private static void FireUnloadingSceneEvent(String sceneName)
		{
			if (Loader.UnloadingSceneEvent != null)
			{
				Loader.UnloadingSceneEvent(sceneName);
			}
		}

		public static event SceneUnloadedEventHandler SceneUnloadedEvent;

		private static void FireSceneUnloadedEvent(String sceneName)
		{
			if (Loader.SceneUnloadedEvent != null)
			{
				Loader.SceneUnloadedEvent(sceneName);
			}
		}

		#endregion

		/// <summary>
		/// Only one load runs at a time: a call while _isLoading is set is logged and dropped, and
		/// the flag clears only at the end of DoLoadingRoutine. Open scenes are recorded before the
		/// loading scene is added, so the loading scene is not among those unloaded later.
		/// </summary>
		protected static void LoadSceneWithScene(string scene, ISceneData data, string loadingScene)
		{
			if (_isLoading)
			{
				Debug.LogWarningFormat("[Loader] I'm already loading {0}, so I won't try to load another one.", _newScene);
				return;
			}

			_isLoading = true;
			_newScene = scene;
			_dataToPass = data;
			_loadingScene = loadingScene;

			// Add loaded scenes
			_oldScenes.Clear();
			for (int i = 0; i < SceneManager.sceneCount; i++)
			{
				_oldScenes.Add(SceneManager.GetSceneAt(i));
			}
			SceneManager.LoadSceneAsync(loadingScene, LoadSceneMode.Additive);
		}

		#region Properties

		/// <summary>
		/// Checked every frame after the minimum wait; overrides can hold activation for longer.
		/// </summary>
		protected virtual bool AllowSceneActivation
		{
			get { return _minWaitingTimePassed; }
		}

		protected virtual float MinWaitTime
		{
			get { return 0.0f; }
		}

		protected float TimePassed
		{
			// Unscaled time keeps the minimum wait running while the time scale is zero.
			get { return Time.unscaledTime - _loadingStartTime; }
		}

		protected ISceneData SceneData
		{
			get;
			private set;
		}

		#endregion

		protected virtual void Awake()
		{
			SceneData = _dataToPass;
		}

		protected virtual void Start()
		{
			StartSceneLoad();
		}

		/// <summary>
		/// Null or empty arguments fall back to the stored request, so Start replays what
		/// LoadSceneWithScene recorded.
		/// </summary>
		protected void StartSceneLoad(string scene = "", ISceneData data = null)
		{
			string sceneToLoad = String.IsNullOrEmpty(scene) ? _newScene : scene;
			ISceneData dataToPass = data == null ? _dataToPass : data;
			StartCoroutine(this.DoLoadingRoutine(sceneToLoad, dataToPass, _loadingScene));
		}

		private IEnumerator DoLoadingRoutine(string sceneToLoad, ISceneData data, string loadingScene)
		{
			_loadingStartTime = Time.unscaledTime;
			_minWaitingTimePassed = false;

			// First, fade out
			yield return this.StartCoroutine(this.Fade(true));

			// Unload current scene
			for (int i = 0; i < _oldScenes.Count; i++)
			{
				Scene oldScene = _oldScenes[i];
				FireUnloadingSceneEvent(oldScene.name);
				// Unload scene
				AsyncOperation unloadOp = SceneManager.UnloadSceneAsync(oldScene.name);
				// Unloading also reports progress, so the bar can move before loading starts;
				// OnProgressChanged(0) resets it afterwards.
				while (unloadOp.isDone == false)
				{
					this.OnProgressChanged(unloadOp.progress);
					yield return null;
				}

				// unload unused resources
				unloadOp = Resources.UnloadUnusedAssets();
				while (unloadOp.isDone == false)
				{
					this.OnProgressChanged(unloadOp.progress);
					yield return null;
				}
				FireSceneUnloadedEvent(oldScene.name);
			}
			this.OnUnloadFinished();

			// start loading screen
			this.OnLoadStarted();
			this.OnProgressChanged(0.0f);

			// Start loading target scene
			AsyncOperation loadOp = SceneManager.LoadSceneAsync(sceneToLoad, LoadSceneMode.Additive);
			// While activation is held, Unity stops raw progress at 0.9, so the next loop waits
			// for 0.9 and not for isDone.
			loadOp.allowSceneActivation = false;

			// Wait for the scene to reach the point where ready to become active
			while (loadOp.progress < 0.9f)
			{
				this.OnProgressChanged(this.GetLoadProgress(loadOp));

				yield return null;
			}

			// Show 100% at least once
			this.OnProgressChanged(this.GetLoadProgress(loadOp));
			this.OnLoadFinished();

			// Busy wait until we're at the min wait time
			yield return this.StartCoroutine(this.WaitForMinWaitTime(this.MinWaitTime - this.TimePassed));

			// Only the remaining wait is passed, so a load that already took longer than
			// MinWaitTime goes straight on to the activation gate.
			while (this.AllowSceneActivation == false)
			{
				this.OnProgressChanged(this.GetLoadProgress(loadOp));
				yield return null;
			}

			this.OnActivateScene();
			loadOp.allowSceneActivation = true;

			// Wait for the scene to become active
			while (loadOp.isDone == false)
			{
				this.OnProgressChanged(this.GetLoadProgress(loadOp));

				yield return null;
			}

			// Show 100% at least once after activation
			this.OnProgressChanged(this.GetLoadProgress(loadOp));

			// Current scene is active again

			// Initialize the entry point
			FireInitializingEntryPointsEvent(sceneToLoad);

			bool foundEntryPoint = false;
			// Only root objects of the target scene are searched. Every SceneEntryPoint found gets
			// the same data, and finding none only logs a warning.
			GameObject[] roots = SceneManager.GetSceneByName(sceneToLoad).GetRootGameObjects();
			for (int i = 0; i < roots.Length; i++)
			{
				SceneEntryPoint entryPoint = roots[i].GetComponent<SceneEntryPoint>();
				if (entryPoint != null)
				{
					entryPoint.OnSceneLoaded(data);
					foundEntryPoint = true;
				}
			}

			if (!foundEntryPoint)
			{
				Debug.LogWarning(string.Format("[Loader] Cannot find a SceneEntryPoint and cannot pass data to scene: {0}", _newScene));
			}

			// Fade in
			yield return this.StartCoroutine(this.Fade(false));

			// Unload loader
			SceneManager.UnloadSceneAsync(loadingScene);
			// unload unused resources
			Resources.UnloadUnusedAssets();

			// Cleared after the final fade; the loading-scene unload and the asset cleanup above
			// are started but not awaited.
			_isLoading = false;

			FireSceneLoadedEvent(sceneToLoad);
		}

		protected abstract IEnumerator Fade(bool fadeIn);

		/// <summary>
		/// A zero or negative remainder skips the delay but still sets the flag and calls
		/// OnWaitTimePassed.
		/// </summary>
		private IEnumerator WaitForMinWaitTime(float seconds)
		{
			if (seconds > 0.0f)
			{
				yield return new WaitForSecondsRealtime(seconds);
			}

			_minWaitingTimePassed = true;
			OnWaitTimePassed();
		}

		protected float NormalizeSceneLoadingProgress(float rawProgress)
		{
			return Mathf.Clamp01(rawProgress / 0.9f);
		}

		protected virtual float GetLoadProgress(AsyncOperation loadOperation)
		{
			// Caps raw progress by the elapsed share of MinWaitTime, so the bar cannot outrun the
			// minimum wait. With MinWaitTime 2 and 1 second passed, a raw 0.9 shows as 0.5.
			return Mathf.Min(loadOperation.progress, Mathf.Clamp01(this.TimePassed / this.MinWaitTime));
		}

		protected virtual void OnUnloadFinished() { }

		protected virtual void OnLoadStarted() { }

		protected virtual void OnLoadFinished() { }

		protected virtual void OnWaitTimePassed() { }

		protected virtual void OnActivateScene() { }

		protected virtual void OnProgressChanged(float progress) { }

		/// <summary>
		/// Static so the request outlives the scene change between the caller and the Loader in the
		/// loading scene.
		/// </summary>
		private static bool _isLoading;
		private static string _newScene;
		private static string _loadingScene;

		protected static ISceneData _dataToPass;
		protected bool _minWaitingTimePassed;
		private static List<Scene> _oldScenes = new List<Scene>();
		private float _loadingStartTime;
	}
}
