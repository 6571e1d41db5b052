/*
 * Exposes the computer opponent's tuning values, each read by its balance key through the base
 * property lookup with a fallback default. Reaction and swipe times come as minimum and maximum
 * pairs, 0.5 to 1.0 and 0.1 to 0.3 by default. The signature-card play chance and the number of
 * table slots used are optional keys, defaulting to 1 and 3; 3 is every slot of the table.
 */
namespace TCG.Properties
{
    [BalancePropertyClass("battleTutorial_0_ai", true)]
    [BalancePropertyClass("battleTutorial_1_ai", true)]
    [BalancePropertyClass("battleTutorial_2_ai", true)]
    public class AIProperties : BaseProperties
    {
        private const string MinReactionTimeKey = "minReactionTime";
        private const string MaxReactionTimeKey = "maxReactionTime";
        private const string MinSwipeTimeKey = "minSwipeTime";
        private const string MaxSwipeTimeKey = "maxSwipeTime";
        private const string SignatureCardPlayChanceKey = "signatureCardPlayChance";
        private const string MaxUsedTableSlotsKey = "maxUsedTableSlots";

        public AIProperties(string key)
            : base(key)
        {
        }

        [BalanceProperty(MinReactionTimeKey)]
        public float MinReactionTime
        {
            get { return GetProperty(MinReactionTimeKey, 0.5f); }
        }

        [BalanceProperty(MaxReactionTimeKey)]
        public float MaxReactionTime
        {
            get { return GetProperty(MaxReactionTimeKey, 1.0f); }
        }

        [BalanceProperty(MinSwipeTimeKey)]
        public float MinSwipeTime
        {
            get { return GetProperty(MinSwipeTimeKey, 0.1f); }
        }

        [BalanceProperty(MaxSwipeTimeKey)]
        public float MaxSwipeTime
        {
            get { return GetProperty(MaxSwipeTimeKey, 0.3f); }
        }

        [BalanceProperty(SignatureCardPlayChanceKey, RequiredKey = false)]
        public float SignatureCardPlayChance
        {
            get { return GetOptionalProperty(SignatureCardPlayChanceKey, 1f); }
        }

        [BalanceProperty(MaxUsedTableSlotsKey, RequiredKey = false)]
        public int MaxTableSlotsUsed
        {
            get { return GetOptionalProperty(MaxUsedTableSlotsKey, 3); }
        }
    }
}
