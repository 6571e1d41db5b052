using System.Collections.Generic;
using IXBERO.AlertSystem;
using Xunit;

namespace TCG.Tests.Tutorial
{
    public class TraitTutorialTests : TutorialTest
    {
        [Fact]
        public void TheThirdBattleTutorialsOpponentPlaysEachTraitCardItsScriptOrdersAndTheBattleEnds()
        {
            StartThirdBattleTutorial();
            var played = new List<string>();
            Battle.Controller.OnOpponentCardPlayedEvent += slot => played.Add(Battle.Controller.Opponent.Table[slot].OriginalCard.Name);

            // The fast attacker at once, then the drain and the ambush card each some seconds
            // after the battle resumes; the battle then runs to its end.
            var end = AlertController.Instance.GetAlert<GenericAlert>();
            Assert.True(PlayUntil(() => end.Status == AlertStatus.Shown));
            Assert.Equal(new[] { "Archer", "Slinger", "Scout" }, played.GetRange(0, 3));
        }
    }
}
