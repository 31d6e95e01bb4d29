using System;
using System.IO;
using Xunit;

namespace Game.Tests
{
    public class ArraySaverTests
    {
        [Fact]
        public void EntriesAreKeptOnceAndSurviveANewSaver()
        {
            string dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dir);
            string name = "saver-" + Guid.NewGuid().ToString("N");

            var saver = new ArraySaver(name);
            saver.Append("a");
            saver.Append("b");
            saver.Append("a");

            Assert.Equal(new[] { "a", "b" }, new ArraySaver(name).Load());
        }
    }
}
