/*
 * Where an alert stands: Hidden, Showing (show animation running), Shown, Hiding.
 */
namespace IXBERO.AlertSystem
{
    public enum AlertStatus
    {
        Hidden,
        Showing,
        Shown,
        Hiding
    }
}
