using System;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace TCG.Tests
{
    /// <summary>
    /// Base of the tests: each test starts with a reset engine and its own empty data folder (TCG_DATA_DIR),
    /// and both are cleaned up afterwards.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected GameTest()
        {
            EngineLoop.Reset();
            ResetSceneLoader();
            DataDir = Path.Combine(Path.GetTempPath(), "tcg-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
            Environment.SetEnvironmentVariable("TCG_DATA_DIR", DataDir);
            // The game's storage keeps loaded saves in static memory until a new session.
            IXBERO.Storage.Storage.NewSession();
            ForgetCulture();
        }

        /// <summary>
        /// As at a start: the culture is read back from PlayerPrefs at its next use.
        /// </summary>
        protected static void ForgetCulture()
        {
            typeof(IXBERO.Localization.Localization).GetField("_currentCulture", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }

        /// <summary>
        /// The game's Loader keeps its request and listeners in statics that outlive the engine reset: a
        /// load left unfinished by one test would drop every later test's loads.
        /// </summary>
        private static void ResetSceneLoader()
        {
            foreach (var field in typeof(TCG.SceneLoading.Loader).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
            {
                if (field.Name == "_isLoading" || typeof(Delegate).IsAssignableFrom(field.FieldType))
                {
                    field.SetValue(null, field.FieldType == typeof(bool) ? (object)false : null);
                }
            }
        }

        /// <summary>The data folder of this test (Application.persistentDataPath).</summary>
        protected string DataDir { get; private set; }

        /// <summary>The bundled balance properties (the boot scene's properties asset).</summary>
        protected static string BundledProperties
        {
            get { return Resources.Load<TextAsset>("BalanceProperties").text; }
        }

        /// <summary>Runs frames until the callback has given its result.</summary>
        protected static T Await<T>(Action<Action<T>> call) where T : class
        {
            T result = null;
            call(r => result = r);
            Xunit.Assert.True(EngineLoop.RunUntil(() => result != null, 10f), "no answer");
            return result;
        }

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            // After the engine: objects unsubscribe through the RootController when they are destroyed.
            if (TCG.Controller.RootController.Instance != null)
            {
                TCG.Controller.RootController.Delete();
            }
            Environment.SetEnvironmentVariable("TCG_DATA_DIR", null);
            try
            {
                Directory.Delete(DataDir, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
