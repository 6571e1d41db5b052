// Stand-in for the Facebook SDK for Unity (Facebook.Unity.FB), written for this port: Init calls back
// initialised, ActivateApp is counted; nothing else is sent anywhere.
namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>How many times ActivateApp was called (for tests).</summary>
        public static int ActivateAppCount { get; private set; }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void ActivateApp()
        {
            ActivateAppCount++;
        }

        /// <summary>Forgets the initialisation and the recorded calls (for test isolation).</summary>
        public static void ResetForTests()
        {
            IsInitialized = false;
            ActivateAppCount = 0;
        }
    }
}

namespace Facebook.MiniJSON
{
    /// <summary>The SDK's JSON helper namespace (imported by the game, not used).</summary>
    public static class Json
    {
    }
}
