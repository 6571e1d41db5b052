/*
 * The card value the collection screen sorts owned cards by.
 */
namespace TCG.UI
{
    public enum SortCriterium
    {
        Rarity,
        EnergyCost,
        Damage,
        Health,
        DamagePerSecond
    }
}
