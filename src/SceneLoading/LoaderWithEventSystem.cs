/*
 * Scene loader base that owns an EventSystem object and switches it on and off through the
 * loader's lifecycle hooks.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace TCG.SceneLoading
{
    /// <summary>
    /// A loader that initially disables its event system
    /// and activates it after the scene was loaded.
    /// </summary>
    public abstract class LoaderWithEventSystem : Loader
    {
        /// <summary>
        /// The event system
        /// </summary>
        [SerializeField]
        private EventSystem eventSystem;

        protected LoaderWithEventSystem() {}

        protected override void Awake()
        {
            base.Awake();

            // The object is active only when no EventSystem is current yet. If the scene already
            // has one, this one starts inactive.
            eventSystem.gameObject.SetActive(EventSystem.current == null);
        }

        protected override void OnUnloadFinished()
        {
            // Re-enabled after unloading, even when Awake left it off.
            eventSystem.gameObject.SetActive(true);
        }

        protected override void OnActivateScene()
        {
            base.OnActivateScene();

            eventSystem.gameObject.SetActive(false);
        }
    }
}
