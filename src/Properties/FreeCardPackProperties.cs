/*
 * Balance settings of the free card packs, under the block "freeCardPacks": the timed pack that
 * comes back after an interval, and the victory pack earned by a number of campaign wins.
 */
using TCG.CardPacks;

namespace TCG.Properties
{
	[BalancePropertyClass("freeCardPacks", true)]
	public class FreeCardPackProperties : BaseProperties
	{
		private const string TimedPackIntervalSecondsKey = "timedPackIntervalSeconds";
		private const string TimedPackTypeKey = "timedPackType";
		private const string VictoriesNeededKey = "victoriesNeeded";
		private const string VictoryPackTypeKey = "victoryPackType";

		public FreeCardPackProperties() : base("freeCardPacks")
		{
		}

		[BalanceProperty(TimedPackIntervalSecondsKey)]
		public int TimedPackIntervalSeconds
		{
			get { return GetProperty(TimedPackIntervalSecondsKey, 14400); }
		}

		[BalanceProperty(TimedPackTypeKey)]
		public CardPackType TimedPackType
		{
			get { return ParseType(GetProperty(TimedPackTypeKey, "Wooden"), CardPackType.Wooden); }
		}

		[BalanceProperty(VictoriesNeededKey)]
		public int VictoriesNeeded
		{
			get { return GetProperty(VictoriesNeededKey, 10); }
		}

		[BalanceProperty(VictoryPackTypeKey)]
		public CardPackType VictoryPackType
		{
			get { return ParseType(GetProperty(VictoryPackTypeKey, "Silver"), CardPackType.Silver); }
		}

		private static CardPackType ParseType(string name, CardPackType fallback)
		{
			CardPackType type;
			return Parser.EnumParse(name, out type) ? type : fallback;
		}
	}
}
