// Stand-in for Unity's GameObject (engine replacement; Unity cannot run here).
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
        bool rect = Array.Exists(components ?? Type.EmptyTypes, t => t == typeof(RectTransform));
        Init(name, rect);
        Engine.RefreshActive(this);
        foreach (var type in components ?? Type.EmptyTypes)
        {
            if (!typeof(Transform).IsAssignableFrom(type))
            {
                AddComponent(type);
            }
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
        m_Transform.m_AwakeCalled = true;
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

    public T GetComponent<T>()
    {
        foreach (var c in m_Components)
        {
            if (c is T t && !c.m_Destroyed)
            {
                return t;
            }
        }
        return default(T);
    }

    public Component GetComponent(Type type)
    {
        foreach (var c in m_Components)
        {
            if (type.IsInstanceOfType(c) && !c.m_Destroyed)
            {
                return c;
            }
        }
        return null;
    }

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
    public T GetComponentInChildren<T>(bool includeInactive)
    {
        var list = new List<T>();
        Collect(transform, includeInactive, list, true);
        return list.Count > 0 ? list[0] : default(T);
    }

    public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

    public T[] GetComponentsInChildren<T>(bool includeInactive)
    {
        var list = new List<T>();
        Collect(transform, includeInactive, list, false);
        return list.ToArray();
    }

    static bool Collect<T>(Transform t, bool includeInactive, List<T> list, bool firstOnly)
    {
        var go = t.gameObject;
        if (!includeInactive && !go.activeInHierarchy)
        {
            return false;
        }
        foreach (var c in go.m_Components)
        {
            if (c is T found && !c.m_Destroyed)
            {
                list.Add(found);
                if (firstOnly)
                {
                    return true;
                }
            }
        }
        foreach (var child in t.m_Children)
        {
            if (Collect(child, includeInactive, list, firstOnly) && firstOnly)
            {
                return true;
            }
        }
        return false;
    }

    public T GetComponentInParent<T>()
    {
        for (var t = transform; t != null; t = t.m_Parent)
        {
            if (!t.gameObject.activeInHierarchy)
            {
                continue;
            }
            var found = t.gameObject.GetComponent<T>();
            if (found != null)
            {
                return found;
            }
        }
        return default(T);
    }

    public T AddComponent<T>() where T : Component
    {
        return (T)AddComponent(typeof(T));
    }

    public Component AddComponent(Type componentType) => Engine.AddComponent(this, componentType);
}
