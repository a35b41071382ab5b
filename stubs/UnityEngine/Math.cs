// Stand-in for the Unity engine (which can't be had here): vectors, rotations about y, colours,
// rectangles and Mathf.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero { get { return new Vector3(0.0f, 0.0f, 0.0f); } }
        public static Vector3 right { get { return new Vector3(1.0f, 0.0f, 0.0f); } }
        public static Vector3 up { get { return new Vector3(0.0f, 1.0f, 0.0f); } }
        public static Vector3 forward { get { return new Vector3(0.0f, 0.0f, 1.0f); } }
        public static Vector3 back { get { return new Vector3(0.0f, 0.0f, -1.0f); } }

        public float this[int index]
        {
            // Any index other than 0 or 1 reads or writes z, whereas Unity throws for an index
            // outside 0 to 2.
            get { return (index == 0) ? x : (index == 1) ? y : z; }
            set { if (index == 0) x = value; else if (index == 1) y = value; else z = value; }
        }
        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
        public Vector3 normalized { get { float Length = magnitude; return (Length > 1e-5f) ? this / Length : zero; } }
        public void Normalize() { this = normalized; }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * Mathf.Clamp01(t); }
        public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z); }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    /// <summary>Only rotation about y is modelled: Euler takes its y angle alone.</summary>
    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity { get { return new Quaternion(0.0f, 0.0f, 0.0f, 1.0f); } }
        public Vector3 eulerAngles { get { return new Vector3(0.0f, Mathf.Repeat((float)(Math.Atan2(y, w) * 360.0 / Math.PI), 360.0f), 0.0f); } }

        public static Quaternion Euler(float x, float y, float z)
        {
            double Half = y * Math.PI / 360.0;
            return new Quaternion(0.0f, (float)Math.Sin(Half), 0.0f, (float)Math.Cos(Half));
        }

        /// <summary>
        /// The y of forward is ignored, so a forward straight up or down gives angle 0. Unity's
        /// LookRotation also pitches the result toward forward.
        /// </summary>
        public static Quaternion LookRotation(Vector3 forward) { return Euler(0.0f, (float)(Math.Atan2(forward.x, forward.z) * 180.0 / Math.PI), 0.0f); }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            double Dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            // The shorter way round.
            if (Dot < 0.0) { b = new Quaternion(-b.x, -b.y, -b.z, -b.w); Dot = -Dot; }
            double Angle = Math.Acos(Math.Min(Dot, 1.0));
            double Sine = Math.Sin(Angle);
            double WeightA = (Sine < 1e-6) ? 1.0 - t : Math.Sin((1.0 - t) * Angle) / Sine;
            double WeightB = (Sine < 1e-6) ? t : Math.Sin(t * Angle) / Sine;
            return new Quaternion((float)(WeightA * a.x + WeightB * b.x), (float)(WeightA * a.y + WeightB * b.y), (float)(WeightA * a.z + WeightB * b.z), (float)(WeightA * a.w + WeightB * b.w));
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b) : this(r, g, b, 1.0f) { }
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white { get { return new Color(1.0f, 1.0f, 1.0f); } }

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(Mathf.Lerp(a.r, b.r, t), Mathf.Lerp(a.g, b.g, t), Mathf.Lerp(a.b, b.b, t), Mathf.Lerp(a.a, b.a, t));
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public Vector2 min { get { return new Vector2(x, y); } }
        public Vector2 max { get { return new Vector2(x + width, y + height); } }

        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) { return new Rect(xmin, ymin, xmax - xmin, ymax - ymin); }
    }

    public static class Mathf
    {
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Min(float a, float b) { return Math.Min(a, b); }
        public static float Max(float a, float b) { return Math.Max(a, b); }
        public static float Clamp(float value, float min, float max) { return (value < min) ? min : (value > max) ? max : value; }
        public static float Clamp01(float value) { return Clamp(value, 0.0f, 1.0f); }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
        public static float InverseLerp(float a, float b, float value) { return (a != b) ? Clamp01((value - a) / (b - a)) : 0.0f; }
        public static int FloorToInt(float f) { return (int)Math.Floor(f); }
        public static float Repeat(float t, float length) { return Clamp(t - (float)Math.Floor(t / length) * length, 0.0f, length); }

        /// <summary>The shortest signed difference between two angles, in degrees.</summary>
        public static float DeltaAngle(float current, float target)
        {
            float Delta = Repeat(target - current, 360.0f);
            return (Delta > 180.0f) ? Delta - 360.0f : Delta;
        }

        public static float MoveTowardsAngle(float current, float target, float maxDelta)
        {
            float Delta = DeltaAngle(current, target);
            return (Math.Abs(Delta) <= maxDelta) ? target : current + Math.Sign(Delta) * maxDelta;
        }
    }
}
