// Stand-in for the engine's (Unity's) small services: time, input, logging, preferences, scene
// loading, animation and rendering switches, sprites, gizmos and the inspector attributes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Game time.</summary>
    public static class Time
    {
        public static float deltaTime => Engine.FrameTime;
    }

    /// <summary>The keys the game reads.</summary>
    public enum KeyCode
    {
        A,
        D,
        S,
        W,
        Space,
    }

    /// <summary>Keyboard state; the example holds and releases keys through SetKey.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> fresh = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => held.Contains(key);

        /// <summary>True only on the first frame the key is held.</summary>
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);

        public static void SetKey(KeyCode key, bool isHeld)
        {
            if (isHeld && held.Add(key))
            {
                fresh.Add(key);
            }
            else if (!isHeld)
            {
                held.Remove(key);
            }
        }

        internal static void BeginFrame()
        {
            pressed.Clear();
            pressed.UnionWith(fresh);
            fresh.Clear();
        }

        internal static void Reset()
        {
            held.Clear();
            fresh.Clear();
            pressed.Clear();
        }
    }

    /// <summary>The engine's console, written to standard output.</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
        {
        }
    }

    /// <summary>Editor drawing; nothing is drawn here.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }

    /// <summary>The running player.</summary>
    public static class Application
    {
        public static bool isPlaying => true;
    }

    /// <summary>Saved preferences, kept in memory.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static void SetString(string key, string value) => strings[key] = value;
        public static string GetString(string key, string defaultValue = "") => strings.TryGetValue(key, out string value) ? value : defaultValue;

        internal static void Reset() => strings.Clear();
    }

    /// <summary>Animation parameters of a model.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out bool value) && value;
    }

    /// <summary>Draws a model; here only its switch.</summary>
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    /// <summary>Draws a mesh; here only its switch.</summary>
    public class MeshRenderer : Renderer
    {
    }

    /// <summary>A 2D image; blank here.</summary>
    public class Sprite : Object
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive,
    }

    /// <summary>Loads the scenes that the example builds in code.</summary>
    public static class SceneManager
    {
        /// <summary>Destroys all but the kept objects, then builds the named scene.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Engine.LoadScene(sceneName);

        public static Scene GetActiveScene() => new Scene();
    }

    /// <summary>The loaded scene; objects kept across loads are listed with it.</summary>
    public struct Scene
    {
        public GameObject[] GetRootGameObjects() => Engine.SceneObjects().Where(go => go.transform.parent == null).ToArray();
    }
}
