// Stand-in for UnityEngine's runtime services (Time, Debug, Input, Application, Resources), its attributes and its
// renderer-side parts (Animator, SpriteRenderer, Sprite, Camera, Gizmos, colliders, Rigidbody2D). Not Unity's
// code: the services do their plain job; the renderer-side parts keep what they are told and do nothing else.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Every frame lasts a fixed 0.02 s here, whereas in Unity deltaTime is the measured time
        /// of the last frame.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float unscaledDeltaTime => deltaTime;
        public static float fixedDeltaTime => 0.02f;
        public static float time { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        /// <summary>
        /// Writes only the exception's type name and message, with no stack trace.
        /// </summary>
        public static void LogException(Exception exception) => Write("Exception: ", $"{exception.GetType().Name}: {exception.Message}");

        /// <summary>
        /// Lines go to Host.Logs and reach the console only when Host.Echo is set, whereas Unity
        /// sends them to its own log.
        /// </summary>
        private static void Write(string kind, object message)
        {
            string line = kind + message;
            Host.Logs.Add(line);
            if (Host.Echo) Console.WriteLine(line);
        }
    }

    /// <summary>
    /// Only four keys, numbered 0 to 3, whereas Unity numbers Return, Escape and Space 13, 27 and
    /// 32, so casting a key to int gives different numbers here.
    /// </summary>
    public enum KeyCode
    {
        None,
        Return,
        Escape,
        Space,
    }

    /// <summary>Reads what the host fed; a "Down" holds only in the frame it went down.</summary>
    public static class Input
    {
        internal static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
        internal static readonly HashSet<string> ButtonsHeld = new HashSet<string>(), ButtonsDown = new HashSet<string>();
        internal static readonly HashSet<KeyCode> KeysHeld = new HashSet<KeyCode>(), KeysDown = new HashSet<KeyCode>();

        public static float GetAxis(string axisName) => Axes.TryGetValue(axisName, out var value) ? value : 0;
        public static float GetAxisRaw(string axisName) => Math.Sign(GetAxis(axisName));
        public static bool GetButton(string buttonName) => ButtonsHeld.Contains(buttonName);
        public static bool GetButtonDown(string buttonName) => ButtonsDown.Contains(buttonName);
        public static bool GetKeyDown(KeyCode key) => KeysDown.Contains(key);
        public static bool anyKeyDown => KeysDown.Count > 0 || ButtonsDown.Count > 0;

        internal static void EndFrame()
        {
            ButtonsDown.Clear();
            KeysDown.Clear();
        }

        internal static void Clear()
        {
            Axes.Clear();
            ButtonsHeld.Clear();
            KeysHeld.Clear();
            EndFrame();
        }
    }

    public static class Application
    {
        /// <summary>
        /// The system temp folder is used here, whereas Unity gives a folder of the application's
        /// own.
        /// </summary>
        public static string persistentDataPath { get; internal set; } = Path.GetTempPath();
        public static bool isPlaying => true;
        internal static bool quitRequested;

        /// <summary>Every handler is asked; one that answers false cancels the quit.</summary>
        public static event Func<bool> wantsToQuit;

        public static void Quit()
        {
            if (wantsToQuit != null)
                foreach (Func<bool> handler in wantsToQuit.GetInvocationList())
                    if (!handler()) return;
            // Only raises the flag for the host to read; nothing is stopped here.
            quitRequested = true;
        }

        internal static void Clear()
        {
            wantsToQuit = null;
            quitRequested = false;
        }
    }

    /// <summary>
    /// Loads from the Resources folder beside the program: a TextAsset from "path.txt"; a ScriptableObject asset,
    /// one instance per path, from "path.asset", whose JSON sets its serialized fields.
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> Loaded = new Dictionary<string, Object>();
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true, Converters = { new JsonStringEnumConverter() } };

        public static T Load<T>(string path) where T : Object
        {
            if (Loaded.TryGetValue(path, out var cached) && cached) return cached as T;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            Object asset = null;
            if (typeof(T) == typeof(TextAsset) && File.Exists(file + ".txt"))
            {
                asset = new TextAsset(File.ReadAllText(file + ".txt"));
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(typeof(T)) && File.Exists(file + ".asset"))
            {
                asset = ScriptableObject.CreateInstance(typeof(T));
                using var json = JsonDocument.Parse(File.ReadAllText(file + ".asset"));
                foreach (var field in Serializer.SerializedFields(typeof(T)))
                    if (json.RootElement.TryGetProperty(field.Name, out var value))
                        field.SetValue(asset, value.Deserialize(field.FieldType, Options));
            }
            if (asset == null) return null;
            asset.name = Path.GetFileName(path);
            Loaded[path] = asset;
            return (T)asset;
        }

        /// <summary>The asset is dropped; the next Load reads it from its file again.</summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var pair in Loaded)
                if (ReferenceEquals(pair.Value, assetToUnload))
                {
                    Loaded.Remove(pair.Key);
                    break;
                }
            if (!ReferenceEquals(assetToUnload, null)) assetToUnload.destroyed = true;
        }

        internal static void Clear()
        {
            foreach (var asset in Loaded.Values) asset.destroyed = true;
            Loaded.Clear();
        }
    }

    #region Attributes and interfaces

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public class PropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public sealed class HeaderAttribute : PropertyAttribute
    {
        public HeaderAttribute(string header) { }
    }

    public sealed class TooltipAttribute : PropertyAttribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    public sealed class RangeAttribute : PropertyAttribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public sealed class SpaceAttribute : PropertyAttribute
    {
        public SpaceAttribute(float height) { }
    }

    public sealed class TextAreaAttribute : PropertyAttribute
    {
        public TextAreaAttribute() { }
        public TextAreaAttribute(int minLines, int maxLines) { }
    }

    public sealed class ColorUsageAttribute : PropertyAttribute
    {
        public ColorUsageAttribute(bool showAlpha) { }
    }

    public sealed class ContextMenu : Attribute
    {
        public ContextMenu(string itemName) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type[] types;

        public RequireComponent(Type requiredComponent) { types = new[] { requiredComponent }; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { types = new[] { requiredComponent, requiredComponent2 }; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order) { this.order = order; }

        public int order { get; }
    }

    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    #endregion

    #region Renderer-side parts

    /// <summary>Keeps what it is told: states played and triggers set, in order, for the host's clips to read.</summary>
    public class Animator : Behaviour
    {
        private static readonly Dictionary<int, string> Names = new Dictionary<int, string>();
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();

        public readonly Queue<string> told = new Queue<string>();

        public static int StringToHash(string name)
        {
            int hash = 17;
            foreach (char c in name) hash = hash * 31 + c;
            Names[hash] = name;
            return hash;
        }

        public void Play(string stateName) => told.Enqueue(stateName);
        public void SetTrigger(string name) => told.Enqueue(name);
        /// <summary>
        /// An id that never went through StringToHash throws KeyNotFoundException here, whereas
        /// Unity accepts any id.
        /// </summary>
        public void SetTrigger(int id) => SetTrigger(Names[id]);
        public void SetBool(int id, bool value) => _bools[Names[id]] = value;
        public void SetFloat(int id, float value) => _floats[Names[id]] = value;
        public bool GetBool(string name) => _bools.TryGetValue(name, out var value) && value;
        public float GetFloat(string name) => _floats.TryGetValue(name, out var value) ? value : 0;
    }

    /// <summary>A blank placeholder for art.</summary>
    public class Sprite : Object { }

    public class SpriteRenderer : Behaviour
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    public class Camera : Behaviour
    {
        /// <summary>The first active camera.</summary>
        public static Camera main => Host.MainCamera;
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        /// <summary>
        /// Draws nothing at all in this stub.
        /// </summary>
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public class Collider2D : Behaviour { }

    public class PolygonCollider2D : Collider2D { }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
    }

    #endregion
}

namespace UnityEngine.Serialization
{
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}

namespace AOT
{
    public sealed class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}
