/*
 * Exposes the split-test settings from the "abTest" balance properties: the player level from
 * which the card pack discount tutorial may start, the discount group the player is in ("A" timed,
 * "B" one-time, "C" none) and the length of the timed discount.
 */
namespace TCG.Properties
{
    [BalancePropertyClass("abTest", true)]
    public class ABTestProperties : BaseProperties
    {
        private const string CardPackDiscountPlayerLevelKey = "cardPackDiscountPlayerLevel";
        private const string CardPackDiscountGroupKey = "cardPackDiscountGroup";
        private const string TimedCardPackDiscountDurationKey = "timedCardPackDiscountDuration";

        public ABTestProperties()
            : base("abTest")
        {
        }

        [BalanceProperty(CardPackDiscountPlayerLevelKey)]
        public int CardPackDiscountPlayerLevel
        {
            get { return GetProperty(CardPackDiscountPlayerLevelKey, 5); }
        }

        [BalanceProperty(CardPackDiscountGroupKey)]
        public string CardPackDiscountGroup
        {
            get { return GetProperty(CardPackDiscountGroupKey, "C"); }
        }

        [BalanceProperty(TimedCardPackDiscountDurationKey)]
        public int TimedCardPackDiscountDuration
        {
            get { return GetProperty(TimedCardPackDiscountDurationKey, 24); }
        }
    }
}
