/*
 * Describes the balance data itself: the version name of the properties in use.
 */
namespace TCG.Properties
{
    [BalancePropertyClass("definition", true)]
    public class DefinitionProperties : BaseProperties
    {
        private const string BalanceVersionKey = "balanceVersion";

        public DefinitionProperties() : base("definition")
        {
        }

        [BalanceProperty(BalanceVersionKey)]
        public string BalanceVersion
        {
            get { return GetProperty(BalanceVersionKey, string.Empty); }
        }
    }
}
