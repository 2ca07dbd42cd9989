// Stand-in for the Unity engine, written for this project from its callers: time, randomness, keys,
// the console, and the inspector attributes. Not Unity's own code.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        internal static double now;

        /// <summary>Engine.FrameStep times timeScale; 0 while the game is paused.</summary>
        public static float deltaTime { get; private set; }
        public static float time => (float)now;
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float step)
        {
            deltaTime = step * timeScale;
            now += deltaTime;
        }

        internal static void Reset()
        {
            now = 0;
            deltaTime = 0;
            timeScale = 1f;
        }
    }

    public static class Random
    {
        static System.Random generator = new System.Random();

        /// <summary>Seeds the generator so that a run can be repeated.</summary>
        public static void InitState(int seed) => generator = new System.Random(seed);

        /// <summary>From min up to but not including max.</summary>
        public static int Range(int min, int max) => max <= min ? min : generator.Next(min, max);

        /// <summary>
        /// Draws from min up to but not including max, because value stays below 1; Unity's float
        /// Range can also return max.
        /// </summary>
        public static float Range(float min, float max) => min + value * (max - min);

        /// <summary>
        /// NextDouble never returns 1, while Unity's value can be 1.
        /// </summary>
        public static float value => (float)generator.NextDouble();

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f) return p;
                }
            }
        }
    }

    public enum KeyCode
    {
        Space,
        Escape,
        A,
        D,
        S,
        W,
        UpArrow,
        DownArrow,
        RightArrow,
        LeftArrow
    }

    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>();
        static HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        internal static void Hold(IEnumerable<KeyCode> keys)
        {
            var now = new HashSet<KeyCode>(keys ?? Array.Empty<KeyCode>());
            pressed = new HashSet<KeyCode>(now);
            pressed.ExceptWith(held);
            held = now;
        }

        /// <summary>True only in the frame in which the key went down.</summary>
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);

        /// <summary>-1, 0 or 1 from the held keys of "Horizontal" or "Vertical".</summary>
        public static float GetAxisRaw(string axisName)
        {
            // Any axis name other than "Horizontal" reads the vertical keys here; Unity throws for
            // an axis that is not set up.
            bool horizontal = axisName == "Horizontal";
            float positive = horizontal ? Axis(KeyCode.D, KeyCode.RightArrow) : Axis(KeyCode.W, KeyCode.UpArrow);
            float negative = horizontal ? Axis(KeyCode.A, KeyCode.LeftArrow) : Axis(KeyCode.S, KeyCode.DownArrow);
            return positive - negative;
        }

        static float Axis(KeyCode key, KeyCode arrow) => held.Contains(key) || held.Contains(arrow) ? 1f : 0f;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine($"[Warning] {message}");
        public static void LogError(object message) => Console.WriteLine($"[Error] {message}");
    }

    public static class Application
    {
        /// <summary>
        /// Fixed at true; Unity gives false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The header text is dropped; Unity keeps it in a header field.
        /// </summary>
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        /// <summary>
        /// min and max are dropped; Unity keeps them in min and max fields.
        /// </summary>
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TextAreaAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    /// <summary>AddComponent adds the named component first when the object lacks it.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        internal readonly Type type;
        public RequireComponent(Type requiredComponent) { type = requiredComponent; }
    }
}
