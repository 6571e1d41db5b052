/*
 * Fixed values shared across the game: the store page of this app, found by its identifier.
 */
using UnityEngine;

namespace TCG
{
    public static class Constants
    {
        public static string AppStoreURL
        {
            get { return "https://play.google.com/store/apps/details?id=" + Application.identifier; }
        }
    }
}
