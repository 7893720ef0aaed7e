// Stand-in for Unity's plain types and services that the game's scripts call: time, random numbers,
// colours, the log, keys, the application, coroutine waits and the inspector attributes.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1;
        public static float time { get; internal set; }
    }

    public static class Random
    {
        static System.Random generator = new System.Random();
        static int currentSeed;

        public static void InitState(int seed)
        {
            currentSeed = seed;
            generator = new System.Random(seed);
        }

        public static int seed { get => currentSeed; set => InitState(value); }

        /// <summary>max is excluded.</summary>
        public static int Range(int min, int max) => max <= min ? min : generator.Next(min, max);

        /// <summary>Both ends included.</summary>
        public static float Range(float min, float max) => min + (float)(generator.Next(0, (1 << 24) + 1) / (double)(1 << 24)) * (max - min);
    }

    public static class Mathf
    {
        public static float Clamp01(float value) => value < 0 ? 0 : value > 1 ? 1 : value;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
    }

    [Serializable]
    public struct Color : IEquatable<Color>
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r; this.g = g; this.b = b; this.a = a;
        }

        public static Color white => new Color(1, 1, 1);
        public static Color black => new Color(0, 0, 0);

        public static Color Lerp(Color from, Color to, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t, from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
        }

        /// <summary>
        /// Here == and != compare each channel exactly, while Unity's Color equality counts colours
        /// whose difference is below a small tolerance as equal.
        /// </summary>
        public static bool operator ==(Color x, Color y) => x.Equals(y);
        public static bool operator !=(Color x, Color y) => !x.Equals(y);
        public bool Equals(Color other) => r == other.r && g == other.g && b == other.b && a == other.a;
        public override bool Equals(object obj) => obj is Color other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);
        public override string ToString() => FormattableString.Invariant($"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})");
    }

    [Serializable]
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x; this.y = y;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
        internal static void LogException(Exception exception) => Write(exception, LogType.Exception);

        static void Write(object message, LogType type)
        {
            Engine.Screen(type == LogType.Log ? $"[Log] {message}" : $"[{type}] {message}");
            Application.logMessageReceived?.Invoke(message?.ToString(), string.Empty, type);
        }
    }

    public enum KeyCode { None, Backspace, Return, Escape, Space, UpArrow, DownArrow, RightArrow, LeftArrow }

    public static class Input
    {
        /// <summary>True in the frame in which the host pressed the key.</summary>
        public static bool GetKeyDown(KeyCode key) => Engine.keysDown.Contains(key);
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static LogCallback logMessageReceived;

        static string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Zalvoria", "Karaoke");

        /// <summary>A folder under the user's local application data; a host may set it.</summary>
        public static string persistentDataPath
        {
            get => Directory.CreateDirectory(dataPath).FullName;
            set => dataPath = value;
        }

        /// <summary>This machine has no browser to hand the URL to: it is shown.</summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        /// <summary>
        /// Quit only sets Engine.quit, and Run checks it before each frame; a host that calls Frame
        /// itself has to check the flag on its own.
        /// </summary>
        public static void Quit() => Engine.quit = true;
    }

    public class YieldInstruction { }

    public abstract class CustomYieldInstruction : YieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal System.Collections.IEnumerator routine;
        internal object waitingOn;
        internal float resumeAt;
        internal int steppedFrame;
        internal bool done;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => !predicate();
    }

    /// <summary>Loads finish when they are made, so an operation is done at once.</summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone => true;
    }

    public class ScriptableObject : Object { }

    public sealed class Camera : Behaviour
    {
        public Color backgroundColor;
    }

    public sealed class Canvas : Behaviour { }

    #region Inspector attributes
    public class PropertyAttribute : Attribute { }

    public sealed class SerializeField : Attribute { }
    public sealed class HideInInspector : Attribute { }

    /// <summary>
    /// These inspector attributes drop their arguments, so no value can be read back by reflection,
    /// unlike Unity's attributes, which keep them in fields such as header, min and max.
    /// </summary>
    public sealed class SpaceAttribute : PropertyAttribute
    {
        public SpaceAttribute() { }
        public SpaceAttribute(float height) { }
    }

    public sealed class HeaderAttribute : PropertyAttribute
    {
        public HeaderAttribute(string header) { }
    }

    public sealed class RangeAttribute : PropertyAttribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public sealed class ContextMenu : Attribute
    {
        public ContextMenu(string itemName) { }
    }

    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type type) { }
    }

    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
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
