// Stand-in for Unity's Time, Debug, Application, PlayerPrefs, Screen, Input and Gizmos.
using System;
using System.Collections.Generic;

namespace UnityEngine;

/// <summary>Game time; it only advances when the host steps a frame.</summary>
public static class Time
{
    internal static double s_Time;
    internal static int s_FrameCount;

    public static float deltaTime { get; private set; }
    /// <summary>No scene is ever reloaded, so the same as realtimeSinceStartup.</summary>
    public static float timeSinceLevelLoad => (float)s_Time;
    public static float realtimeSinceStartup => (float)s_Time;

    internal static void Advance(float delta)
    {
        deltaTime = delta;
        s_Time += delta;
        s_FrameCount++;
    }

    internal static void Reset()
    {
        s_Time = 0;
        deltaTime = 0;
        s_FrameCount = 0;
    }
}

/// <summary>Writes to the console and to Host.Logs ("[Warning] ", "[Error] ", "[Exception] ").</summary>
public static class Debug
{
    static void Write(string kind, object message)
    {
        string line = "[" + kind + "] " + (message == null ? "Null" : message.ToString());
        Host.Logs.Add(line);
        Console.WriteLine(line);
    }

    public static void LogWarning(object message) => Write("Warning", message);

    public static void LogError(object message) => Write("Error", message);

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

    public static bool HasKey(string key) => values.ContainsKey(key);
    public static void SetString(string key, string value) => values[key] = value ?? "";
    public static void SetInt(string key, int value) => values[key] = value;
    public static string GetString(string key) => values.TryGetValue(key, out var v) && v is string s ? s : "";
    public static int GetInt(string key) => values.TryGetValue(key, out var v) && v is int i ? i : 0;

    internal static void DeleteAll() => values.Clear();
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

    public static Vector3 mousePosition { get; internal set; }

    public static bool GetMouseButtonDown(int button) => button == 0 && s_Down;
    public static bool GetMouseButtonUp(int button) => button == 0 && s_Up;

    internal static void EndFrame() => s_Down = s_Up = false;

    internal static void Reset()
    {
        EndFrame();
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
