/*
 * Loads the campaign balance settings stored under the "campaign" key. The constructor scans
 * property names of the form campaign_T_C.territory, where T and C count from 1, to work out how
 * many checkpoints each territory has. It then reads the firstVictoryRewardCard of each
 * territory's last checkpoint as that territory's signature card. The goody percentages act as
 * coin multipliers and default to 1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TCG.Properties
{
	using Model;

	[BalancePropertyClass("campaign", true)]
	public class CampaignProperties : BaseProperties
	{
		private const string BaseKeyKey = "campaign";
		private const string GoodyMinCoinPercentageKey = "goodyMinCoinPercentage";
		private const string GoodyMaxCoinPercentageKey = "goodyMaxCoinPercentage";

		private List<int> _checkpointCountInTerritories;
		private List<string> _signatureCardsInTerritories;

		public CampaignProperties() : base(BaseKeyKey)
		{
			InitializeCheckpointsData();
		}

		/// <summary>
		/// The number of territories found by the constructor's scan.
		/// </summary>
		public int TerritoryCount { get { return _checkpointCountInTerritories.Count; } }

		[BalanceProperty(GoodyMinCoinPercentageKey)]
		public float GoodyCoinMinPercentage { get { return GetProperty<float>(GoodyMinCoinPercentageKey, 1f); } }

		[BalanceProperty(GoodyMaxCoinPercentageKey)]
		public float GoodyCoinMaxPercentage { get { return GetProperty<float>(GoodyMaxCoinPercentageKey, 1f); } }

		public int GetCheckpointCountInTerritory(int territory)
		{
			if (territory < 0 || territory >= _checkpointCountInTerritories.Count)
			{
				Debug.LogErrorFormat("{0} is not a valid territory index." , territory);
				// An out-of-range index logs an error and returns -1 instead of throwing.
				return -1;
			}

			return _checkpointCountInTerritories[territory];
		}

		public string GetSignatureCardInTerritory(int territoryIndex)
		{
			if(territoryIndex < 0 || territoryIndex >= _signatureCardsInTerritories.Count)
			{
				Debug.LogErrorFormat("{0} is not a valid territory index.", territoryIndex);
				return string.Empty;
			}

			return _signatureCardsInTerritories[territoryIndex];
		}

		private void InitializeCheckpointsData()
		{
			_checkpointCountInTerritories = new List<int>();
			_signatureCardsInTerritories = new List<string>();

			// Example scan: with keys for 1_1, 1_2, 1_3 and 2_1, the loop finds 1_4 missing and
			// moves to territory 2. It then finds 2_2 missing and moves to territory 3, and stops
			// because 3_1 is missing. The counts come out as [3, 1].
			int territory = 0;
			int checkpoint = 0;
			string checkpointPropertyName = 
				string.Format("campaign_{0}_{1}.territory", territory + 1, checkpoint + 1);

			while (PropsManager.HasProperty(checkpointPropertyName))
			{
				if (territory >= _checkpointCountInTerritories.Count)
				{
					_checkpointCountInTerritories.Add(0);
				}

				// The count is the highest 1-based checkpoint number seen so far in that
				// territory.
				if (_checkpointCountInTerritories[territory] < checkpoint + 1)
				{
					_checkpointCountInTerritories[territory] = checkpoint + 1;
				}

				checkpoint++;

				checkpointPropertyName = 
					string.Format("campaign_{0}_{1}.territory", territory + 1, checkpoint + 1);

				if (!PropsManager.HasProperty(checkpointPropertyName))
				{
					checkpoint = 0;
					territory++;
					checkpointPropertyName = 
						string.Format("campaign_{0}_{1}.territory", territory + 1, checkpoint + 1);
				}
			}

			for (var i = 0; i < _checkpointCountInTerritories.Count; i++)
			{
				// The count equals the 1-based number of the last checkpoint, so this names the
				// last checkpoint's key.
				var propertyName = string.Format("campaign_{0}_{1}.firstVictoryRewardCard", i + 1, _checkpointCountInTerritories[i]);
				
				if(!PropsManager.HasProperty(propertyName))
				{
					Debug.LogErrorFormat("Territory {0} doesn't have a firstVictoryRewardCard defined in the properties.", i + 1);
					// A territory without the key gets no entry in the signature list.
					continue;
				}

				_signatureCardsInTerritories.Add(PropsManager.GetProperty(propertyName, string.Empty));
			}
		}
	}
}
