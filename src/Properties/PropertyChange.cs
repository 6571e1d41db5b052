/*
 * How a single balance property changed in an override layer.
 */
namespace TCG.Properties
{
    public enum PropertyChange
    {
        Added,
        Changed,
        Removed
    }
}
