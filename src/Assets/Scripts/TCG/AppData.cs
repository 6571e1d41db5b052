/*
 * Holds build-wide settings as compile-time constants: which build this is, its title, a licensing
 * key, advertising ids, social and forum pages, per-platform API roots, and a store id taken from
 * the running application's identifier. StoreId is the only value not fixed at compile time; it is
 * filled in when the class is first used.
 */
using UnityEngine;

namespace Assets.Scripts.TCG
{
    public static class AppData
    {
        /// <summary>
        /// The app / game this build is for.
        /// </summary>
        public const AppIdentifier Identifier = AppIdentifier.BACS;

        /// <summary>
        /// The title of the game.
        /// </summary>
        public const string GameTitle = "Battle Cards Savage Heroes TCG";

        /// <summary>
        /// Lists the builds this code can target. Identifier picks one as a const, so changing it
        /// takes effect only after recompiling.
        /// </summary>
        public enum AppIdentifier
        {
            CALROFEN,
            BACS,
            DAFA,
            DADA,

        }
        /// <summary>
        /// The Android license key taken from the Google Play "Services and APIs" -> "Licensing" page
        /// </summary>
        public const string ANDROID_PUBLIC_KEY = "YOUR_ANDROID_PUBLIC_KEY";

        /// <summary>
        /// Vungle app ids
        /// </summary>
        public const string VungleIdAndroid = "YOUR_VUNGLE_ANDROID_APP_ID";
        public const string VungleIdIOS = "YOUR_VUNGLE_IOS_APP_ID";

        /// <summary>
        /// Web URLs for the relevant social media sites
        /// </summary>
        public const string GameFacebookURL = "https://www.facebook.com/example-studio-card-games/";
        public const string GameTwitterURL = "https://twitter.com/examplestudio";

        /// <summary>
        /// API end points
        /// </summary>
        public const string APIDomainAndroid = "https://gamesapi.studio.example/calrofen-loc/";
        /// <summary>
        /// Each of the two mobile platforms has its own API root, differing only in the last path
        /// segment.
        /// </summary>
        public const string APIDomainIOS = "https://gamesapi.studio.example/calrofen-loc-ios/";

        /// <summary>
        /// Web URLs for the relevant game pages
        /// </summary>
        public const string ObneVexCalrofenStoreIndependendUrl = "https://www.studio.example/games/battle-cards-savage-heroes-tcg/";
        public const string ObneVexForumURL = "https://forums.studio.example/forum/games/deck-adventures-wild-arena/battle-cards-savage-heroes";

        /// <summary>
        /// Text version of the package name / store id of your application, defined in Player Settings
        /// </summary>
        private static readonly string PackageName = Application.identifier;
        /// <summary>
        /// Static initializers run in declaration order, so PackageName must stay above StoreId. If
        /// they were swapped, StoreId would read PackageName while it is still null. The identifier
        /// is read once, at type initialization.
        /// </summary>
        public static readonly string StoreId = PackageName;

        /// <summary>
        /// AdColony Android app and zone ids
        /// </summary>
        public const string AdColonyAppId = "YOUR_ADCOLONY_APP_ID";
        public const string AdColonyZoneId = "YOUR_ADCOLONY_ZONE_ID";
    }
}
