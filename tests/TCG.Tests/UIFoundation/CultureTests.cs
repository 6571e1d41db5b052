using IXBERO.Localization;
using TCG.Controller;
using TCG.SceneLoading;
using TMPro;
using UnityEngine;
using Xunit;

namespace TCG.Tests.UIFoundation
{
    public class CultureTests : GameTest
    {
        [Fact]
        public void TheChosenCultureOutlivesANewGameAndComesBackAtTheNextStart()
        {
            RootController.Create(BundledProperties);
            Localization.CurrentCulture = new Localization.Culture("de", "German");
            var kept = new NewGameSceneData();
            RootController.Instance.NewGame();
            kept.RestorePlayerPrefs();

            ForgetCulture();
            Assert.Equal(new Localization.Culture("de", "German"), Localization.CurrentCulture);
        }

        [Fact]
        public void UnderAnArabicCultureALabelShowsTheTextJoinedAndInDisplayOrder()
        {
            Localization.CurrentCulture = new Localization.Culture("ar", "Arabic");
            var label = new GameObject("Label").AddComponent<TextMeshProUGUI>();

            // Salam (seen, lam-alef, meem) with a number on a second line: the letters take their
            // joined forms, right to left; the number keeps its digits and order.
            label.SetOriginalText(Localization.Literal("\u0633\u0644\u0627\u0645 20\n(12)"));

            Assert.Equal("20 \uFEE1\uFEFC\uFEB3" + System.Environment.NewLine + "(12)", label.text);
        }
    }
}
