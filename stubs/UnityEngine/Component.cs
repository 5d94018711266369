// Stand-in for Unity's Component, Behaviour and MonoBehaviour.
using System.Collections;

namespace UnityEngine;

public class Component : Object
{
    internal GameObject m_GameObject;

    public GameObject gameObject => m_GameObject;

    public Transform transform => m_GameObject != null ? m_GameObject.transform : null;

    internal override string GetName() => m_GameObject != null ? m_GameObject.name : base.GetName();

    internal override void SetName(string value)
    {
        if (m_GameObject != null)
        {
            m_GameObject.name = value;
        }
        else
        {
            base.SetName(value);
        }
    }

    /// <summary>Called by AddComponent after the component joined its object, before Awake.</summary>
    internal virtual void OnAdded()
    {
    }

    public T GetComponent<T>() => m_GameObject.GetComponent<T>();

    public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();

    public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);

    public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);

    public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);

    public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
}

public class Behaviour : Component
{
    internal bool m_Enabled = true;

    public bool enabled { get => m_Enabled; set => Engine.SetEnabled(this, value); }

    public bool isActiveAndEnabled => m_Enabled && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
    internal bool m_AwakeCalled;
    /// <summary>True between the OnEnable and the OnDisable the engine sent.</summary>
    internal bool m_EnabledMessaged;
    internal bool m_Started;

    public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine);

    public void StopCoroutine(Coroutine routine) => Coroutines.Stop(routine);

    public void StopAllCoroutines() => Coroutines.StopAll(this);
}
