// Stand-in for Unity's Object and its asset types Sprite, Texture, Texture2D, Material, ScriptableObject (engine replacement; Unity cannot run here).
using System;
using System.Runtime.CompilerServices;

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

    public static T Instantiate<T>(T original) where T : Object
    {
        if (IsNull(original))
        {
            throw new ArgumentException("The Object you want to instantiate is null.");
        }
        return (T)Cloner.Clone(original);
    }

    public static void Destroy(Object obj) => Destroy(obj, 0f);

    public static void Destroy(Object obj, float t)
    {
        if (!IsNull(obj))
        {
            Engine.ScheduleDestroy(obj, t);
        }
    }

    public static void DontDestroyOnLoad(Object target)
    {
    }

    public static Object FindObjectOfType(Type type) => Engine.FindObjectOfType(type);

    public static T FindObjectOfType<T>() where T : Object
    {
        return (T)Engine.FindObjectOfType(typeof(T));
    }

    internal Object ShallowCopy() => (Object)MemberwiseClone();

    internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

    public static implicit operator bool(Object exists) => !IsNull(exists);

    public static bool operator ==(Object x, Object y)
    {
        bool xNull = IsNull(x), yNull = IsNull(y);
        if (xNull || yNull)
        {
            return xNull && yNull;
        }
        return ReferenceEquals(x, y);
    }

    public static bool operator !=(Object x, Object y)
    {
        return !(x == y);
    }

    public override bool Equals(object other)
    {
        if (other == null)
        {
            return m_Destroyed;
        }
        return ReferenceEquals(this, other);
    }

    public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

    public override string ToString() => name + " (" + GetType().FullName + ")";
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject
    {
        return (T)CreateInstance(typeof(T));
    }

    public static ScriptableObject CreateInstance(Type type)
    {
        var so = (ScriptableObject)Activator.CreateInstance(type, true);
        Engine.SendTo(so, "Awake");
        Engine.SendTo(so, "OnEnable");
        return so;
    }
}

public class Texture : Object
{
    public virtual int width { get; set; }
    public virtual int height { get; set; }
}

public class Texture2D : Texture
{
    public Texture2D()
    {
    }

    public Texture2D(int width, int height)
    {
        this.width = width;
        this.height = height;
    }
}

public class Sprite : Object
{
}

public class Material : Object
{
    public Material()
    {
    }

    public Material(string name)
    {
        this.name = name;
    }

    public Material(Material source)
    {
        name = source.name;
    }
}
