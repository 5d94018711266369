// Stand-in for Unity's Quaternion, Color, Rect, RectOffset, Mathf and Random.
using System;

namespace UnityEngine;

[Serializable]
public struct Quaternion
{
    public float x;
    public float y;
    public float z;
    public float w;

    public Quaternion(float x, float y, float z, float w)
    {
        this.x = x;
        this.y = y;
        this.z = z;
        this.w = w;
    }

    public static Quaternion identity => new Quaternion(0, 0, 0, 1);

    /// <summary>Rotates z degrees around z, then x around x, then y around y (Unity's order).</summary>
    public static Quaternion Euler(float x, float y, float z)
    {
        double hx = x * Math.PI / 360, hy = y * Math.PI / 360, hz = z * Math.PI / 360;
        var qx = new Quaternion((float)Math.Sin(hx), 0, 0, (float)Math.Cos(hx));
        var qy = new Quaternion(0, (float)Math.Sin(hy), 0, (float)Math.Cos(hy));
        var qz = new Quaternion(0, 0, (float)Math.Sin(hz), (float)Math.Cos(hz));
        return qy * qx * qz;
    }

    public static Quaternion Inverse(Quaternion q)
    {
        float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
        return n < 1E-12f ? identity : new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
    }

    /// <summary>Angles in degrees, each in [0, 360).</summary>
    public Vector3 eulerAngles
    {
        get
        {
            double m12 = 2 * (y * z - w * x), ex, ey, ez;
            if (Math.Abs(m12) < 0.999999)
            {
                ex = Math.Asin(-m12);
                ey = Math.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y));
                ez = Math.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z));
            }
            else
            {
                ex = m12 < 0 ? Math.PI / 2 : -Math.PI / 2;
                ey = Math.Atan2(-2 * (x * z - w * y), 1 - 2 * (y * y + z * z));
                ez = 0;
            }
            return new Vector3(Wrap(ex), Wrap(ey), Wrap(ez));
        }
    }

    static float Wrap(double radians)
    {
        double degrees = (radians * 180 / Math.PI) % 360;
        degrees = degrees < 0 ? degrees + 360 : degrees;
        return degrees >= 359.9999 ? 0 : (float)degrees;
    }

    public static Quaternion operator *(Quaternion a, Quaternion b)
    {
        return new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
    }

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        // v + w t + u x t, with u = (x, y, z) and t = 2 u x v
        float tx = 2 * (q.y * v.z - q.z * v.y), ty = 2 * (q.z * v.x - q.x * v.z), tz = 2 * (q.x * v.y - q.y * v.x);
        return new Vector3(
            v.x + q.w * tx + (q.y * tz - q.z * ty),
            v.y + q.w * ty + (q.z * tx - q.x * tz),
            v.z + q.w * tz + (q.x * ty - q.y * tx));
    }
}

[Serializable]
public struct Color
{
    public float r;
    public float g;
    public float b;
    public float a;

    public Color(float r, float g, float b, float a)
    {
        this.r = r;
        this.g = g;
        this.b = b;
        this.a = a;
    }

    public Color(float r, float g, float b) : this(r, g, b, 1f)
    {
    }

    public static Color white => new Color(1, 1, 1);
    public static Color black => new Color(0, 0, 0);
    public static Color red => new Color(1, 0, 0);
    public static Color blue => new Color(0, 0, 1);
    public static Color yellow => new Color(1, 0.921568632f, 0.0156862754f);

    public static Color operator *(Color a, Color b) => new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a);
    public static Color operator *(Color a, float d) => new Color(a.r * d, a.g * d, a.b * d, a.a * d);
    public static Color operator +(Color a, Color b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
}

public struct Rect
{
    public Rect(float x, float y, float width, float height)
    {
        this.x = x;
        this.y = y;
        this.width = width;
        this.height = height;
    }

    public float x { get; }
    public float y { get; }
    public float width { get; }
    public float height { get; }
    public Vector2 size => new Vector2(width, height);
    public float xMax => x + width;
    public float yMax => y + height;
}

[Serializable]
public class RectOffset
{
    [SerializeField] int m_Left;
    [SerializeField] int m_Right;
    [SerializeField] int m_Top;
    [SerializeField] int m_Bottom;

    public int left => m_Left;
    public int top => m_Top;
    public int horizontal => m_Left + m_Right;
    public int vertical => m_Top + m_Bottom;
}

public static class Mathf
{
    /// <summary>Halves round to even, as in Unity.</summary>
    public static int RoundToInt(float f) => (int)Math.Round(f);
    public static int CeilToInt(float f) => (int)Math.Ceiling(f);
    public static int FloorToInt(float f) => (int)Math.Floor(f);
    public static float Round(float f) => (float)Math.Round(f);
    public static float Ceil(float f) => (float)Math.Ceiling(f);
    public static float Floor(float f) => (float)Math.Floor(f);
    public static float Abs(float f) => Math.Abs(f);
    public static int Abs(int value) => Math.Abs(value);
    public static float Max(float a, float b) => a > b ? a : b;
    public static int Max(int a, int b) => a > b ? a : b;
    public static float Max(params float[] values) => values.Length == 0 ? 0 : System.Linq.Enumerable.Max(values);
    public static float Min(float a, float b) => a < b ? a : b;
    public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
    public static float Clamp01(float value) => Clamp(value, 0f, 1f);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
}

/// <summary>Unity's random source; seeded with 0 by Host.Reset.</summary>
public static class Random
{
    static System.Random source = new System.Random(0);

    internal static void InitState(int seed) => source = new System.Random(seed);

    /// <summary>Between 0 and 1, both inclusive.</summary>
    public static float value => (float)(source.Next(0, 16777217) / 16777216.0);

    /// <summary>min inclusive, max exclusive; min when the range is empty.</summary>
    public static int Range(int min, int max) => max > min ? source.Next(min, max) : min;
}
