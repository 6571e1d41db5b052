using System;
using System.IO;
using IXBERO.Localization;
using TMPro;
using UnityEngine;
using Xunit;

namespace TCG.Tests.UIFoundation
{
    public class LocalizationTests : GameTest
    {
        [Fact]
        public void FormatsAKeyWithArgumentsFromTheShippedTexts()
        {
            var text = Localization.Format(Localization.Key("buy_more_coins_message"), Localization.Integer(120), Localization.Integer(20L));

            Assert.Equal("You need 120 coins. You are missing 20 coins. Do you want to buy more?", text.Translate());
            Assert.Equal("Rarity: <color=#FF0000FF>Epic</color>",
                Localization.Format("{0}: {1}", Localization.Key("card_rarity"), Localization.Colored(Color.red, CalrofenLocalizations.GetRarity(Properties.CardProperties.CardRarity.Epic))).Translate());
        }

        [Fact]
        public void TextLocalizerUpdatesALabelWhenTheCultureChanges()
        {
            string resources = Path.Combine(Path.GetTempPath(), "tcg-loc-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(resources, "Localization"));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Resources", "Localization", "English.txt"), Path.Combine(resources, "Localization", "English.txt"));
            File.WriteAllText(Path.Combine(resources, "Localization", "TestGerman.txt"), "yes=Ja\n");
            string previousResources = Environment.GetEnvironmentVariable("TCG_RESOURCES_DIR");
            Environment.SetEnvironmentVariable("TCG_RESOURCES_DIR", resources);
            try
            {
                var yes = new GameObject("Yes").AddComponent<TextMeshProUGUI>();
                var no = new GameObject("No").AddComponent<TextMeshProUGUI>();
                TextLocalizer.SetOriginalText(yes, Localization.Key("yes"));
                no.SetOriginalText(Localization.Key("no"));
                Assert.Equal("Yes", yes.text);

                Localization.CurrentCulture = new Localization.Culture("de", "TestGerman");

                Assert.Equal("Ja", yes.text);
                // A key the culture lacks falls back to the English text.
                Assert.Equal("No", no.text);
            }
            finally
            {
                Localization.CurrentCulture = new Localization.Culture("en", "English");
                Environment.SetEnvironmentVariable("TCG_RESOURCES_DIR", previousResources);
                Directory.Delete(resources, true);
            }
        }
    }
}
