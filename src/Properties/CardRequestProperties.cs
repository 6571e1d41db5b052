/*
 * Balance values of the friends' card requests: how many copies of a card of each rarity may be
 * asked for and donated by one friend, how long a request stays open and how long a player waits
 * between two requests.
 */
using System;

namespace TCG.Properties
{
	[BalancePropertyClass("cardRequest", true)]
	public class CardRequestProperties : BaseProperties
	{
		private const string TimeToLiveHoursKey = "timeToLiveHours";
		private const string MinTimeBetweenRequestsSecondsKey = "minTimeBetweenRequestsSeconds";

		public CardRequestProperties() : base("cardRequest") { }

		[BalanceProperty(TimeToLiveHoursKey)]
		public TimeSpan TimeToLive
		{
			get { return TimeSpan.FromHours(GetProperty(TimeToLiveHoursKey, 24f)); }
		}

		[BalanceProperty(MinTimeBetweenRequestsSecondsKey)]
		public TimeSpan MinTimeBetweenRequests
		{
			get { return TimeSpan.FromSeconds(GetProperty(MinTimeBetweenRequestsSecondsKey, 28800)); }
		}

		/// <summary>
		/// Read from maxRequest&lt;Rarity&gt;, e.g. cardRequest.maxRequestCommon.
		/// </summary>
		public int MaxRequestForRarity(CardProperties.CardRarity rarity)
		{
			return GetProperty("maxRequest" + rarity, 0);
		}

		/// <summary>
		/// Read from maxDonate&lt;Rarity&gt;, e.g. cardRequest.maxDonateCommon.
		/// </summary>
		public int MaxDonateForRarity(CardProperties.CardRarity rarity)
		{
			return GetProperty("maxDonate" + rarity, 0);
		}
	}
}
