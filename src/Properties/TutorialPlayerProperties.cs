/*
 * One side of a battle tutorial: its deck (card names with their levels, in draw order) and its
 * health.
 */
using System.Collections.Generic;

namespace TCG.Properties
{
    public class TutorialPlayerProperties : BaseProperties
    {
        private const string CardsKey = "cards";
        private const string CardsLevelsKey = "cardsLevels";
        private const string HealthKey = "health";

        public TutorialPlayerProperties(string baseKey) : base(baseKey)
        {
        }

        [BalanceProperty(CardsKey)]
        public List<string> Cards
        {
            get { return GetProperty(CardsKey, new List<string>()); }
        }

        [BalanceProperty(CardsLevelsKey)]
        public List<int> CardsLevels
        {
            get { return GetProperty(CardsLevelsKey, new List<int>()); }
        }

        [BalanceProperty(HealthKey)]
        public float Health
        {
            get { return GetProperty(HealthKey, 100f); }
        }
    }
}
