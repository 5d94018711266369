// Stand-in for Unity's UnityEngine.Events (UnityAction, UnityEvent).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events;

public delegate void UnityAction();

public delegate void UnityAction<T0>(T0 arg0);

/// <summary>Runtime listeners only; they are not serialized, so a clone starts without them.</summary>
[Serializable]
public abstract class UnityEventBase
{
    internal List<Delegate> m_Listeners = new List<Delegate>();

    public void RemoveAllListeners() => m_Listeners.Clear();
}

[Serializable]
public class UnityEvent : UnityEventBase
{
    public void AddListener(UnityAction call) => m_Listeners.Add(call);

    public void Invoke()
    {
        foreach (UnityAction call in m_Listeners.ToArray())
        {
            call();
        }
    }
}

[Serializable]
public abstract class UnityEvent<T0> : UnityEventBase
{
    public void AddListener(UnityAction<T0> call) => m_Listeners.Add(call);

    public void RemoveListener(UnityAction<T0> call) => m_Listeners.Remove(call);
}
