// Stand-in for Unity's built-in components Camera, Canvas, Animator, Animation, ParticleSystem and TextMesh.
using System.Collections.Generic;

namespace UnityEngine;

public class Camera : Behaviour
{
}

/// <summary>A root canvas is sized to the screen (bottom-left corner at 0,0).</summary>
[RequireComponent(typeof(RectTransform))]
public sealed class Canvas : Behaviour
{
    public Camera worldCamera { get; set; }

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
    public float normalizedTime { get; internal set; }
}

/// <summary>
/// Records what is asked of it. Stand-in extras: CurrentState (the last state played),
/// StateLengths (clip length per state, default 1 s), Triggers (by hash). A state is timed from
/// when it was played, or from the last trigger (which leads to another state).
/// </summary>
public class Animator : Behaviour
{
    readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
    double m_StateStart;

    public float speed { get; set; } = 1f;
    public string CurrentState { get; private set; }
    public Dictionary<string, float> StateLengths { get; } = new Dictionary<string, float>();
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

    public void Play(string stateName) => Enter(stateName);

    public void Play(string stateName, int layer) => Enter(stateName);

    public void CrossFade(string stateName, float normalizedTransitionDuration) => Enter(stateName);

    public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration) => Enter(stateName);

    public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
    {
        float length = CurrentState != null && StateLengths.TryGetValue(CurrentState, out var l) ? l : 1f;
        return new AnimatorStateInfo { length = length, normalizedTime = (float)(Time.s_Time - m_StateStart) / length };
    }

    public void SetBool(int id, bool value) => bools[id] = value;
    public bool GetBool(string name) => bools.TryGetValue(StringToHash(name), out var v) && v;
    public void SetTrigger(int id)
    {
        Triggers.Add(id);
        m_StateStart = Time.s_Time;
    }

    void Enter(string stateName)
    {
        CurrentState = stateName;
        m_StateStart = Time.s_Time;
    }
}

/// <summary>Play makes isPlaying true for a second; CurrentClip (stand-in extra) is the last clip played.</summary>
public class Animation : Behaviour
{
    double m_PlayEnd = double.NegativeInfinity;

    public string CurrentClip { get; private set; }

    public bool isPlaying => Time.s_Time < m_PlayEnd;

    public bool Play(string animation)
    {
        CurrentClip = animation;
        m_PlayEnd = Time.s_Time + 1f;
        return true;
    }
}

/// <summary>Simulates nothing; the stand-in extra EmittedCount records the calls.</summary>
public class ParticleSystem : Component
{
    public int EmittedCount { get; private set; }

    public void Play()
    {
    }

    public void Emit(int count) => EmittedCount += count;
}

public class TextMesh : Component
{
    [SerializeField] string m_Text = "";

    public string text { get => m_Text; set => m_Text = value; }
}
