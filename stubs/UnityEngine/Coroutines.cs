// Stand-in for Unity's coroutines: Coroutine, YieldInstruction, WaitForSeconds, AsyncOperation and the runner (engine replacement; Unity cannot run here).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class YieldInstruction
{
}

public sealed class WaitForSeconds : YieldInstruction
{
    internal readonly float m_Seconds;

    public WaitForSeconds(float seconds)
    {
        m_Seconds = seconds;
    }
}

public class AsyncOperation : YieldInstruction
{
    internal bool m_Done;
    internal float m_Progress;

    public bool isDone { get { return m_Done; } }
    public float progress { get { return m_Progress; } }
    public int priority { get; set; }
    public bool allowSceneActivation { get; set; } = true;
}

public sealed class Coroutine : YieldInstruction
{
    internal MonoBehaviour m_Owner;
    internal IEnumerator m_Routine;
    internal bool m_Done;
    // What the routine waits for; several may be set, all must be met.
    internal int m_WaitFrame;
    internal double m_WaitUntil = double.NegativeInfinity;
    internal Coroutine m_WaitFor;
    internal Func<bool> m_WaitCondition;

    internal Coroutine()
    {
    }
}

/// <summary>
/// Runs coroutines: the first step at once, later steps after all Updates of a frame, in start
/// order, each when its yielded wait is over.
/// </summary>
internal static class Coroutines
{
    static readonly List<Coroutine> active = new List<Coroutine>();

    internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
    {
        if (routine == null)
        {
            throw new NullReferenceException("routine is null");
        }
        if (Object.IsNull(owner) || !owner.gameObject.activeInHierarchy)
        {
            Debug.LogError("Coroutine couldn't be started because the game object '" + (owner != null ? owner.name : "null") + "' is inactive!");
            return null;
        }
        var co = new Coroutine { m_Owner = owner, m_Routine = routine };
        active.Add(co);
        Advance(co);
        return co;
    }

    internal static void Stop(Coroutine co)
    {
        if (co != null)
        {
            co.m_Done = true;
        }
    }

    internal static void StopAll(MonoBehaviour owner)
    {
        foreach (var co in active)
        {
            if (ReferenceEquals(co.m_Owner, owner))
            {
                co.m_Done = true;
            }
        }
    }

    internal static void Clear()
    {
        foreach (var co in active)
        {
            co.m_Done = true;
        }
        active.Clear();
    }

    /// <summary>The coroutine pass of a frame.</summary>
    internal static void RunPass()
    {
        foreach (var co in active.ToArray())
        {
            if (Ready(co))
            {
                Advance(co);
            }
        }
        active.RemoveAll(c => c.m_Done);
    }

    static bool Ready(Coroutine co)
    {
        if (co.m_Done || Time.frameCount <= co.m_WaitFrame)
        {
            return false;
        }
        if (Time.s_Time < co.m_WaitUntil - 1e-6)
        {
            return false;
        }
        if (co.m_WaitFor != null && !co.m_WaitFor.m_Done)
        {
            return false;
        }
        return co.m_WaitCondition == null || co.m_WaitCondition();
    }

    static void Advance(Coroutine co)
    {
        bool moved;
        try
        {
            moved = co.m_Routine.MoveNext();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            Finish(co, false);
            return;
        }
        if (co.m_Done)
        {
            return;
        }
        if (!moved)
        {
            Finish(co, true);
            return;
        }
        SetWait(co, co.m_Routine.Current);
    }

    static void Finish(Coroutine co, bool resumeWaiters)
    {
        co.m_Done = true;
        if (!resumeWaiters)
        {
            return;
        }
        // A routine waiting on this one goes on at once, as in Unity.
        foreach (var other in active.ToArray())
        {
            if (ReferenceEquals(other.m_WaitFor, co) && Ready(other))
            {
                Advance(other);
            }
        }
    }

    static void SetWait(Coroutine co, object instruction)
    {
        co.m_WaitFrame = Time.frameCount;
        co.m_WaitUntil = double.NegativeInfinity;
        co.m_WaitFor = null;
        co.m_WaitCondition = null;
        switch (instruction)
        {
            case WaitForSeconds w:
                co.m_WaitUntil = Time.s_Time + w.m_Seconds;
                break;
            case Coroutine other:
                co.m_WaitFor = other;
                break;
            case IEnumerator nested:
                co.m_WaitFor = Start(co.m_Owner, nested);
                break;
            case WWW www:
                co.m_WaitCondition = () => www.isDone;
                break;
            case AsyncOperation op:
                co.m_WaitCondition = () => op.isDone;
                break;
        }
    }
}
