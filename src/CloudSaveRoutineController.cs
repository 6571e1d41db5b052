/*
 * Decides when the cloud save is synced: once at start, on every resume, on a repeating timer, and
 * when player stats, campaign progress or card packs change. Every path goes through RequestSync,
 * which keeps syncs at least minimumSecondsBetweenSyncs apart using a timestamp held in session
 * storage, and keeps at most one delayed sync waiting. Synchronize hands the work to the cloud
 * save controller, records the start time and clears the dirty flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TCG.CardPacks;
using TCG.Controller;
using TCG.GameSparks;
using UnityEngine;

namespace TCG
{
	public class CloudSaveRoutineController : MonoBehaviour
	{
		private const string LastTimeCloudSaveSyncedKey = "lastTimeCloudSaveSynced";
		
		/// <summary>
		/// Set by progress events and cleared when a sync starts; while it is set, further changes
		/// do not request again, because a delayed sync is already waiting.
		/// </summary>
		private bool _isDirty;
		/// <summary>
		/// Non-null only while a delayed sync is waiting; RequestSync returns early while it is
		/// set.
		/// </summary>
		private IEnumerator _waitForSyncRoutine;

		[Tooltip("0 to turn of periodic checking")]
		[SerializeField]
		private float periodicSyncIntervalSeconds = 60;
		[Tooltip("0 to sync ASAP when needed")]
		[SerializeField]
		private float minimumSecondsBetweenSyncs = 10;

		private TCGGameSparksCloudSaveController CloudSaver => RootController.Instance.GameSparksControllerGame.CloudSaveController;

		#region Event Handling

		private void Awake()
		{
			RegisterEventHandlers();
		}

		private void Start()
		{
			//When the application starts, do a sync
			RequestSync();

			//If enabled, start periodic sync coroutine
			if (periodicSyncIntervalSeconds > 0)
			{
				StartCoroutine(SyncCloudSavePeriodically());
			}
		}

		private void OnDestroy()
		{
			DeregisterEventHandlers();
			StopAllCoroutines();
		}

		private void OnApplicationPause(bool pause)
		{
			//Always sync on application resume, regardless of dirty status
			if (!pause)
			{
				RequestSync();
			}
		}

		private void RegisterEventHandlers()
		{
			var root = RootController.Instance;
			root.Player.StatsChangedEvent += OnPlayerStatsChanged;
			root.CampaignController.CampaignProgressChangedEvent += OnCampaignProgressChanged;
			root.CardPackController.CardPackAddedEvent += OnPromiseChanged;
			root.CardPackController.CardPackStartedUnlockingEvent += OnPromiseChanged;
		}

		private void DeregisterEventHandlers()
		{
			var root = RootController.Instance;
			root.Player.StatsChangedEvent -= OnPlayerStatsChanged;
			root.CampaignController.CampaignProgressChangedEvent -= OnCampaignProgressChanged;
			root.CardPackController.CardPackAddedEvent -= OnPromiseChanged;
			root.CardPackController.CardPackStartedUnlockingEvent -= OnPromiseChanged;
		}

		private void OnPlayerStatsChanged()
		{
			MarkAsDirty();
		}

		private void OnCampaignProgressChanged(int bg, int ar)
		{
			MarkAsDirty();
		}

		private void OnPromiseChanged(int slot, CardPackPromise promise)
		{
			MarkAsDirty();
		}

		#endregion

		#region Controls

		private IEnumerator SyncCloudSavePeriodically()
		{
			// The interval is checked on every round, so setting it to 0 at runtime ends the loop
			// after the current wait.
			while (periodicSyncIntervalSeconds > 0)
			{
				yield return new WaitForSeconds(periodicSyncIntervalSeconds);
				RequestSync();
			}
		}
		
		private float GetMinimumWaitTimeTillNextSync()
		{
			var now = DateTime.UtcNow;
			var sessionStorage = RootController.Instance.GetSessionStorage();
			// With nothing stored, the ticks default to 0, a time far in the past, so the first
			// request syncs at once.
			var lastTimeSynced = new DateTime(StorageHelpers.DictionaryField.Get(sessionStorage, (long)0, LastTimeCloudSaveSyncedKey), DateTimeKind.Utc);
			var timeLimitBetweenSyncs = TimeSpan.FromSeconds(minimumSecondsBetweenSyncs);
			// E.g. a last sync 4 s ago with a 10 s minimum gives 6 s to wait; a last sync 15 s ago
			// gives -5, which is clamped to 0.
			var secondsUntilLastTimeWithMinimumInterval = (float)(lastTimeSynced + timeLimitBetweenSyncs - now).TotalSeconds;
			return Mathf.Max(0, secondsUntilLastTimeWithMinimumInterval);
		}

		private void MarkAsDirty()
		{
			if (_isDirty) return; // Already marked as dirty

			_isDirty = true;
			RequestSync();
		}

		private void RequestSync()
		{
			if (_waitForSyncRoutine != null) return; // Already a wait for sync

			var waitTime = GetMinimumWaitTimeTillNextSync();
			if (waitTime <= 0)
			{
				// No request interval, so sync right away
				Synchronize();
			}
			else
			{
				StartCoroutine(_waitForSyncRoutine = Invoker.ActionRoutine.InvokeAction(Synchronize, waitTime));
			}
		}

		private void CancelWaitForSync()
		{
			if (_waitForSyncRoutine != null)
			{
				StopCoroutine(_waitForSyncRoutine);
				_waitForSyncRoutine = null;
			}
		}

		private void SyncStarted()
		{
			var sessionStorage = RootController.Instance.GetSessionStorage();
			// Stored right after the sync is started, so the spacing counts from when a sync
			// began, not from when it finished.
			StorageHelpers.DictionaryField.Set(sessionStorage, LastTimeCloudSaveSyncedKey, DateTime.UtcNow.Ticks);
			_isDirty = false;
		}

		private void Synchronize()
		{
			CloudSaver.SynchronizeCloudSave();
			SyncStarted();
			// Clears the field so the next RequestSync can schedule again.
			CancelWaitForSync();
		}

		#endregion
	}
}
