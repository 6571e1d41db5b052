/*
 * Tutorial opponent AI that uses injected properties and plays cards only while enabled, below its
 * property cap and below three used slots.
 */
using UnityEngine;
using TCG.Properties;
using TCG.Battle;

namespace TCG.Tutorial
{
	public class AiControllerTutorial : AiControllerRegular
	{
		protected override AIProperties CreateAiProperties()
		{
			return Properties;
		}

		public void SetAiProperties(AIProperties properties)
		{
			Properties = properties;
		}

		protected override bool WantsToPlayCards()
		{
			return _isEnabled && UsedTableSlots < Properties.MaxTableSlotsUsed && UsedTableSlots < 3;
		}
	}
}
