// Plain stand-in for Unity's AsyncOperation and UnityEngine.SceneManagement, written for this port. Scenes are
// named and hold no content unless a builder was given (SceneManager.SceneContent); objects made while a scene is
// active belong to it.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction, IFrameOperation
    {
        private readonly Action _activate;
        private bool _loaded;

        internal AsyncOperation(Action activate)
        {
            _activate = activate;
            allowSceneActivation = true;
            EngineLoop.AddOperation(this);
        }

        public bool isDone { get; private set; }

        public float progress { get; private set; }

        /// <summary>
        /// Stored but never read in this stub, whereas Unity uses it to order pending asynchronous
        /// operations.
        /// </summary>
        public int priority { get; set; }

        /// <summary>While false the operation stops at progress 0.9 and does not complete.</summary>
        public bool allowSceneActivation { get; set; }

        /// <summary>
        /// A handler added after completion is never called in this stub, while Unity calls it at
        /// once when the operation is already done.
        /// </summary>
        public event Action<AsyncOperation> completed;

        bool IFrameOperation.Advance()
        {
            if (!_loaded)
            {
                _loaded = true;
                // Progress jumps straight to 0.9 on the first frame here, unlike Unity, where it
                // rises as loading proceeds.
                progress = 0.9f;
            }
            if (!allowSceneActivation)
            {
                return false;
            }
            if (_activate != null)
            {
                _activate();
            }
            progress = 1f;
            isDone = true;
            if (completed != null)
            {
                completed(this);
            }
            return true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene : IEquatable<Scene>
    {
        private readonly int _handle;

        internal Scene(int handle)
        {
            _handle = handle;
        }

        internal int Handle
        {
            get { return _handle; }
        }

        public string name
        {
            get { return SceneManager.NameOf(_handle); }
        }

        public bool isLoaded
        {
            get { return SceneManager.IsLoaded(_handle); }
        }

        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in EngineLoop.AllGameObjects())
            {
                if (go.OwnerScene._handle == _handle && go.transform.parent == null)
                {
                    roots.Add(go);
                }
            }
            return roots.ToArray();
        }

        public static bool operator ==(Scene a, Scene b)
        {
            return a._handle == b._handle;
        }

        public static bool operator !=(Scene a, Scene b)
        {
            return a._handle != b._handle;
        }

        public bool Equals(Scene other)
        {
            return _handle == other._handle;
        }

        public override bool Equals(object other)
        {
            return other is Scene && Equals((Scene)other);
        }

        public override int GetHashCode()
        {
            return _handle;
        }
    }

    public static class SceneManager
    {
        public const string FirstSceneName = "Boot";
        private static readonly Dictionary<int, string> Names = new Dictionary<int, string>();
        private static readonly List<int> Loaded = new List<int>();
        private static int _nextHandle = 1;
        private static int _active;
        private static int _dontDestroy;
        private static int _creationOverride;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static event UnityAction<Scene> sceneUnloaded;

        public static event UnityAction<Scene, Scene> activeSceneChanged;

        /// <summary>Builders of scene content by scene name: run when that scene loads, with new objects
        /// belonging to it. A scene without one loads empty.</summary>
        public static readonly Dictionary<string, Action> SceneContent = new Dictionary<string, Action>();

        static SceneManager()
        {
            ResetState();
        }

        public static int sceneCount
        {
            get { return Loaded.Count; }
        }

        internal static Scene DontDestroyScene
        {
            get
            {
                if (_dontDestroy == 0)
                {
                    _dontDestroy = _nextHandle++;
                    Names[_dontDestroy] = "DontDestroyOnLoad";
                }
                return new Scene(_dontDestroy);
            }
        }

        internal static Scene CreationScene
        {
            get { return new Scene(_creationOverride != 0 ? _creationOverride : _active); }
        }

        internal static string NameOf(int handle)
        {
            string n;
            return Names.TryGetValue(handle, out n) ? n : null;
        }

        internal static bool IsLoaded(int handle)
        {
            return Loaded.Contains(handle) || (handle == _dontDestroy && handle != 0);
        }

        public static Scene GetActiveScene()
        {
            return new Scene(_active);
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!Loaded.Contains(scene.Handle))
            {
                return false;
            }
            Scene old = GetActiveScene();
            _active = scene.Handle;
            if (old != scene && activeSceneChanged != null)
            {
                activeSceneChanged(old, scene);
            }
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            return new Scene(Loaded[index]);
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (int h in Loaded)
            {
                if (Names[h] == name)
                {
                    return new Scene(h);
                }
            }
            return new Scene(0);
        }

        /// <summary>Loads at the start of the next frame.</summary>
        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            new AsyncOperation(() => DoLoad(sceneName, mode));
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            return new AsyncOperation(() => DoLoad(sceneName, mode));
        }

        /// <summary>Null (with a warning) for a scene that is not loaded or is the only one loaded.</summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            return UnloadSceneAsync(GetSceneByName(sceneName));
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!Loaded.Contains(scene.Handle) || Loaded.Count <= 1)
            {
                Debug.LogWarning("Unloading the last loaded scene or a scene that is not loaded is not supported.");
                return null;
            }
            int handle = scene.Handle;
            return new AsyncOperation(() => DoUnload(handle));
        }

        /// <summary>
        /// Any scene name loads here, empty unless a builder is registered, while Unity logs an
        /// error and loads nothing for a scene not in the build settings.
        /// </summary>
        private static void DoLoad(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (int h in Loaded.ToArray())
                {
                    DoUnload(h, true);
                }
            }
            int handle = _nextHandle++;
            Names[handle] = sceneName;
            Loaded.Add(handle);
            Scene scene = new Scene(handle);
            Action build;
            if (SceneContent.TryGetValue(sceneName, out build) && build != null)
            {
                int previous = _creationOverride;
                _creationOverride = handle;
                try
                {
                    build();
                }
                finally
                {
                    _creationOverride = previous;
                }
            }
            if (sceneLoaded != null)
            {
                sceneLoaded(scene, mode);
            }
            if (mode == LoadSceneMode.Single || _active == 0)
            {
                SetActiveScene(scene);
            }
        }

        private static void DoUnload(int handle, bool force = false)
        {
            if (!Loaded.Contains(handle))
            {
                return;
            }
            Scene scene = new Scene(handle);
            foreach (GameObject root in scene.GetRootGameObjects())
            {
                EngineLoop.DestroyNow(root);
            }
            Loaded.Remove(handle);
            if (sceneUnloaded != null)
            {
                sceneUnloaded(scene);
            }
            if (_active == handle && !force)
            {
                if (Loaded.Count > 0)
                {
                    SetActiveScene(new Scene(Loaded[0]));
                }
            }
            if (_active == handle && force)
            {
                _active = 0;
            }
        }

        internal static void ResetState()
        {
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
            SceneContent.Clear();
            Names.Clear();
            Loaded.Clear();
            _dontDestroy = 0;
            _creationOverride = 0;
            _active = _nextHandle++;
            Names[_active] = FirstSceneName;
            Loaded.Add(_active);
        }
    }
}
