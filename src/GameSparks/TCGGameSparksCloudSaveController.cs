/*
 * Syncs the game save with the GameSparks cloud save and settles conflicts between devices. Each
 * device keeps a counter in a per-device index map, and the counter rises with every push. On
 * sync, the server's map is compared with the local copy, and any device with an unknown or higher
 * index means another device saved since this one last synced. A newer remote migration version
 * makes the player quit, a device conflict asks which save to keep, and otherwise the local save
 * is pushed. Choosing the remote save parks it in static fields and reloads the "Restart" scene,
 * where ConsumeCloudStorageOverride and Deserialize each pick it up once.
 */
using System;
using System.Collections.Generic;
using GameSparks;
using GameSparks.Core;
using IXBERO.AlertSystem;
using IXBERO.Localization;
using IXBERO.Storage;
using TCG.Controller;
using TCG.SceneLoading;
using TCG.Utilities;
using UnityEngine;
using Debug = UnityEngine.Debug;


namespace TCG.GameSparks
{
	public class TCGGameSparksCloudSaveController : global::GameSparks.GameSparksCloudSaveController
	{
		// Constants
		private const string LogTag = "CloudSave";
		private const string CloudSaveLastKnownIndexKey = "CloudSaveLastKnownIndex";
		private const string CloudSaveDeviceIDKey = "CloudSaveDeviceID";
		private const string CloudSaveDeviceNameKey = "CloudSaveDeviceName";
		private const string CloudSaveDeviceSyncIndicesKey = "CloudSaveDeviceSyncIndices";
		private const string MigrationVersionKey = "MigrationVersion";

		// Global state
		private static Dictionary<string, object> ReplacingGameLifecycleData = null;
		/// <summary>
		/// Static so they outlive the scene reload; each one is cleared by its first reader.
		/// </summary>
		private static Dictionary<string, long> ReplacingDeviceSaveIndices;

		// Instance state
		private Dictionary<string, long> _cloudSaveDeviceIndices;

		/// <summary>
		/// This device's entry in the index map, keyed by DeviceInfo.UniqueID; it reads 0 when the
		/// device has not pushed yet.
		/// </summary>
		private long DeviceSaveIndex
		{
			get
			{
				long result;
				if (!_cloudSaveDeviceIndices.TryGetValue(DeviceInfo.UniqueID, out result)) return 0;
				return result;
			}
			set
			{
				_cloudSaveDeviceIndices[DeviceInfo.UniqueID] = value;
			}
		}

		public TCGGameSparksCloudSaveController(Dictionary<string, object> storage) : base(storage) {}

		/// <summary>
		/// One-shot: returns the pulled remote save and clears it, so a second call returns null.
		/// </summary>
		public static Dictionary<string, object> ConsumeCloudStorageOverride()
		{
			var storage = ReplacingGameLifecycleData;
			ReplacingGameLifecycleData = null;
			return storage;
		}

		public static bool HasCloudStorageOverride => ReplacingGameLifecycleData != null;

		protected GameSparksAuthenticator Authenticator => RootController.Instance.GameSparksControllerForever.Authenticator;


		public override Dictionary<string, object> Serialize()
		{
			var data = base.Serialize();
			StorageHelpers.SubDictionary.Set(data, CloudSaveDeviceSyncIndicesKey, _cloudSaveDeviceIndices);
			return data;
		}

		protected override void Deserialize(Dictionary<string, object> storage)
		{
			base.Deserialize(storage);
			// After a remote save was chosen, its index map replaces the stored one, so the next
			// comparison starts from the server's indices.
			if (ReplacingDeviceSaveIndices != null)
			{
				_cloudSaveDeviceIndices = ReplacingDeviceSaveIndices;
				ReplacingDeviceSaveIndices = null;
			}
			else
			{
				_cloudSaveDeviceIndices = StorageHelpers.SubDictionary.Get(storage, new Dictionary<string, long>(), CloudSaveDeviceSyncIndicesKey);
			}
		}

		public void SynchronizeCloudSave()
		{
			SynchronizeCloudSaveBeforeCallback(null);
		}

