using System.Collections.Generic;
using TCG.Properties;
using UnityEngine;
using Xunit;

namespace TCG.Tests.Foundation
{
    public class PropertiesTests : GameTest
    {
        private const string DurationKey = "battle.battleDurationSeconds";

        private static CombinedPropertiesManager CreateProperties()
        {
            var bundled = Resources.Load<TextAsset>("BalanceProperties").text;
            return new CombinedPropertiesManager(new CachedPropertiesManager(bundled).Load(),
                new CustomPropertiesManager("gamesparks"), new CustomPropertiesManager("quanotro"));
        }

        [Fact]
        public void LaterLayerOverridesBundledValueFiresChangesAndSurvivesSaving()
        {
            var properties = CreateProperties();
            var changes = new List<string>();
            properties.PropertyChangedEvent += (key, change) => changes.Add(key + " " + change);
            Assert.Equal(120f, properties.GetProperty(DurationKey, 0f));

            properties.GetOverriddenProperties("quanotro").ReplaceProperties(new Dictionary<string, string> { { DurationKey, "60" } });
            properties.GetOverriddenProperties("gamesparks").SetProperties(new Dictionary<string, string> { { DurationKey, "90.5" } });
            Assert.Equal(60f, properties.GetProperty(DurationKey, 0f));
            Assert.Equal(new[] { DurationKey + " Added", DurationKey + " Added" }, changes);

            var saved = Storage(properties.Serialize());
            var restored = CreateProperties();
            restored.Deserialize(saved);
            Assert.Equal(60f, restored.GetProperty(DurationKey, 0f));

            restored.GetOverriddenProperties("quanotro").RemoveProperties(new[] { DurationKey });
            Assert.Equal(90.5f, restored.GetProperty(DurationKey, 0f));
        }

        [Fact]
        public void ReplacingALayerRemovesKeysItNoLongerHolds()
        {
            var properties = CreateProperties();
            var layer = properties.GetOverriddenProperties("quanotro");
            layer.SetProperties(new Dictionary<string, string> { { DurationKey, "60" }, { "battle.energyStart", "5" } });
            var changes = new List<string>();
            var batches = 0;
            properties.PropertyChangedEvent += (key, change) => changes.Add(key + " " + change);
            properties.PropertiesSetEvent += () => batches++;

            layer.ReplaceProperties(new Dictionary<string, string> { { DurationKey, "61" } });

            Assert.Equal(new[] { "battle.energyStart Removed", DurationKey + " Changed" }, changes);
            Assert.Equal(1, batches);
            Assert.Equal(3f, properties.GetProperty("battle.energyStart", 0f));
        }

        [Fact]
        public void ValuesConvertToTheTypeAskedAndBadTextGivesTheDefault()
        {
            var properties = CreateProperties();
            properties.GetOverriddenProperties("gamesparks").SetProperties(new Dictionary<string, string>
            {
                { "player.xpNeeded", " 5, ,7 " },
                { "battle.energyStart", "lots" }
            });

            Assert.Equal(new List<int> { 5, 7 }, properties.GetProperty("player.xpNeeded", new List<int>()));
            Assert.Equal(-1f, properties.GetProperty("battle.energyStart", -1f));
            Assert.Equal(CardProperties.CardRarity.Legendary, properties.GetProperty("Dragon.rarity", CardProperties.CardRarity.Common));
            Assert.Equal(250L, properties.GetProperty("player.startAmountCoins", 0L));
            Assert.Equal("x", properties.GetOptionalProperty("no.such", "x"));
        }

        private static Dictionary<string, object> Storage(Dictionary<string, object> saved)
        {
            return IXBERO.Storage.Storage.StringToDict(IXBERO.Storage.Storage.DictToString(saved));
        }
    }
}
