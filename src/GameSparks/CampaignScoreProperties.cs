/*
 * Reads per-battleground victory points from the backend's battleground score settings and turns
 * them into per-checkpoint property overrides. OnReceivedData takes the "List" array and checks
 * its length against the campaign's territories. It then parses a regular-arena and a boss-arena
 * value from each entry. Only when every entry parses does it pass a key-to-value map to
 * SetProperties. MakeKey builds the keys from territory and checkpoint numbers, and
 * MakeOverriddenKeysList rebuilds the same keys so RemoveMyProperties removes exactly what may
 * have been set.
 */
using System.Collections.Generic;
using GameSparks;
using GameSparks.Core;
using UnityEngine;

using TCG.Utilities;
using TCG.Model;
using TCG.Controller;

namespace TCG.GameSparks {

/// <summary>
/// Retrieves the _Battleground Score Settings_ from GameSparks settings.
/// </summary>
public class CampaignScoreProperties : BaseGSProperties {

  /// <summary>
  /// JSON key used to obtain the list of battleground scores from a response.
  /// </summary>
  private const string BattlegroundListJsonKey = "List";

  /// <summary>
  /// JSON key used to obtain "PointsArena" of a single battleground from the list.
  /// </summary>
  private const string ArenaPointsJsonKey = "PointsArena";

  /// <summary>
  /// JSON key used to obtain "PointsBoss" of a single battleground from the list.
  /// </summary>
  private const string BossPointsJsonKey = "PointsBoss";

  /// <summary>
  /// Readonly identification string used by base class to obtain settings from GS server
  /// </summary>
  // 'override' keyword and the body of this method will be inserted by OVERRIDE_SHORT_CODE_PROPERTY snippet
  // START_OVERRIDE_SHORT_CODE_PROPERTY
#region Code generation
  protected override string ShortCode { get { // Battleground Score Settings
    return "BattlegroundScoreSettings"; } }
#endregion
  // END_OVERRIDE_SHORT_CODE_PROPERTY

  /// <summary>
  /// Remove all properties that we have created.
  /// </summary>
  protected override void RemoveMyProperties() {
    RemoveProperties(MakeOverriddenKeysList());
  }

  /// <summary>
  /// Extracts the settings data from a GSData object and replaces default settongs with them.
  /// The method is expected to modify some variables in this class.
  /// </summary>
  /// <param name="data">Data to parse.</param>
  /// <returns>Whether the data was parsed successfully.</returns>
  protected override bool OnReceivedData(GSData data) {
    List<GSData> battlegrounds = data.GetGSDataList(BattlegroundListJsonKey);
    // Verification guarantees at least Territories.Count entries, which the loop relies on when
    // indexing by i; entries beyond that count are never read.
    if(! VerifyBattlegroundList(battlegrounds)) return false;

    CampaignController cc = RootController.Instance.CampaignController;
    int battlegroundsCount = cc.Territories.Count;
    List<Tuple<int,int>> scores = new List<Tuple<int, int>>();

    // collect scores for each battleground
    for(int i=0; i<battlegroundsCount; i++) {
      GSData battleground = battlegrounds[i];
      int? arena;
      int? boss;
      // Returning on the first bad entry means no override is applied at all, rather than a
      // partial set.
      if(! TryParseBattlegroundProperties(battleground, i, out arena, out boss)) return false;
      // Both values are present here because the parser returns true only when neither is missing.
      scores.Add(new Tuple<int, int>(arena.Value, boss.Value));
    }

    // Apply changes by replacing default properties
    SetProperties(MakePropertyOverrides(scores));

    return true;
  }

  private bool VerifyBattlegroundList(List<GSData> battlegrounds) {
    CampaignController cc = RootController.Instance.CampaignController;

    // A missing key and an empty list are treated alike: both are logged as errors and the data is
    // rejected.
    if(battlegrounds == null || battlegrounds.Count == 0) {
      Debug.LogErrorFormat("List with campaign victory points is missing in the property '{0}' from GS", ShortCode);
      return false;
    }
    if(battlegrounds.Count < cc.Territories.Count) {
      Debug.LogErrorFormat("List with campaign victory points in the property '{0}' from GS contains only {1} out of {2} battlegrounds",
        ShortCode, battlegrounds.Count, cc.Territories.Count);
      return false;
    }
    // Too many entries only produces a warning: the data is still accepted and the surplus is
    // ignored.
    if(battlegrounds.Count > cc.Territories.Count) {
      Debug.LogWarningFormat("List with campaign victory points in the property '{0}' from GS contains {1} battlegrounds, while only {2} are defined in the game. "+
        "Will use only the first {2} from the list.", ShortCode, battlegrounds.Count, cc.Territories.Count);
    }
    return true;
  }

  /// <summary>
  /// The outputs start as null so they are assigned on every return path, including the null-entry
  /// case.
  /// </summary>
  private bool TryParseBattlegroundProperties(GSData battleground, int i, out int? pointsPerArena, out int? pointsPerBoss) {
    pointsPerArena = null;
    pointsPerBoss = null;
    
    if(battleground == null) {
      Debug.LogErrorFormat("List with campaign victory points contains a null reference at index {0}", i);
      return false;
    }
    // Both fields are read before either is checked, so one pass logs every missing field of the
    // entry, not just the first.
    pointsPerArena = battleground.GetInt(ArenaPointsJsonKey);
    pointsPerBoss = battleground.GetInt(BossPointsJsonKey);

    bool error = false;
    if(!pointsPerArena.HasValue) {
      Debug.LogErrorFormat("List with campaign victory points does not contain the number of victory points for a regular arena at index {0}", i);
      error = true;
    }
    if(!pointsPerBoss.HasValue) {
      Debug.LogErrorFormat("List with campaign victory points does not contain the number of victory points for a boss arena at index {0}", i);
      error = true;
    }

    return !error;
  }

  private Dictionary<string, string> MakePropertyOverrides(List<Tuple<int,int>> battlegroundData) {
    CampaignController cc = RootController.Instance.CampaignController;
    Dictionary<string, string> overrides = new Dictionary<string, string>();

    foreach(TerritoryData territory in cc.Territories) {
      // Looks up the score by territory.Index, which assumes indexes run from 0 to
      // Territories.Count-1 in the same order the scores were collected.
      Tuple<int, int> score = battlegroundData[territory.Index];
      foreach(CheckpointData checkpoint in territory.Checkpoints) {
        string key = MakeKey(territory.Number, checkpoint.CheckpointNumber);
        // Boss checkpoints get the second value (PointsBoss) and all others the first
        // (PointsArena). For example, scores (10, 50) give "10" for each regular checkpoint and
        // "50" for the boss one. Concatenating with string.Empty turns the int into its decimal
        // string.
        overrides[key] = string.Empty + (! checkpoint.IsBossCheckpoint() ? score.Value1 : score.Value2);
      }
    }

    return overrides;
  }

  private List<string> MakeOverriddenKeysList() {
    CampaignController cc = RootController.Instance.CampaignController;
    List<string> keysList = new List<string>();

    foreach(TerritoryData territory in cc.Territories) {
      foreach(CheckpointData checkpoint in territory.Checkpoints) {
        keysList.Add(MakeKey(territory.Number, checkpoint.CheckpointNumber));
      }
    }

    return keysList;
  }

  /// <summary>
  /// For battleground 2 and arena 3 this yields "campaign_2_3.victoryPoints".
  /// </summary>
  private string MakeKey(int battlegroundNumber, int arenaNumber) {
    return string.Format("campaign_{0}_{1}.victoryPoints", battlegroundNumber, arenaNumber);
  }
}
}
