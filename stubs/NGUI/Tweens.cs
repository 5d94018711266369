// Stand-in for NGUI's UITweener, TweenScale, TweenColor and EventDelegate.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>A callback in an onFinished list; a oneShot one is removed after it ran.</summary>
public class EventDelegate
{
    public delegate void Callback();

    readonly Callback m_Callback;

    public bool oneShot;

    public EventDelegate(Callback call)
    {
        m_Callback = call;
    }

    /// <summary>Runs every delegate of the list (a snapshot of it), dropping the oneShot ones.</summary>
    internal static void Execute(List<EventDelegate> list)
    {
        foreach (var d in list.ToArray())
        {
            d.m_Callback?.Invoke();
            if (d.oneShot)
            {
                list.Remove(d);
            }
        }
    }
}

/// <summary>
/// Moves a factor between 0 and 1 over duration seconds while enabled, after waiting delay seconds
/// from the last Play, and samples it through the easing method. The sign of amountPerDelta is the
/// direction. A tween that reaches its end disables itself and runs onFinished.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
    public enum Method
    {
        Linear,
        EaseInOut
    }

    public enum Style
    {
        Once
    }

    public Method method = Method.Linear;
    public Style style = Style.Once;
    public float delay;
    public float duration = 1f;

    [NonSerialized] List<EventDelegate> m_OnFinished = new List<EventDelegate>();
    float m_Direction = 1f;
    float m_Factor;
    double m_DelayEnd = double.NegativeInfinity;

    public List<EventDelegate> onFinished
    {
        get { return m_OnFinished; }
        set { m_OnFinished = value ?? new List<EventDelegate>(); }
    }

    public float amountPerDelta => m_Direction * (duration > 0f ? 1f / duration : 1000f);

    public void PlayForward() => Play(1f);

    public void PlayReverse() => Play(-1f);

    void Play(float direction)
    {
        m_Direction = direction;
        m_DelayEnd = Time.s_Time + delay;
        enabled = true;
    }

    /// <summary>Back to the start of the current direction (1 when reversed, else 0), sampled at once.</summary>
    public void ResetToBeginning()
    {
        m_Factor = m_Direction < 0f ? 1f : 0f;
        m_DelayEnd = Time.s_Time + delay;
        Sample();
    }

    public void SetOnFinished(EventDelegate del)
    {
        m_OnFinished.Clear();
        m_OnFinished.Add(del);
    }

    void Update()
    {
        if (Time.s_Time < m_DelayEnd - 1e-6)
        {
            return;
        }
        m_Factor = Mathf.Clamp01(m_Factor + amountPerDelta * Time.deltaTime);
        Sample();
        if (m_Direction > 0f ? m_Factor >= 1f : m_Factor <= 0f)
        {
            enabled = false;
            EventDelegate.Execute(m_OnFinished);
        }
    }

    void Sample()
    {
        float f = m_Factor;
        OnUpdate(method == Method.EaseInOut ? f - (float)(Math.Sin(2 * Math.PI * f) / (2 * Math.PI)) : f);
    }

    protected abstract void OnUpdate(float factor);
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    public Vector3 value { set => transform.localScale = value; }

    protected override void OnUpdate(float factor) => value = from * (1f - factor) + to * factor;
}

/// <summary>Tints the first Graphic of its object; Material is that Graphic's material (local extension).</summary>
public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    Graphic Target => GetComponent<Graphic>();

    public Color value
    {
        set
        {
            if (Target != null)
            {
                Target.color = value;
            }
        }
    }

    public Material Material
    {
        get => Target != null ? Target.material : null;
        set
        {
            if (Target != null)
            {
                Target.material = value;
            }
        }
    }

    protected override void OnUpdate(float factor) => value = from * (1f - factor) + to * factor;
}
