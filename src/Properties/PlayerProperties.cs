/*
 * Reads the "player" balance properties: starting currency, the default deck, and two
 * level-indexed tables for player health and XP needed. Index 0 of each table is level 1. The
 * level helpers turn a 1-based level into that index and report out-of-range input by logging and
 * returning -1, or by clamping. MaxLevel ties the two tables together by taking the shorter
 * length, so levels beyond either table are never counted.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace TCG.Properties
{
#pragma warning disable 0414
    [BalancePropertyClass("player", true)]
    public class PlayerProperties: BaseProperties
    {
        private const string BaseKeyKey = "player";
        private const string StartAmountCoinsKey = "startAmountCoins";
        private const string StartAmountDiamondsKey = "startAmountDiamonds";
        private const string DefaultDeckKey = "defaultDeck";
        private const string XpNeededKey = "xpNeeded";
        private const string PlayerHealthKey = "playerHealth";

        public PlayerProperties() : base("player")
        {
        }

        public int MaxLevel  
        {
            get
            {
                // Each property getter reads its list again through GetProperty. Reading once into
                // locals keeps the count check and the return on the same pair of lists.
                var xpNeeded = PlayerXp;
                var playerHealth = PlayerHealth;
                
                if(xpNeeded.Count != playerHealth.Count)
                    Debug.LogWarningFormat("The lengths of properties xpNeeded ({0}) and playerHealth ({1}) don't match. I'll assume the shortest length as the max level.", xpNeeded.Count, playerHealth.Count);

                // Example: 10 xpNeeded entries and 12 playerHealth entries log a warning and give
                // 10. If both tables are missing, both default to empty lists and the result is 0.
                return xpNeeded.Count < playerHealth.Count ? xpNeeded.Count : playerHealth.Count;
            }
        }
                
        [BalanceProperty("startAmountCoins")]
        public long  StartCoins
        {
            // 250 is used only when "startAmountCoins" is absent from the properties.
            get { return GetProperty(StartAmountCoinsKey, 250L); }
        }

        [BalanceProperty("startAmountDiamonds")]
        public long StartDiamonds
        {
            get { return GetProperty(StartAmountDiamondsKey, 250L); }
        }
        [BalanceProperty("defaultDeck")]
        public List<string> DefaultDeckCardNames
        {
            // A missing "defaultDeck" gives an empty list, not null, so callers can iterate
            // without a check.
            get { return GetProperty(DefaultDeckKey, new List<string>()); }
        }

        [BalanceProperty("playerHealth")]
        public List<float> PlayerHealth
        { 
            get { return GetProperty(PlayerHealthKey, new List<float>()); }
        }
        
        [BalanceProperty("xpNeeded")]
        public List<int> PlayerXp
        { 
            get { return GetProperty(XpNeededKey, new List<int>());}
        }
        
        public float GetPlayerHealthAtLevel(int level)
        {
            // Levels are 1-based. Zero and negative levels give -1, which callers must not treat
            // as a real health value.
            if(level <= 0)
            {
                Debug.LogErrorFormat("level should be >= 1, but was {0}", level);
                return -1;
            }
            
            var playerHealth = PlayerHealth;
            
            // Levels above the table are clamped to the last entry. Example: with 5 entries, level
            // 8 returns the value for level 5. With an empty table the clamp yields index -1, so a
            // non-empty playerHealth list is a precondition for positive levels.
            if(level > playerHealth.Count) 
            {
                Debug.LogWarningFormat("Trying to get player health for level {0}, but the properties only define levels up to {1}. Using the value for level {1}.", level,playerHealth.Count);
                level = playerHealth.Count;
            }
            
            return playerHealth[level -1];
        }
        
        public int GetXPNeededForLevel(int level)
        {
            if(level < 1)
            {
                Debug.LogErrorFormat("level should be >= 1, but was {0}", level);
                return -1;
            }
            
            var xpNeeded = PlayerXp;
            
            // Unlike health, XP is not clamped. Example: xpNeeded [0, 100, 250] gives 100 for
            // level 2 and -1 with an error for level 4.
            if(xpNeeded.Count < level) 
            {
                Debug.LogErrorFormat("Trying to get xpNeeded for level {0}, but the properties only define levels up to {1}.", level, xpNeeded.Count);
                return -1;
            }
            
            return xpNeeded[level - 1];
        }
    }
#pragma warning restore 0414
}
