/*
 * Marks the GameObject carrying this component to survive scene loads, from its Awake on.
 */
namespace TCG.SceneLoading {
    using UnityEngine;

    public class DontDestroyOnLoad : MonoBehaviour {
        /// <summary>
        /// Unity Callback.
        /// </summary>
        protected void Awake() {
            DontDestroyOnLoad(gameObject);
        }
    }
}
