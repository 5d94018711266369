// Stand-in for Unity's Object.Instantiate copying.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine;

/// <summary>
/// Clones a hierarchy and copies the serialized fields of its components: public fields
/// without [NonSerialized] and [SerializeField] ones. References into the original hierarchy are
/// re-pointed to the clone's counterparts.
/// </summary>
internal static class Cloner
{
    sealed class Context
    {
        public readonly Dictionary<Object, Object> Map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
        public readonly Dictionary<object, object> Copies = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        public readonly List<(Component, Component)> Pairs = new List<(Component, Component)>();
    }

    /// <summary>Clones a GameObject, or the object of a component and returns the component's counterpart.</summary>
    internal static Object Clone(Object original)
    {
        var ctx = new Context();
        var go = original as GameObject ?? ((Component)original).gameObject;
        var root = Build(go, null, ctx);
        root.name = go.name + "(Clone)";
        foreach (var (source, target) in ctx.Pairs)
        {
            CopyFields(source, target, ctx);
        }
        root.m_Building = false;
        Engine.RefreshActive(root);
        return ctx.Map[original];
    }

    static GameObject Build(GameObject source, Transform parent, Context ctx)
    {
        var go = new GameObject(source.name, source.transform is RectTransform, source.activeSelf);
        if (parent != null)
        {
            Engine.Roots.Remove(go);
            go.m_Building = false;
            go.m_Transform.m_Parent = parent;
            parent.m_Children.Add(go.m_Transform);
        }
        go.m_Transform.CopyLocalsFrom(source.m_Transform);
        ctx.Map[source] = go;
        ctx.Map[source.m_Transform] = go.m_Transform;
        foreach (var c in source.m_Components)
        {
            if (c is Transform || c.m_Destroyed)
            {
                continue;
            }
            var copy = (Component)Activator.CreateInstance(c.GetType(), true);
            copy.m_GameObject = go;
            go.m_Components.Add(copy);
            if (copy is Behaviour b)
            {
                b.m_Enabled = ((Behaviour)c).m_Enabled;
            }
            if (copy is MonoBehaviour mb)
            {
                Engine.Behaviours.Add(mb);
            }
            ctx.Map[c] = copy;
            ctx.Pairs.Add((c, copy));
        }
        foreach (var child in source.m_Transform.m_Children)
        {
            Build(child.m_GameObject, go.m_Transform, ctx);
        }
        return go;
    }

    static bool IsEngineBase(Type t) => t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(object);

    static bool IsSerialized(FieldInfo f) => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

    static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

    /// <summary>Whether a field of that type is serialized (and so copied); no nested collections.</summary>
    static bool IsSerializableType(Type t, bool allowCollections = true)
    {
        if (t.IsArray || IsList(t))
        {
            return allowCollections && (t.IsArray ? t.GetArrayRank() == 1 : true) && IsSerializableType(t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0], false);
        }
        // Any struct counts here, with or without [Serializable], so this stub copies a field that
        // Unity would leave at its default in the clone.
        return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || !typeof(Delegate).IsAssignableFrom(t) && IsSerializableClass(t);
    }

    /// <summary>A [Serializable] class outside System, copied field by field.</summary>
    static bool IsSerializableClass(Type t) => t.IsClass && !t.IsArray && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System", StringComparison.Ordinal);

    /// <summary>
    /// Unity's serializer never leaves a serialized field of a [Serializable] class null on a component:
    /// a new component gets fresh instances there, as a scene object would.
    /// </summary>
    internal static void FillNullSerializable(object target, int depth = 0)
    {
        // Fills at most four levels deep, whereas Unity's serializer goes down ten.
        for (var t = target.GetType(); t != null && !IsEngineBase(t) && depth < 4; t = t.BaseType)
        {
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                var ft = f.FieldType;
                if (IsSerialized(f) && !ft.IsAbstract && IsSerializableClass(ft) && f.GetValue(target) == null
                    && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    var value = Activator.CreateInstance(ft, true);
                    f.SetValue(target, value);
                    FillNullSerializable(value, depth + 1);
                }
            }
        }
    }

    /// <summary>Copies the serialized fields, with the serialization callbacks around.</summary>
    static void CopyFields(object source, object target, Context ctx)
    {
        (source as ISerializationCallbackReceiver)?.OnBeforeSerialize();
        for (var t = source.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
        {
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (IsSerialized(f) && IsSerializableType(f.FieldType))
                {
                    f.SetValue(target, CopyValue(f.GetValue(source), ctx));
                }
            }
        }
        (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
    }

    static object CopyValue(object value, Context ctx)
    {
        if (value == null)
        {
            return null;
        }
        if (value is Object o)
        {
            return ctx.Map.TryGetValue(o, out var mapped) ? mapped : o;
        }
        var type = value.GetType();
        if (type.IsValueType || value is string)
        {
            return value;
        }
        // A plain object reached twice maps to one copy, so shared references stay shared in the
        // clone. Unity serializes such objects inline, giving each field its own copy.
        if (ctx.Copies.TryGetValue(value, out var done))
        {
            return done;
        }
        if (value is Array array)
        {
            var copy = Array.CreateInstance(type.GetElementType(), array.Length);
            ctx.Copies[value] = copy;
            for (int i = 0; i < array.Length; i++)
            {
                copy.SetValue(CopyValue(array.GetValue(i), ctx), i);
            }
            return copy;
        }
        if (IsList(type))
        {
            var copy = (IList)Activator.CreateInstance(type);
            ctx.Copies[value] = copy;
            foreach (var item in (IList)value)
            {
                copy.Add(CopyValue(item, ctx));
            }
            return copy;
        }
        if (!IsSerializableType(type))
        {
            return null;
        }
        object instance;
        try
        {
            // The copy takes the value's runtime type, whereas Unity rebuilds a plain field by its
            // declared type and drops subclass data.
            instance = Activator.CreateInstance(type, true);
        }
        catch (MissingMethodException)
        {
            instance = RuntimeHelpers.GetUninitializedObject(type);
        }
        ctx.Copies[value] = instance;
        CopyFields(value, instance, ctx);
        return instance;
    }
}
