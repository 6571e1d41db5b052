using UnityEngine;

namespace TCG.SceneLoading
{
    /// <summary>
    /// Represents the entry point in a scene. Once the scene is fully loaded, the entry point
    /// will be notified and the scene can perform start-up actions.
    /// There must be one entry point per scene.
    /// </summary>
    public abstract class SceneEntryPoint :
#if UNITY_EDITOR
        IXBERO.Util.ObservableMonoBehaviour
#else
        MonoBehaviour
#endif
    {
        /// <summary>
        /// Called when the scene is fully loaded.
        /// </summary>
        /// <param name="data">The data that was passed to this scene.</param>
        public abstract void OnSceneLoaded(ISceneData data);
    }
}
