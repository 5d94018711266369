// Stand-in for Unity's Object and its asset types Sprite, Texture, Texture2D, Material, ScriptableObject.
using System;
using System.Linq;

namespace UnityEngine;

/// <summary>
/// Base of everything the engine owns. A destroyed Object compares equal to null and is false
/// as a bool ("fake null").
/// </summary>
public class Object
{
    internal bool m_Destroyed;
    string m_Name = "";

    public string name { get => GetName(); set => SetName(value); }

    internal virtual string GetName() => m_Name;

    internal virtual void SetName(string value) => m_Name = value ?? "";

    public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original);

    public static void Destroy(Object obj) => Destroy(obj, 0f);

    public static void Destroy(Object obj, float t)
    {
        if (!IsNull(obj))
        {
            Engine.ScheduleDestroy(obj, t);
        }
    }

    /// <summary>The first component of that type in the active hierarchy, depth first.</summary>
    public static Object FindObjectOfType(Type type) => Engine.Roots.ToArray().SelectMany(r => r.GetComponentsInChildren<Component>()).FirstOrDefault(type.IsInstanceOfType);

    internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

    public static implicit operator bool(Object exists) => !IsNull(exists);

    public static bool operator ==(Object x, Object y) => IsNull(x) ? IsNull(y) : ReferenceEquals(x, y);

    public static bool operator !=(Object x, Object y) => !(x == y);

    public override bool Equals(object other) => other == null ? m_Destroyed : ReferenceEquals(this, other);

    public override string ToString() => name + " (" + GetType().FullName + ")";
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject
    {
        var so = (T)Activator.CreateInstance(typeof(T), true);
        Engine.SendTo(so, "Awake");
        Engine.SendTo(so, "OnEnable");
        return so;
    }
}

public class Texture : Object
{
}

public class Texture2D : Texture
{
    public Texture2D(int width, int height)
    {
    }
}

public class Sprite : Object
{
}

public class Material : Object
{
    public Material(string name)
    {
        this.name = name;
    }

    public Material(Material source)
    {
        name = source.name;
    }
}
