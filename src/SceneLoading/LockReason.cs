/*
 * Why the locked-game screen blocks play.
 */
namespace TCG.SceneLoading
{
    public enum LockReason
    {
        BetaEnded,
        NewVersionAvailable
    }
}
