// Stand-in for Unity's UnityEngine.SceneManagement (engine replacement; Unity cannot run here).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement;

public enum LoadSceneMode
{
    Single = 0,
    Additive = 1
}

public struct Scene
{
    internal SceneManager.Entry m_Entry;

    public string name { get { return m_Entry != null ? m_Entry.Name : null; } }
    public bool isLoaded { get { return m_Entry != null && m_Entry.Loaded; } }

    public bool IsValid() => m_Entry != null && SceneManager.scenes.Contains(m_Entry);
}

/// <summary>
/// A loaded scene is there (valid) at once and is built on the next frame by the builder
/// registered with Host.RegisterScene, if any; then it is isLoaded. Single mode forgets the
/// other scenes (their objects stay).
/// </summary>
public static class SceneManager
{
    internal sealed class Entry
    {
        public string Name;
        public bool Loaded;
        public bool Single;
        public AsyncOperation Operation;
    }

    internal static readonly List<Entry> scenes = new List<Entry>();
    internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();

    public static Scene GetSceneByName(string name)
    {
        foreach (var e in scenes)
        {
            if (e.Name == name)
            {
                return new Scene { m_Entry = e };
            }
        }
        return default(Scene);
    }

    public static void LoadScene(string sceneName, LoadSceneMode mode) => Load(sceneName, mode);

    public static void LoadScene(string sceneName) => Load(sceneName, LoadSceneMode.Single);

    public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Load(sceneName, mode).Operation;

    public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

    static Entry Load(string sceneName, LoadSceneMode mode)
    {
        if (mode == LoadSceneMode.Single)
        {
            scenes.Clear();
        }
        var entry = new Entry { Name = sceneName, Single = mode == LoadSceneMode.Single, Operation = new AsyncOperation() };
        scenes.Add(entry);
        return entry;
    }

    /// <summary>Builds the scenes waiting for this frame (Host.Step).</summary>
    internal static void Process()
    {
        foreach (var e in scenes.ToArray())
        {
            if (e.Loaded)
            {
                continue;
            }
            if (!e.Operation.allowSceneActivation)
            {
                e.Operation.m_Progress = 0.9f;
                continue;
            }
            e.Loaded = true;
            if (e.Single)
            {
                Time.s_LevelStart = Time.s_Time;
            }
            if (builders.TryGetValue(e.Name, out var build))
            {
                try
                {
                    build();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
            e.Operation.m_Progress = 1f;
            e.Operation.m_Done = true;
        }
    }

    internal static void Clear()
    {
        scenes.Clear();
        builders.Clear();
    }
}
