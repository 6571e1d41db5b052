using System;
using System.Linq;
using Billing;
using Facebook.Unity;
using GameSparks;
using GameSparks.Server;
using StudioWebApi;
using TCG.Controller;
using TCG.Webservice;
using UnityEngine;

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
            Environment.SetEnvironmentVariable("TCG_SERVER_DIR", null);
            WWW.Handler = null;
            base.Dispose();
        }

        protected static RootController StartSession()
        {
            RootController.Create(BundledProperties);
            return RootController.Instance;
        }

        protected static void EndSession()
        {
            RootController.Instance.SaveAll();
            RootController.Delete();
        }

        protected static WebClient AddWebClient()
        {
            return new GameObject("WebClient").AddComponent<WebClient>();
        }

        protected static int CloudPushes()
        {
            return GameSparksServer.ReceivedEvents.Count(e => e.Key == "CloudSavePushData");
        }

        protected static Result Register(string name, string password)
        {
            return Await<Result>(cb => RootController.Instance.GameSparksControllerForever.Authenticator.Register(name, name, password, cb));
        }

        protected static Result Login(string name, string password)
        {
            var auth = RootController.Instance.GameSparksControllerForever.Authenticator;
            auth.Logout();
            EngineLoop.Step();
            return Await<Result>(cb => auth.Login(name, password, cb));
        }
    }
}
