/*
 * Battle balance settings read from the remote configuration under the "battle" key. Each getter
 * passes its key and a built-in fallback to the base class lookup.
 */
namespace TCG.Properties
{
	[BalancePropertyClass("battle", true)]
	public class BattleProperties : BaseProperties
	{
		private const string BattleDurationSecondsKey = "battleDurationSeconds";
		private const string EnergyGainPerSecondKey = "energyGainPerSecond";
		private const string PrePlayTimeInSecondsKey = "prePlayTimeInSeconds";
		private const string EnergyStartKey = "energyStart";

		public BattleProperties() : base ("battle") { }

		[BalanceProperty(BattleDurationSecondsKey)]
		public float BattleDurationInSeconds
		{
			// Fallback of 120 seconds makes a two-minute battle when the key is unset.
			get { return GetProperty(BattleDurationSecondsKey, 120.0f); }
		}

		[BalanceProperty(EnergyGainPerSecondKey)]
		public float EnergyGainPerSecond
		{
			get { return GetProperty(EnergyGainPerSecondKey, 1.0f); }
		}

		[BalanceProperty(PrePlayTimeInSecondsKey)]
		public float PrePlayTimeInSeconds
		{
			// Fallback of zero seconds means no pre-play time unless configured.
			get { return GetProperty(PrePlayTimeInSecondsKey, 0.0f); }	
		}

		[BalanceProperty(EnergyStartKey)]
		public float EnergyStartingValue
		{
			// Fallback of zero means both sides start with no energy unless configured.
			get { return GetProperty(EnergyStartKey, 0.0f); }	
		}
	}
}
