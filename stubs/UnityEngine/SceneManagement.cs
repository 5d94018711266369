// Stand-in for Unity's UnityEngine.SceneManagement.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement;

public enum LoadSceneMode
{
    Additive = 1
}

public struct Scene
{
    internal SceneManager.Entry m_Entry;

    public bool isLoaded => m_Entry != null && m_Entry.Loaded;

    public bool IsValid() => m_Entry != null;
}

/// <summary>
/// Every load is additive: a loaded scene is there (valid) at once and is built on the next frame
/// by the builder registered with Host.RegisterScene, if any; then it is isLoaded.
/// </summary>
public static class SceneManager
{
    internal sealed class Entry
    {
        public string Name;
        public bool Loaded;
    }

    static readonly List<Entry> scenes = new List<Entry>();
    internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();

    public static Scene GetSceneByName(string name) => new Scene { m_Entry = scenes.Find(e => e.Name == name) };

    public static void LoadScene(string sceneName, LoadSceneMode mode) => scenes.Add(new Entry { Name = sceneName });

    public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
    {
        LoadScene(sceneName, mode);
        return new AsyncOperation();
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
            e.Loaded = true;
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
        }
    }

    internal static void Clear()
    {
        scenes.Clear();
        builders.Clear();
    }
}
