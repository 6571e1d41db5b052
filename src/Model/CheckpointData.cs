/*
 * Holds the saved state of one campaign checkpoint: its territory and checkpoint indices, its win
 * and loss counts, and a goody flag that can be claimed only once. The state lives in a
 * dictionary. Deserialize reads from it and Serialize writes back into the same dictionary, so
 * keys this class does not know survive a round trip. The balance properties are rebuilt from the
 * two indices. Battle outcomes come in through BattleEnded, and a win also advances the
 * territory's progress.
 */
using System.Collections.Generic;
using StorageHelpers;
using TCG.Controller;
using TCG.Properties;

namespace TCG.Model 
{
	public class CheckpointData : IDictionaryStored
	{
		private const string TerritoryIndexKey = "TerritoryIndex";
		private const string CheckpointIndexKey = "CheckpointIndex";
		private const string GlobalCheckpointIndexKey = "GlobalCheckpointIndex";
		/// <summary>
		/// The stored key differs from the property name TimesWon. Changing this string would stop
		/// saved win counts from being read.
		/// </summary>
		private const string TimesWonKey = "TimesBeaten";
		private const string TimesLostKey = "TimesLost";
		private const string HasGoodyKey = "HasGoody";

		private Dictionary<string, object> _storage;
		private CheckpointProperties _properties;

		/// <summary>
		/// Leaves _storage and _properties null, so Deserialize must run before Serialize or
		/// Properties is used.
		/// </summary>
		public CheckpointData() {}

		public CheckpointData(int territory, int checkpoint, int globalcheckpoint) 
		{
			_storage = new Dictionary<string, object>();
			TerritoryIndex = territory;
			CheckpointIndex = checkpoint;
			GlobalCheckpointIndex = globalcheckpoint;
			_properties = new CheckpointProperties(TerritoryIndex, CheckpointIndex);
		}

		public bool HasGoody { get; private set; }

		public int TerritoryIndex { get; private set; }
		public int CheckpointIndex { get; private set; }

		public int GlobalCheckpointIndex { get; private set; }
	
		public int TerritoryNumber { get { return Properties.TerritoryNumber; } }				
		public int CheckpointNumber { get { return Properties.CheckpointNumber; } }	
		public int TimesWon { get; private set; }
		public int TimesLost { get; private set; }
		public CheckpointProperties Properties { get { return _properties; } }
		
		public void Deserialize(Dictionary<string, object> storage)
		{
			_storage = storage;

			// Missing indices read as -1, missing counts as 0, and a missing goody flag as false.
			TerritoryIndex = DictionaryField.Get (storage, -1, TerritoryIndexKey);
			CheckpointIndex = DictionaryField.Get (storage, -1, CheckpointIndexKey);
			GlobalCheckpointIndex = DictionaryField.Get (storage, -1, GlobalCheckpointIndexKey);
			TimesWon = DictionaryField.Get (storage, 0, TimesWonKey);
			TimesLost = DictionaryField.Get (storage, 0, TimesLostKey);

			_properties = new CheckpointProperties(TerritoryIndex, CheckpointIndex);
			HasGoody = DictionaryField.Get (storage, false, HasGoodyKey);
		}

		/// <summary>
		/// Writes into the dictionary passed to Deserialize, or the one made by the constructor,
		/// and returns that same dictionary.
		/// </summary>
		public Dictionary<string, object> Serialize() 
		{
			DictionaryField.Set (_storage, TerritoryIndexKey, TerritoryIndex);
			DictionaryField.Set (_storage, CheckpointIndexKey, CheckpointIndex);
			DictionaryField.Set (_storage, GlobalCheckpointIndexKey, GlobalCheckpointIndex);
			DictionaryField.Set (_storage, TimesWonKey, TimesWon);
			DictionaryField.Set (_storage, TimesLostKey, TimesLost);
			DictionaryField.Set (_storage, HasGoodyKey, HasGoody);

			return _storage;
		}		

		public void BattleEnded(bool playerWon) 
		{
			if(playerWon)
			{
				TimesWon++;
				TerritoryData territory = GetTerritory();
				territory.IncreaseProgress();
			}
			else
			{
				TimesLost++;
			}
		}

		public bool IsBossCheckpoint()
		{
			TerritoryData territory = RootController.Instance.CampaignController.GetTerritory(TerritoryIndex);
			// The boss is the territory's last checkpoint; with 5 checkpoints, index 4 is the
			// boss.
			return (territory.Checkpoints.Count-1) == CheckpointIndex;
		}

		public bool IsInUnlockedTerritory() 
		{
			return TerritoryIndex <= RootController.Instance.CampaignController.GetHighestUnlockedTerritory().Index;
		}

		public TerritoryData GetTerritory() 
		{
			return RootController.Instance.CampaignController.GetTerritory(TerritoryIndex);
		}

		/// <summary>
		/// Read-and-clear: returns true only on the first call after EnableGoody.
		/// </summary>
		public bool ClaimGoody() 
		{
			var hasGoody = HasGoody;
			HasGoody = false;
			return hasGoody;
		}

		public void EnableGoody() 
		{
			HasGoody = true;
		}
	}
}
