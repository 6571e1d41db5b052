/*
 * The campaign's territories and their checkpoints, built from the campaign properties, with the
 * progress saved per territory. A territory is unlocked when it is the first one or the one before
 * it is completed. CampaignProgressChangedEvent tells the 1-based territory and checkpoint numbers
 * of the checkpoint that is current after a win.
 */
using System;
using System.Collections.Generic;
using StorageHelpers;
using TCG.Model;
using TCG.Properties;
using TCG.Utilities;

namespace TCG.Controller
{
	public class CampaignController : IController
	{
		private const string TerritoriesKey = "Territories";

		/// <summary>
		/// Args: territory number, checkpoint number (both 1-based).
		/// </summary>
		public event Action<int, int> CampaignProgressChangedEvent;

		private readonly Dictionary<string, object> _storage;

		public CampaignController(Dictionary<string, object> storage)
		{
			_storage = storage;
			Territories = new List<TerritoryData>();

			var properties = new CampaignProperties();
			var territoriesStorage = SubDictionary.GetOrCreate(storage, TerritoriesKey);
			int globalCheckpointIndex = 0;
			for (int i = 0; i < properties.TerritoryCount; i++)
			{
				int checkpointCount = properties.GetCheckpointCountInTerritory(i);
				var territoryStorage = SubDictionary.GetOrCreate(territoriesStorage, i.ToString());
				Territories.Add(new TerritoryData(i, checkpointCount, globalCheckpointIndex, territoryStorage, OnProgressChanged));
				globalCheckpointIndex += checkpointCount;
			}
		}

		public List<TerritoryData> Territories { get; private set; }

		public TerritoryData GetTerritory(int index)
		{
			return Territories[index];
		}

		/// <summary>
		/// The first territory not completed yet, or the last one when all are.
		/// </summary>
		public TerritoryData GetHighestUnlockedTerritory()
		{
			foreach (var territory in Territories)
			{
				if (!territory.IsCompleted)
				{
					return territory;
				}
			}
			return Territories[Territories.Count - 1];
		}

		public Dictionary<string, object> Serialize()
		{
			var territoriesStorage = SubDictionary.GetOrCreate(_storage, TerritoriesKey);
			foreach (var territory in Territories)
			{
				territoriesStorage[territory.Index.ToString()] = territory.Serialize();
			}
			return _storage;
		}

		public void Delete()
		{
			CampaignProgressChangedEvent = null;
		}

		private void OnProgressChanged(TerritoryData territory)
		{
			CampaignProgressChangedEvent.Fire(territory.Number, territory.CurrentCheckpointData.CheckpointIndex + 1);
		}
	}
}
