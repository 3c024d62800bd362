using System;
using System.IO;
using System.Linq;
using System.Reflection;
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

        /// <summary>The inspector's part: sets a serialized field; "a.b" reaches into a serialized struct or class.</summary>
        protected static void Set(object target, string path, object value)
        {
            var names = path.Split('.');
            var field = FieldOf(target.GetType(), names[0]);
            if (names.Length == 1)
            {
                field.SetValue(target, value);
                return;
            }
            var inner = field.GetValue(target);
            Set(inner, string.Join(".", names.Skip(1)), value);
            field.SetValue(target, inner);
        }

        protected static T Get<T>(object target, string name) => (T)FieldOf(target.GetType(), name).GetValue(target);

        private static FieldInfo FieldOf(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var field = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (field != null) return field;
            }
            throw new ArgumentException($"{type.Name} has no field {name}");
        }

        protected static bool Logged(string text) => Host.Logs.Any(l => l.Contains(text));
    }
}
