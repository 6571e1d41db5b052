/*
 * How long stored data lives. Session data is kept in memory for one run only; the others are
 * saved as files: Game and Purchases per installation, Player per player key, and Forever per
 * installation, surviving a new game.
 */
namespace IXBERO.Storage
{
    public enum StorageLifecycle
    {
        Session,
        Game,
        Player,
        Purchases,
        Forever
    }
}
