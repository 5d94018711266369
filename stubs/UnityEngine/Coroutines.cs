// Stand-in for Unity's coroutines: Coroutine, WaitForSeconds, AsyncOperation and the runner.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public sealed class WaitForSeconds
{
    internal readonly float m_Seconds;

    public WaitForSeconds(float seconds)
    {
        m_Seconds = seconds;
    }
}

/// <summary>A scene load; the scene is built in the next frame whatever these are set to.</summary>
public class AsyncOperation
{
    public int priority { get; set; }
    public bool allowSceneActivation { get; set; } = true;
}

public sealed class Coroutine
{
    internal MonoBehaviour m_Owner;
    internal IEnumerator m_Routine;
    internal bool m_Done;
    // What the routine waits for: a later frame and, when set, a game time, a coroutine, a request.
    internal int m_WaitFrame;
    internal double m_WaitUntil;
    internal Coroutine m_WaitFor;
    internal WWW m_WaitWww;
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
        if (!owner.gameObject.activeInHierarchy)
        {
            Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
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
        active.ForEach(Stop);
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
        return !co.m_Done && Time.s_FrameCount > co.m_WaitFrame && Time.s_Time >= co.m_WaitUntil - 1e-6
            && (co.m_WaitFor == null || co.m_WaitFor.m_Done) && (co.m_WaitWww == null || co.m_WaitWww.isDone);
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
            co.m_Done = true;
            return;
        }
        if (co.m_Done)
        {
            return;
        }
        if (!moved)
        {
            co.m_Done = true;
            // A routine waiting on this one goes on at once, as in Unity.
            foreach (var other in active.ToArray())
            {
                if (ReferenceEquals(other.m_WaitFor, co) && Ready(other))
                {
                    Advance(other);
                }
            }
            return;
        }
        var instruction = co.m_Routine.Current;
        co.m_WaitFrame = Time.s_FrameCount;
        co.m_WaitUntil = instruction is WaitForSeconds w ? Time.s_Time + w.m_Seconds : 0;
        co.m_WaitFor = instruction as Coroutine;
        co.m_WaitWww = instruction as WWW;
    }
}
