/*
 * An AI controller that overrides the energy and own-card-defeated notifications with empty bodies
 * and uses the regular AI properties.
 */
using TCG.Model;
using UnityEngine;
using TCG.Properties;

namespace TCG.Battle
{
    public class AiControllerStub : AiControllerBase
    {
        public override void NotifyEnergyIncreased()
        {
            // Intentionally left empty.
        }

        public override void NotifyOwnCardDefeated(int tableIndex)
        {
            // Intentionally left empty.
        }

        protected override AIProperties CreateAiProperties()
        {
            return new AIPropertiesRegular();
        }
    }
}
