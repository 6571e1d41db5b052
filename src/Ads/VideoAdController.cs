/*
 * Shows rewarded video ads from the ad network. CanPlayVideo tells whether a video is ready;
 * PlayVideo shows it and reports whether it was watched to the end (false at once when there is
 * no video). The number of videos watched is saved.
 */
using System;
using System.Collections.Generic;
using AdNetwork;
using StorageHelpers;
using TCG.Controller;
using TCG.Utilities;
using UnityEngine;

namespace TCG.Ads
{
    public class VideoAdController : IController
    {
        private const string VideosWatchedKey = "VideosWatched";

        public VideoAdController(Dictionary<string, object> storage)
        {
            VideosWatched = DictionaryField.Get(storage, 0, VideosWatchedKey);
        }

        public int VideosWatched { get; private set; }

        public bool CanPlayVideo
        {
            get { return RewardedVideo.IsReady; }
        }

        public void PlayVideo(Action<bool> onFinished)
        {
            if (!CanPlayVideo)
            {
                Debug.LogWarning("No video ad is available.");
                onFinished.Fire(false);
                return;
            }

            RewardedVideo.Show(completed =>
            {
                if (completed)
                {
                    VideosWatched++;
                }
                onFinished.Fire(completed);
            });
        }

        public Dictionary<string, object> Serialize()
        {
            var storage = new Dictionary<string, object>();
            DictionaryField.Set(storage, VideosWatchedKey, VideosWatched);
            return storage;
        }

        public void Delete()
        {
        }
    }
}
