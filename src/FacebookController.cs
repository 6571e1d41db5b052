/*
 * Initializes the Facebook SDK on startup. It logs an app activation at launch and again each time
 * the app returns from the background.
 */
using UnityEngine;
using Facebook.MiniJSON;
using Facebook.Unity;

public class FacebookController : MonoBehaviour
{

    public void Awake()
    {
        AndroidJNIHelper.debug = false;
        InitOrActivateFB();
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // Check the pauseStatus to see if we are in the foreground
        // or background
        if (!pauseStatus)
        {
            //app resume
            InitOrActivateFB();
        }
    }

    private static void InitOrActivateFB()
    {
        if (FB.IsInitialized)
        {
            UnityEngine.Debug.Log("[FacebookController] Activating Facebook SDK.");
            FB.ActivateApp();
        }
        else
        {
            UnityEngine.Debug.Log("[FacebookController] Initializing Facebook SDK.");
            // Activation is deferred to the init callback because it needs an initialized SDK. No
            // hide-unity delegate is passed.
            FB.Init(() => { FB.ActivateApp(); }, null);
        }
    }
}