		public void SynchronizeCloudSaveBeforeCallback(Action callback)
		{
			FetchCloudSaveMetaData((meta, conflict) =>
			{
				if (Destroyed)
				{
					Debug.LogWarning("Doing a CloudSave callback while the controller was destroyed.");
					return;
				}
				// Adopts the server's map only after FetchCloudSaveMetaData has compared it with
				// the old local one; assigning it earlier would compare the server with itself and
				// find no conflict. A failed fetch carries no map and keeps the local one, and a
				// conflict adopts it only when the player keeps the local save, so a conflict not
				// asked or not answered yet is found again at the next sync.
				if (meta.Success && conflict != ConflictType.Conflict)
					_cloudSaveDeviceIndices = meta.DeviceSyncIndices;
				switch (conflict)
				{
				// The callback is not fired on a version mismatch, nor when the player picks the
				// remote save, since the game reloads instead.
				case ConflictType.VersionMismatch:
					PromptUpdateRequired(meta);
					break;
				case ConflictType.Conflict:	
					AskToReplaceSaveGame(meta, () => { _cloudSaveDeviceIndices = meta.DeviceSyncIndices; OverwriteRemoteWithLocal(callback); }, OverwriteLocalWithRemote);
					break;
				case ConflictType.None:
				{
					OverwriteRemoteWithLocal(callback);
					break;
				}
				}
			});
		}

		public void FetchCloudSaveMetaData(Action<CloudSaveMetaDataResult, ConflictType> callback)
		{
			// Returns without firing the callback, so a caller waiting on it gets no answer.
			if (RootController.Instance == null)
			{
				Debug.LogWarningFormat("[{0}] Tried to synchronize save game with the cloud, but found no RootController", LogTag);
				return;
			}

			if (Authenticator.IsLoggedIn)
			{
				FetchCloudSaveMetaData(StorageLifecycle.Game.ToString(), metaDataResult =>
				{
					if (Destroyed)
					{
						Debug.LogWarning("Doing a CloudSave callback while the controller was destroyed.");
						return;
					}
					var deviceSyncIndices = metaDataResult.DeviceSyncIndices;
					// The server holds no save for this player, so there is nothing to conflict
					// with.
					if (!metaDataResult.HasSyncData)
					{
						// If I have no sync data then there is no conflict
						EventTools.Fire(callback, metaDataResult, ConflictType.None);
						return;
					}

					var conflictState = HasConflictWithLocalGame(deviceSyncIndices, metaDataResult.MigrationVersion);
					EventTools.Fire(callback, metaDataResult, conflictState);
					return;
				});
			}
			else
			{
				// When not logged in, this reports no conflict with an empty result carrying a
				// NotLoggedIn error, so the caller goes on to a push that uploads only if logged
				// in by then.
				var emptyMeta = new GameSparksCloudSaveController.CloudSaveMetaDataResult(GSError.NotLoggedIn, new GSData());
				EventTools.Fire(callback, emptyMeta, ConflictType.None);
			}
		}

		public void OverwriteLocalWithRemote()
		{
			// Authenticate GameSparks again
			Authenticator.TryAuthenticated(() =>
			{
				if (Destroyed)
				{
					Debug.LogWarning("Doing a CloudSave callback while the controller was destroyed.");
					return;
				}
				//and use the result
				PullCloudSaveData(StorageLifecycle.Game.ToString(), result =>
				{
					if (Destroyed)
					{
						Debug.LogWarning("Doing a CloudSave callback while the controller was destroyed.");
						return;
					}
					// Without remote data nothing happens, and the local game keeps running.
					if (result.HasSyncData)
					{
						//relaunch the game with this new data
						var savegame = result.LastSyncData();
						ReplacingGameLifecycleData = Storage.StringToDict(savegame);
						ReplacingDeviceSaveIndices = result.DeviceSyncIndices;
						// The reload is what applies the save: the static fields carry it across,
						// and Deserialize and ConsumeCloudStorageOverride read it on the other
						// side.
						RegularLoader.LoadScene("Restart");
					}
				});
			});
		}

		public void OverwriteRemoteWithLocal(Action callback = null)
		{
			// Authenticate GameSparks again
			Authenticator.TryAuthenticated(() =>
			{
				if (Destroyed)
				{
					Debug.LogWarning("Doing a CloudSave callback while the controller was destroyed.");
					return;
				}
				PushGameStorageToCloudSave(null, callback);
			});
		}

		private void AskToReplaceSaveGame(CloudSaveMetaDataResult metaDataResult, Action overwriteCloudCallback, Action overwriteLocalCallback)
		{
			var alertController = AlertController.Instance;
			// With no alert controller, nothing is shown and neither action runs, so the sync
			// stops here, and the next sync finds the conflict again.
			if (alertController != null)
			{
				alertController.Show<GenericAlert>(alert =>
				{
					var metaData = metaDataResult.LastSyncMetaData;
					// Shows when and on which device the remote save was made, falling back to an
					// unknown-device text when the metadata has no name.
					alert.LookLikeYesNoAlert(Localization.Format(Localization.Key("found_conflicting_savegame"),
						Localization.LongDateTime(DateTime.Now + metaDataResult.LastSyncDateDiff.Value),
						metaData.ContainsKey(CloudSaveDeviceNameKey) ? Localization.Literal(metaData[CloudSaveDeviceNameKey]) : Localization.Key("cloud_save_unknown_device")), overwriteLocalCallback, overwriteCloudCallback);
				});
			}
		}

