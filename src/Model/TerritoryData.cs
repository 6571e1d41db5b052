/*
 * One territory of the campaign map: its checkpoints in order and how many of them have been won
 * in turn. The current checkpoint is the next one to win; after the boss (the last checkpoint) the
 * territory starts over from its first checkpoint. A territory counts as completed once its boss
 * has been won.
 */
using System;
using System.Collections.Generic;
using StorageHelpers;

namespace TCG.Model
{
	public class TerritoryData
	{
		private const string ProgressKey = "Progress";
		private const string CheckpointsKey = "Checkpoints";

		private readonly Dictionary<string, object> _storage;
		private readonly Action<TerritoryData> _progressChanged;

		public TerritoryData(int index, int checkpointCount, int firstGlobalCheckpointIndex, Dictionary<string, object> storage, Action<TerritoryData> progressChanged)
		{
			Index = index;
			_storage = storage;
			_progressChanged = progressChanged;

			Progress = DictionaryField.Get(storage, 0, ProgressKey);
			Checkpoints = SubListDictionary<CheckpointData>.FromStorage(storage, CheckpointsKey);
			if (Checkpoints.Count != checkpointCount)
			{
				Checkpoints = new List<CheckpointData>();
				for (int i = 0; i < checkpointCount; i++)
				{
					Checkpoints.Add(new CheckpointData(index, i, firstGlobalCheckpointIndex + i));
				}
			}
		}

		/// <summary>
		/// 0-based position in the campaign.
		/// </summary>
		public int Index { get; private set; }

		/// <summary>
		/// 1-based, as the properties and the server count territories.
		/// </summary>
		public int Number { get { return Index + 1; } }

		public List<CheckpointData> Checkpoints { get; private set; }

		/// <summary>
		/// Checkpoints won in turn since the territory was first entered.
		/// </summary>
		public int Progress { get; private set; }

		public bool IsCompleted { get { return Progress >= Checkpoints.Count; } }

		public CheckpointData CurrentCheckpointData
		{
			get { return Checkpoints[Progress % Checkpoints.Count]; }
		}

		public void IncreaseProgress()
		{
			Progress++;
			if (_progressChanged != null)
			{
				_progressChanged(this);
			}
		}

		public Dictionary<string, object> Serialize()
		{
			DictionaryField.Set(_storage, ProgressKey, Progress);
			DictionaryField.Set(_storage, CheckpointsKey, SubListDictionary<CheckpointData>.ToStorage(Checkpoints));
			return _storage;
		}
	}
}
