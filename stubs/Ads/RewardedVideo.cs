// Stand-in for the ad network's rewarded video API, written for this port. There is no video to show
// unless a test's own call (LoadVideo) loads one; a shown video is watched to the end.
using System;

namespace AdNetwork
{
    public static class RewardedVideo
    {
        public static bool IsReady { get; private set; }

        public static void Show(Action<bool> onFinished)
        {
            bool completed = IsReady;
            IsReady = false;
            if (onFinished != null)
            {
                onFinished(completed);
            }
        }

        /// <summary>Test-only: one video becomes available.</summary>
        public static void LoadVideo()
        {
            IsReady = true;
        }

        public static void ResetForTests()
        {
            IsReady = false;
        }
    }
}
