using TCG.SceneLoading;
using TCG.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace TCG.Tests.UIFoundation
{
    public class RegularLoaderTests : GameTest
    {
        private class TargetData : ISceneData
        {
        }

        [Fact]
        public void LoadsTheTargetThroughTheLoadingSceneHandsItTheDataAndUnloadsTheOldScene()
        {
            var oldObject = new GameObject("OldSceneObject");
            RecordingEntryPoint entryPoint = null;
            SceneManager.SceneContent["LoadingScreen"] = () =>
            {
                var loader = SceneKit.Inactive("Loader");
                loader.AddComponent<RegularLoader>()
                    .Set("uiGroup", loader.AddComponent<CanvasGroup>())
                    .Set("progressbar", SceneKit.Child(loader, "ProgressBar").AddComponent<ProgressBar>());
                loader.SetActive(true);
            };
            SceneManager.SceneContent["Target"] = () => entryPoint = new GameObject("EntryPoint").AddComponent<RecordingEntryPoint>();
            string loadedScene = null;
            Loader.SceneLoadedEventHandler onLoaded = scene => loadedScene = scene;
            Loader.SceneLoadedEvent += onLoaded;
            try
            {
                var data = new TargetData();
                RegularLoader.LoadScene("Target", data);

                Assert.True(EngineLoop.RunUntil(() => loadedScene != null, 10f));
                Assert.Equal("Target", loadedScene);
                Assert.Same(data, entryPoint.Received);
                Assert.True(oldObject == null);
                Assert.False(SceneManager.GetSceneByName(SceneManager.FirstSceneName).isLoaded);
                EngineLoop.Step();
                Assert.False(SceneManager.GetSceneByName("LoadingScreen").isLoaded);
                Assert.Equal(1, SceneManager.sceneCount);
            }
            finally
            {
                Loader.SceneLoadedEvent -= onLoaded;
            }
        }
    }
}
