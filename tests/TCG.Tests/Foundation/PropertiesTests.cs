/*
 * Tests the layered property manager: a bundled layer read from the properties text, followed by
 * two custom override layers, where a later layer's value hides an earlier one's. It covers change
 * and batch events, conversion of text to the type a caller asks for, and override layers
 * surviving SaveAll and a new RootController.
 */
using System.Collections.Generic;
using TCG.Controller;
using TCG.Properties;
using Xunit;

namespace TCG.Tests.Foundation
{
    public class PropertiesTests : GameTest
    {
        private const string DurationKey = "battle.battleDurationSeconds";

        /// <summary>
        /// The layers are passed in precedence order: the bundled layer first, the last layer
        /// winning.
        /// </summary>
        private static CombinedPropertiesManager CreateProperties()
        {
            return new CombinedPropertiesManager(new CachedPropertiesManager(BundledProperties).Load(),
                new CustomPropertiesManager("gamesparks"), new CustomPropertiesManager("quanotro"));
        }

        [Fact]
        public void LaterLayerOverridesBundledValueFiresChangesAndSurvivesARestart()
        {
            var changes = new List<string>();
            RootController.Create(BundledProperties);
            var properties = RootController.Instance.PropertiesManager;
            properties.PropertyChangedEvent += (key, change) => changes.Add(key + " " + change);
            // While no override layer holds the key, the bundled 120 seconds applies.
            Assert.Equal(120f, new BattleProperties().BattleDurationInSeconds);

            properties.GetOverriddenProperties("quanotro").ReplaceProperties(new Dictionary<string, string> { { DurationKey, "60" } });
            properties.GetOverriddenProperties("gamesparks").SetProperties(new Dictionary<string, string> { { DurationKey, "90.5" } });

            // The last layer's 60 hides the middle layer's 90.5. Each layer's first set of the key
            // still fires its own Added event, even though the second set left the visible value
            // unchanged.
            Assert.Equal(60f, new BattleProperties().BattleDurationInSeconds);
            Assert.Equal(new[] { DurationKey + " Added", DurationKey + " Added" }, changes);
            RootController.Instance.SaveAll();
            RootController.Delete();

            // The new controller reads the saved override layers back, so 60 still applies.
            // Removing the key from the last layer then exposes the middle layer's 90.5.
            RootController.Create(BundledProperties);
            Assert.Equal(60f, new BattleProperties().BattleDurationInSeconds);
            RootController.Instance.PropertiesManager.GetOverriddenProperties("quanotro").RemoveProperties(new[] { DurationKey });
            Assert.Equal(90.5f, new BattleProperties().BattleDurationInSeconds);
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

            // Replacing the layer removes keys missing from the new map and changes the rest, all
            // in one batch, so PropertiesSetEvent fires once. With energyStart removed, the
            // bundled 3 shows again.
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

            // List text is split at commas, with items trimmed and empty items skipped, so " 5, ,7
            // " gives [5, 7]. Text that does not parse, such as "lots", gives the passed default
            // of -1.
            Assert.Equal(new List<int> { 5, 7 }, properties.GetProperty("player.xpNeeded", new List<int>()));
            Assert.Equal(-1f, properties.GetProperty("battle.energyStart", -1f));
            Assert.Equal(CardProperties.CardRarity.Legendary, properties.GetProperty("Dragon.rarity", CardProperties.CardRarity.Common));
            Assert.Equal(250L, properties.GetProperty("player.startAmountCoins", 0L));
            Assert.Equal("x", properties.GetOptionalProperty("no.such", "x"));
        }
    }
}
