/*
 * Entry point of the "Restart" scene, loaded to start the game over (after a cloud save was
 * pulled). Once the loader has finished, it drops the RootController and loads the boot scene, whose
 * First creates the RootController again, with the pulled save if one is pending.
 */
using TCG.Controller;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TCG.SceneLoading
{
    public class RestartSceneEntryPoint : SceneEntryPoint
    {
        [SerializeField]
        private string bootScene = "Boot";

        public override void OnSceneLoaded(ISceneData data)
        {
            // The boot scene replaces every open scene, so it is loaded only after the loader is done.
            Loader.SceneLoadedEvent += OnLoaderFinished;
        }

        private void OnLoaderFinished(string scene)
        {
            Loader.SceneLoadedEvent -= OnLoaderFinished;

            if (RootController.Instance != null)
            {
                RootController.Delete();
            }
            SceneManager.LoadScene(bootScene);
        }
    }
}
