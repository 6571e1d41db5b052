/*
 * Hands a text and an image file to the device's share sheet: on Android an ACTION_SEND intent
 * with the text and the image, started through a chooser from the game's activity. Where that
 * binding is missing the share is logged as not possible.
 */
using System;
using UnityEngine;

namespace TCG.UI
{
    public static class ShareManager
    {
        public static void ShareTextAndImage(string text, string imagePath)
        {
            try
            {
                var intentClass = new AndroidJavaClass("android.content.Intent");
                var intent = new AndroidJavaObject("android.content.Intent");
                intent.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
                intent.Call<AndroidJavaObject>("setType", "image/png");
                intent.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), text);

                var uriClass = new AndroidJavaClass("android.net.Uri");
                var uri = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + imagePath);
                intent.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uri);

                var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                var chooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intent, string.Empty);
                activity.Call("startActivity", chooser);
            }
            catch (Exception e)
            {
                Debug.LogWarningFormat("Sharing is not available on this device: {0}", e.Message);
            }
        }
    }
}
