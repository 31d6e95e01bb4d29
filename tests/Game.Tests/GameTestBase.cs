using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    // Each test gets a fresh profile (its own persistentDataPath), a clean engine and a fixed Random seed.
    public abstract class GameTestBase : IDisposable
    {
        protected readonly string DataPath;

        protected GameTestBase(int seed = 1234)
        {
            DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
            Engine.Reset();
            FacebookManager.Friends.Clear();
            UnityEngine.Random.InitState(seed);
        }

        public virtual void Dispose()
        {
            Engine.Reset();
            try
            {
                Directory.Delete(DataPath, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
