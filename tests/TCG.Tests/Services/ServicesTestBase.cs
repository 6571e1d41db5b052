/*
 * Gives each service test a clean start. The constructor resets every test server, the billing
 * store, rewarded video and Facebook state, and Dispose clears GameSparks, the server folder
 * variable and the WWW handler before the base cleanup. StartSession and EndSession together act
 * like one run of the app: EndSession saves before deleting the root, so the next StartSession
 * loads what was saved. The other helpers add a web client and count cloud-save pushes. They also
 * register or log in through the authenticator, blocking on Await until its callback returns.
 */
using System;
using System.Linq;
using Billing;
using Facebook.Unity;
using GameSparks;
using GameSparks.Server;
using StudioWebApi;
using TCG.Controller;
using TCG.SceneLoading;
using TCG.Tests.Screens;
using TCG.Tests.UIFoundation;
using TCG.Webservice;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TCG.Tests.Services
{
    /// <summary>
    /// Fresh service stand-ins at the start of every test.
    /// </summary>
    public abstract class ServicesTestBase : GameTest
    {
        protected ServicesTestBase()
        {
            GameSparksServer.Reset();
            WebApiServer.Reset();
            BillingStore.ResetForTests();
            AdNetwork.RewardedVideo.ResetForTests();
            FB.ResetForTests();
        }

        public override void Dispose()
        {
            GameSparksServer.Reset();
            // Tests that share a server folder set this variable; clearing it keeps it from
            // carrying into the next test.
            Environment.SetEnvironmentVariable("TCG_SERVER_DIR", null);
            WWW.Handler = null;
            base.Dispose();
        }

        protected static RootController StartSession()
        {
            // Create builds the singleton from the bundled properties, and Instance is read only
            // after that.
            RootController.Create(BundledProperties);
            return RootController.Instance;
        }

        protected static void EndSession()
        {
            RootController.Instance.SaveAll();
            // Delete alone would discard changes, which is why SaveAll comes first here.
            RootController.Delete();
        }

        /// <summary>
        /// The "Restart" scene that a pulled cloud save loads, and the boot scene it goes on to,
        /// whose First starts the game again with the pulled save.
        /// </summary>
        protected static void BuildRestartScenes()
        {
            ScreenKit.RecordLoadOf("Restart");
            SceneManager.SceneContent["Restart"] = () => new GameObject("Restart").AddComponent<RestartSceneEntryPoint>();
            // These factories run when the scene is loaded. The Boot scene is built inactive so
            // First has its properties asset and Initializers child before activation.
            SceneManager.SceneContent["Boot"] = () =>
            {
                var boot = SceneKit.Inactive("Boot");
                boot.AddComponent<First>().Set("propertiesAsset", new TextAsset(BundledProperties)).Set("initializers", SceneKit.Child(boot, "Initializers"));
                boot.SetActive(true);
            };
        }

        protected static WebClient AddWebClient()
        {
            return new GameObject("WebClient").AddComponent<WebClient>();
        }

        protected static int CloudPushes()
        {
            // Only events keyed CloudSavePushData are counted, not every event the server
            // received.
            return GameSparksServer.ReceivedEvents.Count(e => e.Key == "CloudSavePushData");
        }

        protected static Result Register(string name, string password)
        {
            return Await<Result>(cb => RootController.Instance.GameSparksControllerForever.Authenticator.Register(name, name, password, cb));
        }

        protected static Result Login(string name, string password)
        {
            var auth = RootController.Instance.GameSparksControllerForever.Authenticator;
            // One engine step lets the logout be processed before the login request is made.
            auth.Logout();
            EngineLoop.Step();
            return Await<Result>(cb => auth.Login(name, password, cb));
        }
    }
}
