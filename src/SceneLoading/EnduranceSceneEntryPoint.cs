/*
 * Once the scene is loaded, ignores any passed data and asks NavigationController to show
 * defaultView, which is EnduranceTiers unless the inspector sets another.
 */
using TCG.UI;
using UnityEngine;

namespace TCG.SceneLoading
{
    /// <summary>
    /// Entry point for the endurance scene.
    /// </summary>
    public class EnduranceSceneEntryPoint : SceneEntryPoint
    {
        [SerializeField]
        private ViewController.ViewType defaultView = ViewController.ViewType.EnduranceTiers;

        public override void OnSceneLoaded(ISceneData data)
        {
            NavigationController.Instance.Show(defaultView);
        }
    }
}
