/*
 * Sends cloud-save events to the GameSparks backend for one save id: fetch its metadata, pull its
 * data, or push new data along with a string metadata map. Replies are wrapped in result objects
 * whose properties read sync flags, dates, metadata and per-device indices from the reply's script
 * data on every access. Fetch and pull call back at once with a NoConnection result when the
 * backend is unavailable or the player is not authenticated, while push then sends nothing and
 * never calls back. After Delete, replies that arrive are dropped and no callback runs.
 */
namespace GameSparks
{
	using System.Collections.Generic;

	using GameSparks.Api.Requests;
	using GameSparks.Core;
	using GameSparks.Platform;

	using TCG.Utilities;

    /// <summary>
    /// Base class to manage game sparks communications
    /// </summary>
    public class GameSparksCloudSaveController : GameSparksControllerBase
	{
		#region Inner types

		/// <summary>
		/// Reads the sync fields from a reply's script data. When built with an empty GSData, as on
		/// errors or no connection, each getter falls back to a default: false, null, an empty
		/// dictionary, -1 or an empty string. Every getter re-reads the data, so the dictionary
		/// properties return a new copy per call.
		/// </summary>
		public class CloudSaveMetaDataResult : Result
		{
			#region Protected fields

			protected GSData data;

			#endregion Protected fields

			#region Constructors

			public CloudSaveMetaDataResult(GSError error, GSData scriptData) : base(error)
			{
				this.data = scriptData;
			}

			#endregion Constructors

			#region Properties

			public bool HasSyncData
			{
				get
				{
					bool? hasValue = this.data.GetBoolean(ServerHasSyncDataKey);
					return hasValue.HasValue ? hasValue.Value : false;
				}
			}

			public System.DateTime? LastSyncDate
			{
				get
				{
					long? lastSyncDateMilliseconds = this.data.GetLong(GameSparksCloudSaveController.ServerLastSyncDateKey);
					if (lastSyncDateMilliseconds.HasValue)
					{
						// The server sends milliseconds since the Unix epoch in UTC; for example
						// 90000 gives 1 minute 30 seconds after the epoch.
						System.DateTime baseDate = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
						return baseDate.AddMilliseconds(lastSyncDateMilliseconds.Value);
					}

					return null;
				}
			}

			public System.TimeSpan? LastSyncDateDiff
			{
				get
				{
					long? lastSyncDiffMilliseconds = this.data.GetLong(GameSparksCloudSaveController.ServerLastSyncDateDiffKey);
					if (lastSyncDiffMilliseconds.HasValue)
					{
						// A plain duration in milliseconds, not a date; 1500 gives 1.5 seconds.
						return System.TimeSpan.FromMilliseconds(lastSyncDiffMilliseconds.Value);
					}

					return null;
				}
			}

			public Dictionary<string, string> LastSyncMetaData
			{
				get
				{
					Dictionary<string, string> d = new Dictionary<string, string>();
					GSData gsData = this.data.GetGSData(GameSparksCloudSaveController.ServerLastSyncMetaDataKey);
					if (gsData == null)
					{
						return d;
					}
					foreach (KeyValuePair<string, object> pair in gsData.BaseData)
					{
						// Every metadata value is stored by its ToString form, whatever type the
						// server sent.
						d.Add(pair.Key, pair.Value.ToString());
					}

					return d;
				}
			}

			public Dictionary<string, long> DeviceSyncIndices
			{
				get
				{
					Dictionary<string, long> d = new Dictionary<string, long>();
					GSData gsData = this.data.GetGSData(GameSparksCloudSaveController.ServerDeviceSyncIndicesKey);
					if (gsData == null)
					{
						return d;
					}
					foreach (KeyValuePair<string, object> pair in gsData.BaseData)
					{
						// Indices arrive as objects and are parsed from their string form; a value
						// that is not an integer makes long.Parse throw a FormatException.
						d.Add(pair.Key, long.Parse(pair.Value.ToString()));
					}

					return d;
				}
			}

			public int MigrationVersion
			{
				get
				{
					// The migration version is read from inside the last sync metadata, not from
					// the top level; an absent key gives -1, and a non-integer value throws from
					// int.Parse.
					Dictionary<string, string> metadata = this.LastSyncMetaData;
					if (metadata.ContainsKey(GameSparksCloudSaveController.MigrationVersionKey))
					{
						return int.Parse(metadata[GameSparksCloudSaveController.MigrationVersionKey]);
					}

					return -1;

				}
			}

			public string GameVersion
			{
				get
				{
					// Unlike the migration version, the game version is read from the top level of
					// the reply.
					string value = this.data.GetString(GameSparksCloudSaveController.GameVersionKey);
					if (string.IsNullOrEmpty(value))
					{
						return string.Empty;
					}

					return value;
				}
			}

			#endregion Properties
		}

		public class CloudSaveDataResult : CloudSaveMetaDataResult
		{
			#region Constructors

			public CloudSaveDataResult(GSError error, GSData scriptData) : base(error, scriptData)
			{
			}

			#endregion Constructors

			#region Methods

			public string LastSyncData()
			{
				return this.data.GetString(ServerLastSyncDataKey);
			}

			#endregion Methods
		}

