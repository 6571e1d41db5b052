// Plain stand-in for Unity's player loop, written for this port. The host and tests run frames with
// EngineLoop.Step/Run/RunUntil; Reset clears every object, scene, timer, coroutine, Time and PlayerPrefs.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private static readonly List<GameObject> GameObjects = new List<GameObject>();
        private static readonly List<Object> LooseObjects = new List<Object>();
        private static readonly List<Behaviour> Behaviours = new List<Behaviour>();
        private static readonly List<KeyValuePair<Object, double>> PendingDestroys = new List<KeyValuePair<Object, double>>();
        private static readonly List<IFrameOperation> Operations = new List<IFrameOperation>();

        /// <summary>Runs one frame: time advances, pending operations (scene loads, WWW) complete, Start, Update,
        /// coroutines, LateUpdate, end-of-frame coroutines, then the frame's Destroy calls take effect.</summary>
        public static void Step(float deltaTime = 1f / 30f)
        {
            Time.Advance(deltaTime);
            RunOperations();
            RunStarts();
            SendToRunning("Update");
            Coroutines.RunFrame(false);
            SendToRunning("LateUpdate");
            Coroutines.RunFrame(true);
            RunDestroys();
        }

        /// <summary>Runs frames of deltaTime until the given number of seconds has passed.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 30f)
        {
            int frames = (int)Math.Ceiling(seconds / deltaTime - 1e-4);
            for (int i = 0; i < frames; i++)
            {
                Step(deltaTime);
            }
        }

        /// <summary>Runs frames of 1/30 s until the condition holds (checked before each frame); false if it
        /// still does not hold after maxSeconds.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 60f)
        {
            const float dt = 1f / 30f;
            double elapsed = 0;
            while (!condition())
            {
                if (elapsed >= maxSeconds - 1e-4)
                {
                    return false;
                }
                Step(dt);
                elapsed += dt;
            }
            return true;
        }

        /// <summary>Sends OnApplicationPause(paused) to every running MonoBehaviour.</summary>
        public static void SendApplicationPause(bool paused)
        {
            foreach (Behaviour b in Behaviours.ToArray())
            {
                if (b.isActiveAndEnabled)
                {
                    Messages.Send(b, "OnApplicationPause", paused);
                }
            }
        }

        /// <summary>Sends OnApplicationQuit to every running MonoBehaviour.</summary>
        public static void SendApplicationQuit()
        {
            foreach (Behaviour b in Behaviours.ToArray())
            {
                if (b.isActiveAndEnabled)
                {
                    Messages.Send(b, "OnApplicationQuit");
                }
            }
        }

        /// <summary>Destroys every object (OnDisable/OnDestroy are sent), clears scenes, timers, coroutines,
        /// pending operations, Time, log listeners and the loaded PlayerPrefs.</summary>
        public static void Reset()
        {
            // Objects made by OnDestroy handlers are destroyed in the next round.
            for (int round = 0; round < 5 && (GameObjects.Count > 0 || LooseObjects.Count > 0); round++)
            {
                foreach (GameObject go in GameObjects.ToArray())
                {
                    if (!go.IsDestroyed && go.transform.parent == null)
                    {
                        DestroyNow(go);
                    }
                }
                foreach (Object o in LooseObjects.ToArray())
                {
                    DestroyNow(o);
                }
            }
            GameObjects.Clear();
            LooseObjects.Clear();
            Behaviours.Clear();
            PendingDestroys.Clear();
            Operations.Clear();
            Coroutines.Clear();
            Time.Reset();
            PlayerPrefs.Unload();
            Application.ResetState();
            Screen.ResetState();
            Input.ResetState();
            UnityEngine.EventSystems.EventSystem.current = null;
            UnityEngine.SceneManagement.SceneManager.ResetState();
        }

        // ---- registry ----

        internal static void RegisterGameObject(GameObject go)
        {
            GameObjects.Add(go);
        }

        internal static void UnregisterGameObject(GameObject go)
        {
            GameObjects.Remove(go);
        }

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            return GameObjects.ToArray();
        }

        internal static void RegisterLoose(Object o)
        {
            LooseObjects.Add(o);
        }

        internal static void UnregisterLoose(Object o)
        {
            LooseObjects.Remove(o);
        }

        internal static IEnumerable<Object> AllLooseObjects()
        {
            return LooseObjects.ToArray();
        }

        internal static void RegisterBehaviour(Behaviour b)
        {
            if (!Behaviours.Contains(b))
            {
                Behaviours.Add(b);
            }
        }

        internal static void UnregisterBehaviour(Behaviour b)
        {
            Behaviours.Remove(b);
        }

        internal static void AddOperation(IFrameOperation op)
        {
            Operations.Add(op);
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            PendingDestroys.Add(new KeyValuePair<Object, double>(obj, Time.TimeExact + Math.Max(0f, delay)));
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.IsDestroyed)
            {
                return;
            }
            try
            {
                obj.OnDestroyNow();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // ---- frame phases ----

        private static void RunOperations()
        {
            foreach (IFrameOperation op in Operations.ToArray())
            {
                if (op.Advance())
                {
                    Operations.Remove(op);
                }
            }
        }

        private static void RunStarts()
        {
            foreach (Behaviour b in Behaviours.ToArray())
            {
                if (!b.Started && b.isActiveAndEnabled)
                {
                    b.Started = true;
                    Messages.Send(b, "Start");
                }
            }
        }

        private static void SendToRunning(string message)
        {
            foreach (Behaviour b in Behaviours.ToArray())
            {
                if (b.Started && b.isActiveAndEnabled)
                {
                    Messages.Send(b, message);
                }
            }
        }

        private static void RunDestroys()
        {
            double now = Time.TimeExact;
            List<KeyValuePair<Object, double>> due = PendingDestroys.FindAll(p => p.Value <= now + 1e-6);
            PendingDestroys.RemoveAll(p => p.Value <= now + 1e-6);
            foreach (KeyValuePair<Object, double> pair in due)
            {
                DestroyNow(pair.Key);
            }
        }
    }

    /// <summary>Something that completes over frames (scene loads, WWW, unloads); Advance returns true when done.</summary>
    internal interface IFrameOperation
    {
        bool Advance();
    }
}
