/*
 * Where a view stands: Hidden (None, before it was ever shown, is the same status), then Showing,
 * Shown, Hiding and Hidden again.
 */
namespace IXBERO.UI
{
    public enum ViewStatus
    {
        None,
        Showing,
        Shown,
        Hiding,
        Hidden = None
    }
}