		public enum ConflictType
		{
			None,
			VersionMismatch,
			Conflict
		}

		#endregion Inner types

		#region Constants

		private const string Tag = "CloudSave";

		// Server-side Data Keys
		private const string ServerHasSyncDataKey = "HasSyncData";
		/// <summary>
		/// These keys must match the field names the server scripts write into the reply's script
		/// data.
		/// </summary>
		private const string ServerLastSyncDateKey = "LastSyncDate";
		private const string ServerLastSyncDateDiffKey = "LastSyncDateDiff";
		private const string ServerLastSyncMetaDataKey = "LastSyncMetaData";
		private const string ServerLastSyncDataKey = "LastSyncData";
		private const string ServerDeviceSyncIndicesKey = "DeviceSyncIndices";

		// Commonly Used Metadata Keys
		private const string MigrationVersionKey = "MigrationVersion";
		private const string GameVersionKey = "GameVersion";

		#endregion Constants

		#region Constructors

		public GameSparksCloudSaveController(Dictionary<string, object> storage)
		{
			this.Deserialize(storage);
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// Set by Delete and never cleared; every reply handler checks it before touching
		/// callbacks.
		/// </summary>
		protected bool Destroyed { get; private set; }

		#endregion Properties

		#region Methods

		#region Life Cycle

		/// <summary>
		/// Returns an empty map here; subclasses override it together with Deserialize so that the
		/// state saved here can be handed back through the constructor.
		/// </summary>
		public virtual Dictionary<string, object> Serialize()
		{
			Dictionary<string, object> storage = new Dictionary<string, object>();

			return storage;
		}

		protected virtual void Deserialize(Dictionary<string, object> storage)
		{
		}

		public virtual void Delete()
		{
			this.Destroyed = true;
		}

		#endregion Life Cycle

		#region GameSparks API Calls

		public void FetchCloudSaveMetaData(string id, System.Action<CloudSaveMetaDataResult> callback)
		{
			if (GS.Available && GS.Authenticated)
			{
				new LogEventRequest_CloudSaveFetchMetaData()
					.Set_DataID(id)
					.SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
					.SetDurable(false)
					.Send((response) =>
					{
						// A reply that arrives after Delete is dropped and the callback never
						// runs.
						if (this.Destroyed)
						{
							return;
						}

						this.LogErrors(response);
						if (response.HasErrors)
						{
							// On error the result carries the error code with empty data, so no
							// partial fields from a failed reply reach the caller.
							Result result = this.FormulateResult(response);
							callback.Fire(new CloudSaveMetaDataResult(result.Error, new GSData()));
							return;
						}

						CloudSaveMetaDataResult cloudSaveMetaDataResult = new CloudSaveMetaDataResult(GSError.None, response.ScriptData);
						callback.Fire(cloudSaveMetaDataResult);
						return;
					});
			}
			else
			{
				// No request is sent; the callback runs at once, before this method returns.
				callback.Fire(new CloudSaveMetaDataResult(GSError.NoConnection, new GSData()));
			}
		}

		public void PullCloudSaveData(string id, System.Action<CloudSaveDataResult> callback)
		{
			if (GS.Available && GS.Authenticated)
			{
				new LogEventRequest_CloudSavePullData()
					.Set_DataID(id)
					.SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
					.SetDurable(false)
					.Send((response) =>
					{
						if (this.Destroyed)
						{
							return;
						}

						this.LogErrors(response);
						if (response.HasErrors)
						{
							Result result = this.FormulateResult(response);
							callback.Fire(new CloudSaveDataResult(result.Error, new GSData()));
							return;
						}

						CloudSaveDataResult cloudSaveDataResult = new CloudSaveDataResult(GSError.None, response.ScriptData);
						callback.Fire(cloudSaveDataResult);
						return;
					});
			}
			else
			{
				callback.Fire(new CloudSaveDataResult(GSError.NoConnection, new GSData()));
			}
		}

		/// <summary>
		/// Gives no result back: the callback runs once the reply arrives, with or without errors,
		/// and is never called when offline because nothing is sent.
		/// </summary>
		public void PushCloudSaveData(string id, Dictionary<string, string> metadata, string data, System.Action callback = null)
		{
			if (GS.Available && GS.Authenticated)
			{
				UnityEngine.Debug.LogFormat("[{0}] Pushing data for savegame '{1}'.", Tag, id);

				new LogEventRequest_CloudSavePushData()
					.Set_DataID(id)
					.Set_MetaData(this.ToGSData(metadata))
					.Set_Data(data)
					.SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
					.SetDurable(false)
					.Send((response) =>
					{
						if (this.Destroyed)
						{
							return;
						}

						this.LogErrors(response);
						callback.Fire();
						return;
					});
			}
		}

		#endregion GameSparks API Calls

		/// <summary>
		/// Copies every entry into a new GSData as string values; a null dictionary throws when it
		/// is enumerated.
		/// </summary>
		private GSData ToGSData(Dictionary<string, string> dict)
		{
			GSData gsData = new GSData();
			foreach (var item in dict)
			{
				gsData.BaseData.Add(item.Key, item.Value);
			}

			return gsData;
		}

		#endregion Methods
	}
}
