// Stand-in for the GameSparks SDK's client (GameSparks.Core.GS and its Unity driver), written for this
// port. Requests go to the in-process server stand-in (GameSparksServer); replies and availability
// changes are delivered on the next frame by a small driver object, as the SDK delivers them on the
// main thread. As the SDK, it keeps the authenticated user in the device's PlayerPrefs, so the next
// start comes back authenticated with that user and announces it (GameSparksAuthenticated).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameSparks.Core
{
    public class GSPlatform
    {
        public string UserId { get; set; }
    }

    public static class GS
    {
        private const string SessionUserIdKey = "gamesparks.userid";

        private static readonly List<Action> Pending = new List<Action>();
        private static GSPlatform _platform;
        private static bool _authenticated;
        private static bool _available = true;

        public static event Action<bool> GameSparksAvailable;
        public static event Action<string> GameSparksAuthenticated;

        public static bool Available
        {
            get { return _available && GameSparks.Server.GameSparksServer.Available; }
        }

        public static bool Authenticated
        {
            get
            {
                LoadSession();
                return _authenticated;
            }
        }

        public static GSPlatform GSPlatform
        {
            get
            {
                LoadSession();
                return _platform;
            }
        }

        /// <summary>The id the device authenticates with (the SDK uses the device's unique id).</summary>
        public static string DeviceId
        {
            get { return SystemInfo.deviceUniqueIdentifier; }
        }

        /// <summary>Drops the session: not authenticated, no user; available again on the next frame.</summary>
        public static void Reset()
        {
            _authenticated = false;
            GSPlatform.UserId = null;
            PlayerPrefs.DeleteKey(SessionUserIdKey);
            _available = false;
            Enqueue(() =>
            {
                _available = true;
                FireAvailable(Available);
            });
        }

        /// <summary>A new start of the app: forgets every pending delivery and the session in memory, which
        /// comes back from PlayerPrefs at its next use.</summary>
        public static void ResetClient()
        {
            Pending.Clear();
            _platform = null;
            _available = true;
            GameSparksAvailable = null;
            GameSparksAuthenticated = null;
        }

        /// <summary>Reads the session kept in PlayerPrefs at its first use after a start.</summary>
        private static void LoadSession()
        {
            if (_platform == null)
            {
                string userId = PlayerPrefs.GetString(SessionUserIdKey, string.Empty);
                _authenticated = userId.Length > 0;
                _platform = new GSPlatform { UserId = _authenticated ? userId : null };
                if (_authenticated)
                {
                    // The connection made at the start announces the kept session on the next frame.
                    Enqueue(() =>
                    {
                        if (_authenticated && _platform.UserId == userId) SetAuthenticated(userId);
                    });
                }
            }
        }

        internal static void FireAvailable(bool available)
        {
            var handler = GameSparksAvailable;
            if (handler != null) handler(available);
        }

        internal static void SetAuthenticated(string userId)
        {
            _authenticated = true;
            GSPlatform.UserId = userId;
            PlayerPrefs.SetString(SessionUserIdKey, userId);
            var handler = GameSparksAuthenticated;
            if (handler != null) handler(userId);
        }

        internal static void Enqueue(Action action)
        {
            Pending.Add(action);
            GameSparksUnity.EnsureRunning();
        }

        /// <summary>Delivers everything queued so far (called each frame by the driver).</summary>
        public static void Update()
        {
            if (Pending.Count == 0) return;
            var actions = Pending.ToArray();
            Pending.Clear();
            foreach (var action in actions)
            {
                action();
            }
        }
    }

    /// <summary>The SDK's per-frame driver.</summary>
    public class GameSparksUnity : MonoBehaviour
    {
        private static GameSparksUnity _instance;

        internal static void EnsureRunning()
        {
            if (_instance == null)
            {
                var go = new GameObject("GameSparks");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<GameSparksUnity>();
            }
        }

        private void Update()
        {
            GS.Update();
        }
    }
}

namespace GameSparks.Api.Messages
{
    /// <summary>Base of the SDK's pushed messages (none are sent by the stand-in).</summary>
    public abstract class GSMessage
    {
    }
}

namespace GameSparks.RT
{
    /// <summary>The SDK's real-time session (unused by the game).</summary>
    public class GameSparksRTUnity
    {
    }
}

namespace GameSparks.Platform
{
    /// <summary>The SDK's platform base (unused by the game).</summary>
    public abstract class PlatformBase
    {
    }
}

namespace GameSparks.InternalUtilities
{
    /// <summary>The SDK's internal helpers (unused by the game).</summary>
    public static class GSUtils
    {
    }
}
