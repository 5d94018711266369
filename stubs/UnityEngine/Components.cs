// Stand-in for Unity's built-in components Camera, Canvas, Animator, Animation, ParticleSystem and TextMesh (engine replacement; Unity cannot run here).
using System.Collections.Generic;

namespace UnityEngine;

public class Camera : Behaviour
{
    [SerializeField] float m_OrthographicSize = 5f;

    public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }

    /// <summary>The first active and enabled camera in the hierarchy, or null.</summary>
    public static Camera main
    {
        get
        {
            foreach (var root in Engine.Roots)
            {
                foreach (var cam in root.GetComponentsInChildren<Camera>())
                {
                    if (cam.isActiveAndEnabled)
                    {
                        return cam;
                    }
                }
            }
            return null;
        }
    }
}

/// <summary>A root canvas is sized to the screen (bottom-left corner at 0,0).</summary>
[RequireComponent(typeof(RectTransform))]
public sealed class Canvas : Behaviour
{
    [SerializeField] Camera m_WorldCamera;

    public Camera worldCamera { get => m_WorldCamera; set => m_WorldCamera = value; }

    internal override void OnAdded()
    {
        if (transform.parent == null)
        {
            FitToScreen();
        }
    }

    internal void FitToScreen()
    {
        var rt = (RectTransform)transform;
        rt.sizeDelta = new Vector2(Screen.width, Screen.height);
        rt.localPosition = new Vector3(Screen.width * rt.pivot.x, Screen.height * rt.pivot.y, rt.localPosition.z);
    }
}

public struct AnimatorStateInfo
{
    public float length { get; internal set; }
}

/// <summary>
/// Records what is asked of it. Stand-in extras: CurrentState (the last state played),
/// StateLengths (clip length per state, default 1 s), Bools and Triggers (by hash).
/// </summary>
public class Animator : Behaviour
{
    public float speed { get; set; } = 1f;
    public string CurrentState { get; private set; }
    public Dictionary<string, float> StateLengths { get; } = new Dictionary<string, float>();
    public Dictionary<int, bool> Bools { get; } = new Dictionary<int, bool>();
    public List<int> Triggers { get; } = new List<int>();

    /// <summary>A stable hash of the name (FNV-1a).</summary>
    public static int StringToHash(string name)
    {
        unchecked
        {
            uint h = 2166136261;
            foreach (char c in name ?? "")
            {
                h = (h ^ c) * 16777619;
            }
            return (int)h;
        }
    }

    public void Play(string stateName) => CurrentState = stateName;

    public void Play(string stateName, int layer) => CurrentState = stateName;

    public void CrossFade(string stateName, float normalizedTransitionDuration) => CurrentState = stateName;

    public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration) => CurrentState = stateName;

    public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
    {
        float length = 1f;
        if (CurrentState != null && StateLengths.TryGetValue(CurrentState, out var l))
        {
            length = l;
        }
        return new AnimatorStateInfo { length = length };
    }

    public void SetBool(string name, bool value) { Bools[StringToHash(name)] = value; }
    public void SetBool(int id, bool value) { Bools[id] = value; }
    public bool GetBool(string name) { return GetBool(StringToHash(name)); }
    public bool GetBool(int id) { return Bools.TryGetValue(id, out var v) && v; }
    public void SetTrigger(string name) { Triggers.Add(StringToHash(name)); }
    public void SetTrigger(int id) { Triggers.Add(id); }

    internal override void CopyExtrasFrom(Component source)
    {
        foreach (var pair in ((Animator)source).StateLengths)
        {
            StateLengths[pair.Key] = pair.Value;
        }
    }
}

/// <summary>Play makes isPlaying true until the clip's length (ClipLengths, default 1 s, stand-in extra) has passed.</summary>
public class Animation : Behaviour
{
    double m_PlayEnd = double.NegativeInfinity;

    public Dictionary<string, float> ClipLengths { get; } = new Dictionary<string, float>();
    public string CurrentClip { get; private set; }

    public bool isPlaying => Time.s_Time < m_PlayEnd;

    public bool Play(string animation)
    {
        CurrentClip = animation;
        m_PlayEnd = Time.s_Time + (ClipLengths.TryGetValue(animation, out var l) ? l : 1f);
        return true;
    }

    internal override void CopyExtrasFrom(Component source)
    {
        foreach (var pair in ((Animation)source).ClipLengths)
        {
            ClipLengths[pair.Key] = pair.Value;
        }
    }
}

/// <summary>Simulates nothing; stand-in extras EmittedCount and IsPlaying record the calls.</summary>
public class ParticleSystem : Component
{
    public int EmittedCount { get; private set; }
    public bool IsPlaying { get; private set; }

    public void Play() => IsPlaying = true;

    public void Emit(int count) => EmittedCount += count;
}

public class TextMesh : Component
{
    [SerializeField] string m_Text = "";

    public string text { get => m_Text; set => m_Text = value; }
}
