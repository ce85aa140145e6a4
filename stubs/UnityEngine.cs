// Stand-in for the engine (Unity): just the members that src/ uses; not the real one.
using System.Diagnostics;

namespace UnityEngine
{
    public class MonoBehaviour { }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r; this.g = g; this.b = b; this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color clear => new Color(0f, 0f, 0f, 0f);

        public static Color Lerp(Color x, Color y, float t)
        {
            t = t < 0f ? 0f : t > 1f ? 1f : t;
            return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x; this.y = y;
        }
    }

    public static class Mathf
    {
        public static float Sin(float f) => (float)System.Math.Sin(f);
    }

    public static class Time
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        public static float realtimeSinceStartup => (float)Clock.Elapsed.TotalSeconds;
    }

    public static class Application
    {
        /// <summary>True while the game runs; a host outside play mode sets it false.</summary>
        public static bool isPlaying = true;
    }
}

namespace UnityEngine.InputSystem
{
    public sealed class KeyControl
    {
        public bool isPressed;
    }

    public sealed class Keyboard
    {
        /// <summary>The keyboard in use, or null when the machine has none.</summary>
        public static Keyboard current;

        public readonly KeyControl leftShiftKey = new KeyControl();
        public readonly KeyControl rightShiftKey = new KeyControl();
    }
}
