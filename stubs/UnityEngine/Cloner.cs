// Stand-in for Unity's Object.Instantiate copying (engine replacement; Unity cannot run here).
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

    internal static Object Clone(Object original)
    {
        switch (original)
        {
            case GameObject go:
                return CloneHierarchy(go, out _);
            case Component c:
                CloneHierarchy(c.gameObject, out var ctx);
                return ctx.Map[c];
            case ScriptableObject so:
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, new Context());
                copy.name = so.name + "(Clone)";
                return copy;
            default:
                var shallow = original.ShallowCopy();
                shallow.name = original.name + "(Clone)";
                return shallow;
        }
    }

    static GameObject CloneHierarchy(GameObject original, out Context ctx)
    {
        ctx = new Context();
        var root = Build(original, null, ctx);
        root.name = original.name + "(Clone)";
        foreach (var (source, target) in ctx.Pairs)
        {
            if (source is ISerializationCallbackReceiver before)
            {
                before.OnBeforeSerialize();
            }
            CopyFields(source, target, ctx);
            target.CopyExtrasFrom(source);
            if (target is ISerializationCallbackReceiver after)
            {
                after.OnAfterDeserialize();
            }
        }
        root.m_Building = false;
        Engine.RefreshActive(root);
        return root;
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
            else
            {
                copy.m_AwakeCalled = true;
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

    static bool IsEngineBase(Type t)
    {
        return t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component)
            || t == typeof(Object) || t == typeof(ScriptableObject) || t == typeof(object);
    }

    static bool IsSerialized(FieldInfo f)
    {
        if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
        {
            return false;
        }
        return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
    }

    static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

    /// <summary>Whether a field of that type is serialized (and so copied).</summary>
    static bool IsSerializableType(Type t, bool allowCollections = true)
    {
        if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal))
        {
            return true;
        }
        if (typeof(Object).IsAssignableFrom(t))
        {
            return true;
        }
        if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer || t.IsByRef)
        {
            return false;
        }
        if (t.IsArray)
        {
            return allowCollections && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), false);
        }
        if (IsList(t))
        {
            return allowCollections && IsSerializableType(t.GetGenericArguments()[0], false);
        }
        if (t.IsValueType)
        {
            return true;
        }
        bool system = t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System.", StringComparison.Ordinal));
        return t.IsClass && !system && t.IsDefined(typeof(SerializableAttribute), false);
    }

    /// <summary>
    /// Unity's serializer never leaves a serialized field of a [Serializable] class null on a component:
    /// a new component gets fresh instances there, as a scene object would.
    /// </summary>
    internal static void FillNullSerializable(object target, int depth = 0)
    {
        for (var t = target.GetType(); t != null && !IsEngineBase(t) && depth < 4; t = t.BaseType)
        {
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                var ft = f.FieldType;
                if (IsSerialized(f) && f.GetValue(target) == null && ft.IsClass && !ft.IsArray && !IsList(ft) && ft != typeof(string)
                    && !typeof(Object).IsAssignableFrom(ft) && IsSerializableType(ft) && !ft.IsAbstract
                    && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    var value = Activator.CreateInstance(ft, true);
                    f.SetValue(target, value);
                    FillNullSerializable(value, depth + 1);
                }
            }
        }
    }

    static void CopyFields(object source, object target, Context ctx)
    {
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
            instance = Activator.CreateInstance(type, true);
        }
        catch (MissingMethodException)
        {
            instance = RuntimeHelpers.GetUninitializedObject(type);
        }
        ctx.Copies[value] = instance;
        if (value is ISerializationCallbackReceiver before)
        {
            before.OnBeforeSerialize();
        }
        CopyFields(value, instance, ctx);
        if (instance is ISerializationCallbackReceiver after)
        {
            after.OnAfterDeserialize();
        }
        return instance;
    }
}
