// Stand-in for Unity's Time, Debug, Application, PlayerPrefs, Screen, Input, Gizmos and TextAnchor (engine replacement; Unity cannot run here).
using System;
using System.Collections.Generic;

namespace UnityEngine;

/// <summary>Game time; it only advances when the host steps a frame.</summary>
public static class Time
{
    internal static double s_Time;
    internal static double s_LevelStart;
    static float s_DeltaTime;
    static int s_FrameCount;

    public static float deltaTime { get { return s_DeltaTime; } }
    public static float unscaledDeltaTime { get { return s_DeltaTime; } }
    public static float time { get { return (float)s_Time; } }
    public static float timeSinceLevelLoad { get { return (float)(s_Time - s_LevelStart); } }
    public static float realtimeSinceStartup { get { return (float)s_Time; } }
    public static int frameCount { get { return s_FrameCount; } }

    internal static void Advance(float delta)
    {
        s_DeltaTime = delta;
        s_Time += delta;
        s_FrameCount++;
    }

    internal static void Reset()
    {
        s_Time = 0;
        s_LevelStart = 0;
        s_DeltaTime = 0;
        s_FrameCount = 0;
    }
}

/// <summary>Writes to the console and to Host.Logs ("[Log] ", "[Warning] ", "[Error] ", "[Exception] ").</summary>
public static class Debug
{
    static void Write(string kind, object message)
    {
        string line = "[" + kind + "] " + (message == null ? "Null" : message.ToString());
        Host.Logs.Add(line);
        Console.WriteLine(line);
    }

    public static void Log(object message) => Write("Log", message);

    public static void Log(object message, Object context) => Write("Log", message);

    public static void LogWarning(object message) => Write("Warning", message);

    public static void LogWarning(object message, Object context) => Write("Warning", message);

    public static void LogError(object message) => Write("Error", message);

    public static void LogError(object message, Object context) => Write("Error", message);

    public static void LogException(Exception exception) => Write("Exception", exception);
}

public static class Application
{
    public static bool isPlaying => true;

    public static int targetFrameRate { get; set; } = -1;
}

/// <summary>In memory; cleared by Host.Reset.</summary>
public static class PlayerPrefs
{
    static readonly Dictionary<string, object> values = new Dictionary<string, object>();

    public static bool HasKey(string key) { return values.ContainsKey(key); }
    public static void DeleteKey(string key) { values.Remove(key); }
    public static void DeleteAll() { values.Clear(); }
    public static void Save() { }

    public static void SetString(string key, string value) { values[key] = value ?? ""; }
    public static void SetInt(string key, int value) { values[key] = value; }
    public static void SetFloat(string key, float value) { values[key] = value; }

    public static string GetString(string key) { return GetString(key, ""); }
    public static int GetInt(string key) { return GetInt(key, 0); }
    public static float GetFloat(string key) { return GetFloat(key, 0f); }

    public static string GetString(string key, string defaultValue) => values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;

    public static int GetInt(string key, int defaultValue) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;

    public static float GetFloat(string key, float defaultValue) => values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
}

/// <summary>Set by the host (Host.SetScreenSize); 1280x720 after Host.Reset.</summary>
public static class Screen
{
    public static int width { get; internal set; } = 1280;
    public static int height { get; internal set; } = 720;
}

/// <summary>Mouse state fed by the host's pointer calls; only button 0 exists.</summary>
public static class Input
{
    internal static bool s_Down;
    internal static bool s_Up;
    internal static bool s_Held;

    public static Vector3 mousePosition { get; internal set; }

    public static bool GetMouseButtonDown(int button) { return button == 0 && s_Down; }
    public static bool GetMouseButtonUp(int button) { return button == 0 && s_Up; }
    public static bool GetMouseButton(int button) { return button == 0 && s_Held; }

    internal static void EndFrame()
    {
        s_Down = false;
        s_Up = false;
    }

    internal static void Reset()
    {
        s_Down = false;
        s_Up = false;
        s_Held = false;
        mousePosition = Vector3.zero;
    }
}

/// <summary>Draws nothing.</summary>
public static class Gizmos
{
    public static Color color { get; set; }

    public static void DrawLine(Vector3 from, Vector3 to)
    {
    }
}

public enum TextAnchor
{
    UpperLeft = 0,
    UpperCenter = 1,
    UpperRight = 2,
    MiddleLeft = 3,
    MiddleCenter = 4,
    MiddleRight = 5,
    LowerLeft = 6,
    LowerCenter = 7,
    LowerRight = 8
}
