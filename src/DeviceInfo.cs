/*
 * Supplies a device identifier from the Android advertising ID client, reached through JNI, and
 * caches it in a static field for later reads. If any step throws, a random GUID is used and
 * cached instead, so that ID differs between app runs.
 */
using System;
using UnityEngine;

namespace TCG {

public sealed class DeviceInfo {

  static string _uniqueID = string.Empty;
  public static string UniqueID {
    get {
      if (!string.IsNullOrEmpty(_uniqueID))
        return _uniqueID;

      try {
        using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
          using (AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity")) {
            

            using (AndroidJavaClass ajc = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient")) {
              using (var adInfo = ajc.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", new AndroidJavaObject[] { currentActivity })) {
                _uniqueID = adInfo.Call<string>("getId");
              }
            }
          }
        }
      } catch (Exception) {
        _uniqueID = System.Guid.NewGuid().ToString();
      }

      return _uniqueID;
    }
    private set {
      _uniqueID = value;
    }
  }
}
}
