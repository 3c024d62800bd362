using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The game keeps static singletons: tests run one at a time, each on a freshly reset engine.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public abstract class EngineTest : IDisposable
    {
        protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "strive-tests-" + Guid.NewGuid().ToString("N"));

        protected EngineTest()
        {
            Host.Reset();
            Host.Echo = false;
            Directory.CreateDirectory(DataPath);
            Host.PersistentDataPath = DataPath;
        }

        public void Dispose()
        {
            var uncaught = Host.Uncaught.ToArray();
            Host.Reset();
            Directory.Delete(DataPath, true);
            Assert.True(uncaught.Length == 0, "a script threw: " + string.Join("; ", uncaught.Select(e => e.ToString())));
        }

        /// <summary>An inactive object: components get their fields before Awake, as the scene file gives them.</summary>
        protected static GameObject Inactive(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        protected static void Set(object target, string path, object value) => Host.SetField(target, path, value);

        protected static T Get<T>(object target, string name) => Host.GetField<T>(target, name);

        protected static bool Logged(string text) => Host.Logs.Any(l => l.Contains(text));
    }
}
