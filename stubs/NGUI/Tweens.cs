// Stand-in for NGUI's UITweener, TweenScale, TweenColor and EventDelegate (third-party asset replacement; the asset is not available here).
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

    public bool Execute()
    {
        if (m_Callback == null)
        {
            return false;
        }
        m_Callback();
        return true;
    }

    /// <summary>Runs every delegate of the list (a snapshot of it), then drops the oneShot ones.</summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
        {
            return;
        }
        foreach (var d in list.ToArray())
        {
            if (d == null)
            {
                list.Remove(d);
                continue;
            }
            d.Execute();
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
/// direction. A Once tween that reaches its end disables itself and runs onFinished.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
    public enum Method
    {
        Linear,
        EaseIn,
        EaseOut,
        EaseInOut,
        BounceIn,
        BounceOut
    }

    public enum Style
    {
        Once,
        Loop,
        PingPong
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

    public float amountPerDelta
    {
        get { return m_Direction * (duration > 0f ? 1f / duration : 1000f); }
    }

    public float tweenFactor
    {
        get { return m_Factor; }
        set { m_Factor = Mathf.Clamp01(value); }
    }

    public void PlayForward()
    {
        Play(true);
    }

    public void PlayReverse()
    {
        Play(false);
    }

    public void Play(bool forward)
    {
        m_Direction = forward ? 1f : -1f;
        m_DelayEnd = Time.time + delay;
        enabled = true;
    }

    /// <summary>Back to the start of the current direction (1 when reversed, else 0), sampled at once.</summary>
    public void ResetToBeginning()
    {
        m_Factor = m_Direction < 0f ? 1f : 0f;
        m_DelayEnd = Time.time + delay;
        Sample(m_Factor, false);
    }

    public void SetOnFinished(EventDelegate del)
    {
        m_OnFinished.Clear();
        m_OnFinished.Add(del);
    }

    public void AddOnFinished(EventDelegate del)
    {
        m_OnFinished.Add(del);
    }

    protected virtual void Update()
    {
        if (Time.time < m_DelayEnd - 1e-6)
        {
            return;
        }
        m_Factor += amountPerDelta * Time.deltaTime;
        bool finished = false;
        switch (style)
        {
            case Style.Loop:
                if (m_Factor > 1f || m_Factor < 0f)
                {
                    m_Factor -= Mathf.Floor(m_Factor);
                }
                break;
            case Style.PingPong:
                if (m_Factor > 1f)
                {
                    m_Factor = 1f - (m_Factor - Mathf.Floor(m_Factor));
                    m_Direction = -m_Direction;
                }
                else if (m_Factor < 0f)
                {
                    m_Factor = -m_Factor;
                    m_Factor -= Mathf.Floor(m_Factor);
                    m_Direction = -m_Direction;
                }
                break;
            default:
                if (m_Factor >= 1f && m_Direction > 0f || m_Factor <= 0f && m_Direction < 0f)
                {
                    m_Factor = Mathf.Clamp01(m_Factor);
                    finished = true;
                }
                break;
        }
        Sample(m_Factor, finished);
        if (finished)
        {
            enabled = false;
            EventDelegate.Execute(m_OnFinished);
        }
    }

    public void Sample(float factor, bool isFinished)
    {
        OnUpdate(Ease(Mathf.Clamp01(factor)), isFinished);
    }

    float Ease(float f)
    {
        switch (method)
        {
            case Method.EaseIn:
                return 1f - (float)Math.Sin(0.5 * Math.PI * (1f - f));
            case Method.EaseOut:
                return (float)Math.Sin(0.5 * Math.PI * f);
            case Method.EaseInOut:
                return f - (float)(Math.Sin(2 * Math.PI * f) / (2 * Math.PI));
            case Method.BounceIn:
                return 1f - Bounce(1f - f);
            case Method.BounceOut:
                return Bounce(f);
            default:
                return f;
        }
    }

    static float Bounce(float x)
    {
        const float n = 7.5625f, d = 2.75f;
        if (x < 1f / d)
        {
            return n * x * x;
        }
        if (x < 2f / d)
        {
            x -= 1.5f / d;
            return n * x * x + 0.75f;
        }
        if (x < 2.5f / d)
        {
            x -= 2.25f / d;
            return n * x * x + 0.9375f;
        }
        x -= 2.625f / d;
        return n * x * x + 0.984375f;
    }

    protected abstract void OnUpdate(float factor, bool isFinished);
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    public Vector3 value
    {
        get { return transform.localScale; }
        set { transform.localScale = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = from * (1f - factor) + to * factor;
    }
}

/// <summary>Tints the first Graphic of its object (else keeps the colour itself); Material is that Graphic's material (local extension).</summary>
public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    Color m_Color = Color.white;
    Material m_Material;

    Graphic Target
    {
        get { return GetComponent<Graphic>(); }
    }

    public Color value
    {
        get
        {
            var g = Target;
            return g != null ? g.color : m_Color;
        }
        set
        {
            var g = Target;
            if (g != null)
            {
                g.color = value;
            }
            else
            {
                m_Color = value;
            }
        }
    }

    public Material Material
    {
        get
        {
            var g = Target;
            return g != null ? g.material : m_Material;
        }
        set
        {
            var g = Target;
            if (g != null)
            {
                g.material = value;
            }
            else
            {
                m_Material = value;
            }
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = from * (1f - factor) + to * factor;
    }
}
