// Stand-in for the Unity engine core: object registry, messages, activation and destruction.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

internal static class Engine
{
    /// <summary>Root objects in hierarchy order.</summary>
    internal static readonly List<GameObject> Roots = new List<GameObject>();
    /// <summary>Every live MonoBehaviour in creation order (Start/Update/broadcast order).</summary>
    internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
    internal static bool SuppressDimensionMessages;

    static readonly List<(Object Target, double Due)> pendingDestroys = new List<(Object, double)>();
    static readonly Dictionary<(Type, string, int), MethodInfo> messageCache = new Dictionary<(Type, string, int), MethodInfo>();

    /// <summary>
    /// The most-derived instance method of that name (any access) whose parameters take the
    /// arguments; null when the type has none.
    /// </summary>
    static MethodInfo FindMessage(Type type, string name, object[] args)
    {
        var key = (type, name, args.Length);
        if (!messageCache.TryGetValue(key, out var found))
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; found == null && t != null; t = t.BaseType)
            {
                found = t.GetMethods(flags).FirstOrDefault(m => m.Name == name && Takes(m.GetParameters(), args));
            }
            messageCache[key] = found;
        }
        return found;
    }

    static bool Takes(ParameterInfo[] parameters, object[] args) => parameters.Length == args.Length && parameters.Select((p, i) => p.ParameterType.IsInstanceOfType(args[i])).All(ok => ok);

    /// <summary>Calls the message on target if its type has it; exceptions are logged, as Unity does.</summary>
    internal static void SendTo(object target, string message, params object[] args)
    {
        var m = FindMessage(target.GetType(), message, args);
        if (m == null)
        {
            return;
        }
        try
        {
            m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, CultureInfo.InvariantCulture);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    internal static void SendDimensionsChange(GameObject go)
    {
        if (SuppressDimensionMessages || !go.activeInHierarchy)
        {
            return;
        }
        foreach (var c in go.m_Components.ToArray())
        {
            if (c is MonoBehaviour mb && mb.m_EnabledMessaged)
            {
                SendTo(mb, "OnRectTransformDimensionsChange");
            }
        }
    }

    /// <summary>Sends the message to every live, active and enabled behaviour.</summary>
    internal static void Broadcast(string message, params object[] args)
    {
        foreach (var mb in Behaviours.ToArray())
        {
            if (mb.m_EnabledMessaged)
            {
                SendTo(mb, message, args);
            }
        }
    }

    internal static Component AddComponent(GameObject go, Type type)
    {
        if (type == typeof(RectTransform))
        {
            return ToRectTransform(go);
        }
        foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
        {
            foreach (var needed in req.m_Types)
            {
                if (go.GetComponent(needed) == null)
                {
                    AddComponent(go, needed);
                }
            }
        }
        var c = (Component)Activator.CreateInstance(type, true);
        Cloner.FillNullSerializable(c);
        c.m_GameObject = go;
        go.m_Components.Add(c);
        if (c is MonoBehaviour mb)
        {
            Behaviours.Add(mb);
        }
        c.OnAdded();
        if (go.m_ActiveInHierarchy)
        {
            Activate(c);
        }
        return c;
    }

    /// <summary>Replaces the object's Transform by a RectTransform with the same place and local values.</summary>
    internal static RectTransform ToRectTransform(GameObject go)
    {
        var old = go.m_Transform;
        if (old is RectTransform existing)
        {
            return existing;
        }
        var localPos = old.localPosition;
        var rt = new RectTransform();
        rt.m_GameObject = go;
        rt.CopyLocalsFrom(old);
        rt.m_Parent = old.m_Parent;
        if (old.m_Parent != null)
        {
            var siblings = old.m_Parent.m_Children;
            siblings[siblings.IndexOf(old)] = rt;
        }
        foreach (var child in old.m_Children)
        {
            child.m_Parent = rt;
            rt.m_Children.Add(child);
        }
        old.m_Children.Clear();
        old.m_Parent = null;
        go.m_Components[go.m_Components.IndexOf(old)] = rt;
        go.m_Transform = rt;
        old.m_Destroyed = true;
        rt.localPosition = localPos;
        return rt;
    }

    /// <summary>Brings activeInHierarchy of go and its subtree up to date, sending the messages.</summary>
    internal static void RefreshActive(GameObject go)
    {
        if (go.m_Destroyed)
        {
            return;
        }
        var parent = go.m_Transform.m_Parent;
        bool now = go.m_ActiveSelf && !go.m_Building && (parent == null || parent.m_GameObject.m_ActiveInHierarchy);
        if (now == go.m_ActiveInHierarchy)
        {
            return;
        }
        if (now)
        {
            // As in Unity, the whole subtree is active in hierarchy before its first Awake/OnEnable.
            var woken = new List<GameObject>();
            MarkActive(go, woken);
            foreach (var g in woken)
            {
                foreach (var c in g.m_Components.ToArray())
                {
                    if (!g.m_ActiveInHierarchy)
                    {
                        break;
                    }
                    Activate(c);
                }
            }
            return;
        }
        go.m_ActiveInHierarchy = false;
        MarkLayoutDirty(parent);
        foreach (var c in go.m_Components.ToArray())
        {
            if (go.m_ActiveInHierarchy)
            {
                break;
            }
            Deactivate(c);
        }
        foreach (var child in go.m_Transform.m_Children.ToArray())
        {
            if (ReferenceEquals(child.m_Parent, go.m_Transform))
            {
                RefreshActive(child.m_GameObject);
            }
        }
    }

    static void MarkActive(GameObject go, List<GameObject> woken)
    {
        go.m_ActiveInHierarchy = true;
        MarkLayoutDirty(go.m_Transform.m_Parent);
        woken.Add(go);
        foreach (var child in go.m_Transform.m_Children)
        {
            var c = child.m_GameObject;
            if (!c.m_Destroyed && c.m_ActiveSelf && !c.m_Building && !c.m_ActiveInHierarchy)
            {
                MarkActive(c, woken);
            }
        }
    }

    /// <summary>Awake (first time) then OnEnable (when enabled) on a behaviour of an active object.</summary>
    static void Activate(Component c)
    {
        if (c.m_Destroyed || !(c is MonoBehaviour mb))
        {
            return;
        }
        if (!mb.m_AwakeCalled)
        {
            mb.m_AwakeCalled = true;
            SendTo(mb, "Awake");
            if (mb.m_Destroyed || !mb.m_GameObject.m_ActiveInHierarchy)
            {
                return;
            }
        }
        if (mb.m_Enabled && !mb.m_EnabledMessaged)
        {
            mb.m_EnabledMessaged = true;
            SendTo(mb, "OnEnable");
        }
    }

    static void Deactivate(Component c)
    {
        if (c is MonoBehaviour mb)
        {
            if (mb.m_EnabledMessaged)
            {
                mb.m_EnabledMessaged = false;
                SendTo(mb, "OnDisable");
            }
            Coroutines.StopAll(mb);
        }
    }

    internal static void SetEnabled(Behaviour b, bool value)
    {
        if (b.m_Enabled == value)
        {
            return;
        }
        b.m_Enabled = value;
        if (b is MonoBehaviour mb && mb.m_AwakeCalled && !mb.m_Destroyed && mb.m_GameObject.m_ActiveInHierarchy && value != mb.m_EnabledMessaged)
        {
            mb.m_EnabledMessaged = value;
            SendTo(mb, value ? "OnEnable" : "OnDisable");
        }
    }

    /// <summary>Start where due, then Update, on active and enabled behaviours.</summary>
    internal static void StartAndUpdate()
    {
        var snapshot = Behaviours.ToArray();
        foreach (var mb in snapshot)
        {
            if (mb.m_EnabledMessaged && !mb.m_Started)
            {
                mb.m_Started = true;
                SendTo(mb, "Start");
            }
        }
        foreach (var mb in snapshot)
        {
            if (mb.m_EnabledMessaged && mb.m_Started)
            {
                SendTo(mb, "Update");
            }
        }
    }

    internal static void MarkLayoutDirty(Transform parent)
    {
        if (parent == null || parent.m_Destroyed)
        {
            return;
        }
        foreach (var c in parent.m_GameObject.m_Components)
        {
            if (c is UI.LayoutGroup g)
            {
                UI.LayoutRebuilder.MarkDirty(g);
            }
        }
    }

    internal static void ScheduleDestroy(Object target, float delay) => pendingDestroys.Add((target, Time.s_Time + Math.Max(0f, delay)));

    /// <summary>Destroys what is due by now (run at the end of each frame).</summary>
    internal static void ProcessDestroys()
    {
        for (int i; (i = pendingDestroys.FindIndex(p => p.Due <= Time.s_Time + 1e-6)) >= 0;)
        {
            var o = pendingDestroys[i].Target;
            pendingDestroys.RemoveAt(i);
            if (o is GameObject go)
            {
                DestroyGameObject(go);
            }
            else
            {
                // Only a destroyed GameObject goes through the full teardown. Any other object is
                // just flagged, which differs from Unity. A destroyed MonoBehaviour stays in its
                // object's component list and in Behaviours, gets no OnDisable or OnDestroy, and
                // its coroutines keep running. It also still receives Update while
                // m_EnabledMessaged is true.
                o.m_Destroyed = true;
            }
        }
    }

    static List<GameObject> Subtree(GameObject go) => go.GetComponentsInChildren<Transform>(true).Select(t => t.m_GameObject).ToList();

    static void DestroyGameObject(GameObject go)
    {
        if (go.m_Destroyed)
        {
            return;
        }
        var all = Subtree(go);
        foreach (var g in all)
        {
            if (!g.m_ActiveInHierarchy)
            {
                continue;
            }
            g.m_ActiveInHierarchy = false;
            foreach (var c in g.m_Components.ToArray())
            {
                Deactivate(c);
            }
        }
        foreach (var g in all)
        {
            foreach (var c in g.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && mb.m_AwakeCalled && !mb.m_Destroyed)
                {
                    SendTo(mb, "OnDestroy");
                }
            }
        }
        foreach (var g in all)
        {
            foreach (var c in g.m_Components)
            {
                c.m_Destroyed = true;
                if (c is MonoBehaviour mb)
                {
                    Coroutines.StopAll(mb);
                }
            }
            g.m_Destroyed = true;
        }
        var parent = go.m_Transform.m_Parent;
        go.m_Transform.Detach();
        MarkLayoutDirty(parent);
        Behaviours.RemoveAll(b => b.m_Destroyed);
    }

    /// <summary>Drops every object without messages (Host.Reset).</summary>
    internal static void Clear()
    {
        foreach (var root in Roots.ToArray())
        {
            foreach (var g in Subtree(root))
            {
                foreach (var c in g.m_Components)
                {
                    c.m_Destroyed = true;
                }
                g.m_Destroyed = true;
                g.m_ActiveInHierarchy = false;
            }
        }
        Roots.Clear();
        Behaviours.Clear();
        pendingDestroys.Clear();
    }
}