		private void PromptUpdateRequired(CloudSaveMetaDataResult metaDataResult)
		{
			var alertController = AlertController.Instance;
			if (alertController != null)
			{
				alertController.Show<GenericAlert>(alert =>
				{
					var metaData = metaDataResult.LastSyncMetaData;
					var gameVersion = metaDataResult.GameVersion;
					var alertString = Localization.Format(Localization.Key("found_conflicting_savegame_incompatible"), 
						Localization.LongDateTime(DateTime.Now + metaDataResult.LastSyncDateDiff.Value),
						metaData.ContainsKey(CloudSaveDeviceNameKey) ? Localization.Literal(metaData[CloudSaveDeviceNameKey]) : Localization.Key("cloud_save_unknown_device"),
						Localization.Literal(gameVersion));
					// Both buttons call Application.Quit, so the player cannot go on with the
					// local save.
					alert.ConfigureAsSingleButtonAlert(alertString, Localization.Key("confirm_exit.title"), Application.Quit, Application.Quit);
				});
			}
		}

		private void PushGameStorageToCloudSave(string save = null, Action callback = null)
		{
			if (RootController.Instance == null)
			{
				Debug.LogWarningFormat("[{0}] Tried to push save game to the cloud, but found no RootController", LogTag);
				return;
			}

			// Increment the save data index with each save
			DeviceSaveIndex++;

			//Then send the save game
			//Again try to authenticate GameSparks first, and then do the save request
			Authenticator.TryAuthenticated(() =>
			{
				if (Destroyed)
				{
					Debug.LogWarning("Doing a CloudSave callback while the controller was destroyed.");
					return;
				}
				if (Authenticator.IsLoggedIn)
				{
					PushCloudSaveData(StorageLifecycle.Game.ToString(), CreateLocalMetaData(),
						save ?? RootController.Instance.GetPlayerStorageString(), callback);
				}
				else
				{
					// We will just have to keep going without the server data
					EventTools.Fire(callback);
				}
			});
		}

		private Dictionary<string, string> CreateLocalMetaData()
		{
			// Read back by other devices: the device name labels their conflict prompts, and the
			// migration version drives their mismatch check.
			return new Dictionary<string, string>
				{
					{CloudSaveDeviceNameKey, SystemInfo.deviceModel},
					{CloudSaveDeviceIDKey, DeviceInfo.UniqueID},
					{CloudSaveLastKnownIndexKey, DeviceSaveIndex.ToString()},
					{MigrationVersionKey, RootController.Instance.GameMigrationController.MigratorVersion.ToString()}
				};
		}

		private ConflictType HasConflictWithLocalGame(Dictionary<string, long> deviceSyncIndices, int migratorVersion)
		{
			// Here the flag means "remote is not newer": e.g. remote 3 with local 2 gives
			// VersionMismatch, while remote 2 with local 3 goes on to the index check.
			bool conflict = migratorVersion <= RootController.Instance.GameMigrationController.MigratorVersion;
			if (!conflict)
			{
				Debug.LogFormat("[{0}] Conflict with local game detected:\nMigrator version = {1} local vs {2} remote", LogTag, RootController.Instance.GameMigrationController.MigratorVersion, migratorVersion);
				return ConflictType.VersionMismatch;
			}

			conflict = false;
			var conflictingDeviceID = string.Empty;
			long conflictingIndex = -1;
			long lastKnownIndex = 0;
			foreach (var otherDeviceIDIndexPair in deviceSyncIndices)
			{
				// always start by assuming this device is the only (i.e. no other has the same device ID and a bigger index) non-conflicting one
				conflict = !_cloudSaveDeviceIndices.ContainsKey(otherDeviceIDIndexPair.Key) || otherDeviceIDIndexPair.Value > _cloudSaveDeviceIndices[otherDeviceIDIndexPair.Key];
				if (conflict)
				{
					conflictingDeviceID = otherDeviceIDIndexPair.Key;
					conflictingIndex = otherDeviceIDIndexPair.Value;
					// Leaves lastKnownIndex at 0 when the device is unknown locally; the value is
					// only logged.
					_cloudSaveDeviceIndices.TryGetValue(otherDeviceIDIndexPair.Key, out lastKnownIndex);
					break;
				}
			}

			if (conflict)
			{
				Debug.LogFormat("[{0}] Conflict with local game detected:\nLocal  deviceID = {1}\nRemote deviceID = {2}\nlastKnownIndex  = {3}\nactualIndex     = {4}", 
					LogTag, DeviceInfo.UniqueID, conflictingDeviceID, lastKnownIndex, conflictingIndex);
			}

			return conflict
				? ConflictType.Conflict
				: ConflictType.None;
		}
	}
}
