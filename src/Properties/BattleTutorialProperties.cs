/*
 * The scripted battle of the tutorial with the given 0-based index: the player's and the
 * opponent's side (blocks battleTutorial_N_player and battleTutorial_N_opponent) and the
 * opponent's AI (block battleTutorial_N_ai).
 */
using TCG.Tutorial;

namespace TCG.Properties
{
    public class BattleTutorialProperties
    {
        public BattleTutorialProperties(int tutorialIndex)
        {
            var baseKey = "battleTutorial_" + tutorialIndex;
            PlayerProperties = new TutorialPlayerProperties(baseKey + "_player");
            OpponentProperties = new TutorialPlayerProperties(baseKey + "_opponent");
            AIProperties = new AIPropertiesTutorial(baseKey + "_ai");
        }

        public TutorialPlayerProperties PlayerProperties { get; private set; }
        public TutorialPlayerProperties OpponentProperties { get; private set; }
        public AIProperties AIProperties { get; private set; }
    }
}
