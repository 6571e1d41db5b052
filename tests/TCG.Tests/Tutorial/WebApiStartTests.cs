using StudioWebApi;
using TCG.Controller;
using TCG.SceneLoading;
using TCG.Webservice;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace TCG.Tests.Tutorial
{
    public class WebApiStartTests : TutorialTest
    {
        private LockedGameSceneData _lockData;

        protected override void BuildScenes()
        {
            base.BuildScenes();
            SceneManager.SceneContent["LockedGameView"] = () => TutorialScenes.Record(data => _lockData = data as LockedGameSceneData);
        }

        public override void Dispose()
        {
            WWW.Handler = null;
            base.Dispose();
        }

        [Fact]
        public void ALockDateSetOnTheWebApiUserLocksTheLaterStartsWithTheSameUserKey()
        {
            WebApiServer.Reset();
            Start(BundledProperties);
            string userKey = WebClient.Instance.UserKey;
            WebApiServer.SetUserProperty(userKey, "game.versionLockDates", VersionUpdateController.GameVersion + "@2020-01-01T00:00:00Z");
            // The next player-data call brings the property into the server layer.
            Assert.True(EngineLoop.RunUntil(() => RootController.Instance.GameLockController.IsInstallLocked(), 70f));

            for (int start = 2; start <= 4; start++)
            {
                RootController.Instance.SaveAll();
                EngineLoop.Reset();
                RootController.Delete();
                _lockData = null;
                // A new start: the web API reads its users from its folder.
                WebApiServer.Reset();
                Start(BundledProperties);
                Assert.Equal(LockReason.BetaEnded, _lockData.Reason);
                EngineLoop.Run(1f);
                Assert.Equal(userKey, WebClient.Instance.UserKey);
            }
        }
    }
}
