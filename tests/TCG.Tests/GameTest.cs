using System;
using System.IO;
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
            DataDir = Path.Combine(Path.GetTempPath(), "tcg-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
            Environment.SetEnvironmentVariable("TCG_DATA_DIR", DataDir);
        }

        /// <summary>The data folder of this test (Application.persistentDataPath).</summary>
        protected string DataDir { get; private set; }

        public virtual void Dispose()
        {
            EngineLoop.Reset();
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
