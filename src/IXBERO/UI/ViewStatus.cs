/*
 * Where a view stands: None before it was ever shown, then Showing, Shown, Hiding and Hidden.
 */
namespace IXBERO.UI
{
    public enum ViewStatus
    {
        None,
        Showing,
        Shown,
        Hiding,
        Hidden
    }
}
