/*
 * Describes one league tier: the trophy minimum needed to reach it and the rewards it grants. A
 * league is built from the backend's settings JSON, where missing fields are logged and replaced
 * by 0 trophies or no rewards. It can also be built empty and then filled by Deserialize from a
 * storage dictionary; Serialize writes the same three keys back. Rewards are held as one mixed
 * list, and the DiamondReward, CoinReward and CardPackRewards properties pick out entries by type.
 * Index is not in the JSON and is set separately through SetIndex.
 */
using System;
using System.Collections.Generic;

using GameSparks.Core;
using UnityEngine;

using TCG.CardPacks;
using TCG.ExtensionMethods;
using TCG.Model;
using TCG.Properties;

namespace TCG.GameSparks {

public class League :
  StorageHelpers.IDictionaryStored {
  #region Json Parsing Keys
  private const string MinimumTrophiesJsonKey = "MinTrophies";
  private const string RewardsJsonKey = "Rewards";
  private const string DiamondsJsonKey = "Diamonds";
  private const string CoinsJsonKey = "Coins";
  private const string PackJsonKey = "Pack";
  private const string CardsJsonKey = "Cards";
  #endregion

  #region Serialization/Deserialization Keys
  private const string KeyIndex = "Index";
  private const string KeyMinimumTrophies = "MinimumTrophies";
  private const string KeyRewards = "Rewards";
  #endregion

  /// <summary>
  /// Null data throws, but a malformed object only logs and falls back to defaults, so one bad
  /// league does not abort construction.
  /// </summary>
  public League(GSData data) {
    if(data == null) {
      throw new ArgumentException("Received 'null'.", "data");
    }

    int? minTrophies = data.GetInt(MinimumTrophiesJsonKey);
    GSData rewardData = data.GetGSData(RewardsJsonKey);

    if(!minTrophies.HasValue) {
      Debug.LogErrorFormat("Can't find field '{0}' for type {1}.\nJSON:\n{2}",
                        MinimumTrophiesJsonKey, typeof(League), data.JSON);
    }
    if(rewardData == null) {
      Debug.LogErrorFormat("Can't find field '{0}' for type {1}.\nJSON:\n{2}",
                        RewardsJsonKey, typeof(League), data.JSON);
    }

    MinimumTrophies =  minTrophies.HasValue ? minTrophies.Value : 0;
    Rewards = rewardData != null ? GSDataToRewards(rewardData) : new List<Reward>();
  }

  /// <summary>
  /// Creates empty league (no index, no trophies, no rewards).
  /// </summary>
  public League() { }

  public int Index { get; private set; }
  public int MinimumTrophies { get; private set; }
  public List<Reward> Rewards { get; private set; }

  public int DiamondReward {
    get {
      // Adds up the Amount of every DiamondReward in the list, starting from 0: two diamond
      // entries of 50 and 25 give 75, and none gives 0.
      return Rewards.FoldIf(0, (x, sum) => sum + (x as DiamondReward).Amount, x => x is DiamondReward);
    }
  } //DiamondReward

  public int CoinReward {
    get {
      return Rewards.FoldIf(0, (x, sum) => sum + (x as CoinReward).Amount, x => x is CoinReward);
    }
  } //CoinReward

  public List<CardPackReward> CardPackRewards {
    get {
      return Rewards.MapIf(x => x as CardPackReward, x => x is CardPackReward);
    }
  } //CardPackReward

  /// <summary>
  /// Every reward field is optional, and each present field adds one entry, in the order diamonds,
  /// coins, pack, then cards.
  /// </summary>
  private static List<Reward> GSDataToRewards(GSData rewardData) {
    List<Reward> retList = new List<Reward>();

    int? diamonds = rewardData.GetInt(DiamondsJsonKey);
    int? coins = rewardData.GetInt(CoinsJsonKey);
    string newPack = rewardData.GetString(PackJsonKey);
    GSData newCards = rewardData.GetGSData(CardsJsonKey);

    //diamond reward
    if(diamonds.HasValue) {
      retList.Add(new DiamondReward(diamonds.Value));
    }

    //coin reward
    if(coins.HasValue) {
      retList.Add(new CoinReward(coins.Value));
    }

    //card pack reward
    if(!string.IsNullOrEmpty(newPack)) {
      CardPackType pack;
      // A pack name that does not parse as a CardPackType is dropped without a log message.
      bool parsedSuccessfully = Parser.EnumParse<CardPackType>(newPack, out pack);
      if(parsedSuccessfully) {
        retList.Add(new CardPackReward(pack, CardFoundSource.Tournament));
      }
    }

    //various cards
    if(newCards != null) {
      // A card entry is kept only when its key is one of CardProperties.AllCardNames and its value
      // reads as an int; anything else is skipped silently.
      foreach(var item in newCards.BaseData) {
        List<string> cardNames = CardProperties.AllCardNames;
        string key = item.Key;
        int? value = newCards.GetInt(key);

        if(value.HasValue && cardNames.Contains(key)) {
          retList.Add(new CardReward(key, CardFoundSource.Tournament, value.Value));
        }
      } //end of foreach
    }

    return retList;
  } //GSDataToRewards

  /// <summary>
  /// Deserializes this <see cref="TCG.GameSparks.League"/> from storage dictionary.
  /// </summary>
  /// <param name='storage'>
  /// Storage dictionary to deserialize from.
  /// </param>
  public void Deserialize(Dictionary<string, object> storage) {
    // Missing index or trophy fields read back as 0, the default passed to Get.
    Index = StorageHelpers.DictionaryField.Get<int>(storage, 0, KeyIndex);
    MinimumTrophies = StorageHelpers.DictionaryField.Get<int>(storage, 0, KeyMinimumTrophies);
    Rewards = Reward.DeserializeRewardsList(storage, KeyRewards);
  }

  /// <summary>
  /// Serializes this <see cref="TCG.GameSparks.League"/> into storage dictionary.
  /// </summary>
  /// <returns>
  /// Returns storage dictionary.
  /// </returns>
  public Dictionary<string, object> Serialize() {
    Dictionary<string, object> storage = new Dictionary<string, object>();
    // Serialize all necessary fields with specified keys
    StorageHelpers.DictionaryField.Set<int>(storage, KeyIndex, Index);
    StorageHelpers.DictionaryField.Set<int>(storage, KeyMinimumTrophies, MinimumTrophies);
    StorageHelpers.DictionaryField.Set<List<object>>(storage, KeyRewards, Reward.SerializeRewardsList(Rewards));
    return storage;
  }

  public void SetIndex(int index) {
    Index = index;
  } //SetIndex
}
}
