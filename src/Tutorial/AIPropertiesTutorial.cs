/*
 * Tutorial subclass of AIProperties that passes its base key straight through.
 */
using TCG.Properties;

namespace TCG.Tutorial
{
    public class AIPropertiesTutorial : AIProperties
    {
        public AIPropertiesTutorial(string baseKey) : base(baseKey)
        {

        }
    }
}
