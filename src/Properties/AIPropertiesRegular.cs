/*
 * Holds the regular AI's balance settings, loaded under the "AI" name and inheriting all fields
 * from AIProperties.
 */
namespace TCG.Properties
{
    [BalancePropertyClass("AI", true)]
    [BalancePropertyClassExtension(typeof(AIProperties))]
    public class AIPropertiesRegular : AIProperties
    {
        public AIPropertiesRegular(): base("AI")
        {
        }
    }
}
