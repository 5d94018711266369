// Stand-in for Unity's GameObject.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public sealed class GameObject : Object
{
    internal readonly List<Component> m_Components = new List<Component>();
    internal Transform m_Transform;
    internal bool m_ActiveSelf = true;
    internal bool m_ActiveInHierarchy;
    /// <summary>Set on a clone's root while Instantiate builds it; keeps the tree inactive.</summary>
    internal bool m_Building;

    public GameObject() : this("New Game Object")
    {
    }

    public GameObject(string name) : this(name, Type.EmptyTypes)
    {
    }

    public GameObject(string name, params Type[] components)
    {
        Init(name, Array.IndexOf(components, typeof(RectTransform)) >= 0);
        Engine.RefreshActive(this);
        foreach (var type in components)
        {
            AddComponent(type);
        }
    }

    /// <summary>An inactive-in-hierarchy object for Instantiate to fill.</summary>
    internal GameObject(string name, bool rectTransform, bool activeSelf)
    {
        m_ActiveSelf = activeSelf;
        m_Building = true;
        Init(name, rectTransform);
    }

    void Init(string name, bool rectTransform)
    {
        this.name = name;
        m_Transform = rectTransform ? new RectTransform() : new Transform();
        m_Transform.m_GameObject = this;
        m_Components.Add(m_Transform);
        Engine.Roots.Add(this);
    }

    public Transform transform => m_Transform;

    public GameObject gameObject => this;

    public bool activeSelf => m_ActiveSelf;

    public bool activeInHierarchy => m_ActiveInHierarchy && !m_Destroyed;

    public void SetActive(bool value)
    {
        if (m_ActiveSelf == value)
        {
            return;
        }
        m_ActiveSelf = value;
        if (!m_Destroyed)
        {
            Engine.RefreshActive(this);
        }
    }

    static T First<T>(T[] found) => found.Length > 0 ? found[0] : default(T);

    public T GetComponent<T>() => First(GetComponents<T>());

    public Component GetComponent(Type type) => Array.Find(GetComponents<Component>(), type.IsInstanceOfType);

    public T[] GetComponents<T>()
    {
        var list = new List<T>();
        foreach (var c in m_Components)
        {
            if (c is T t && !c.m_Destroyed)
            {
                list.Add(t);
            }
        }
        return list.ToArray();
    }

    public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

    /// <summary>Depth first, this object first; inactive objects only with includeInactive.</summary>
    public T GetComponentInChildren<T>(bool includeInactive) => First(GetComponentsInChildren<T>(includeInactive));

    public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

    public T[] GetComponentsInChildren<T>(bool includeInactive)
    {
        var list = new List<T>();
        Collect(transform, includeInactive, list);
        return list.ToArray();
    }

    static void Collect<T>(Transform t, bool includeInactive, List<T> list)
    {
        if (includeInactive || t.gameObject.activeInHierarchy)
        {
            list.AddRange(t.gameObject.GetComponents<T>());
            foreach (var child in t.m_Children)
            {
                Collect(child, includeInactive, list);
            }
        }
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type componentType) => Engine.AddComponent(this, componentType);
}
