// Stand-in for Unity's scripting attributes and ISerializationCallbackReceiver.
using System;

namespace UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute
{
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class HideInInspector : Attribute
{
}

[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class ExecuteInEditMode : Attribute
{
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
public sealed class RequireComponent : Attribute
{
    internal readonly Type[] m_Types;

    public RequireComponent(Type requiredComponent)
    {
        m_Types = new[] { requiredComponent };
    }

    public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3)
    {
        m_Types = new[] { requiredComponent, requiredComponent2, requiredComponent3 };
    }
}

[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
public abstract class PropertyAttribute : Attribute
{
}

public class TooltipAttribute : PropertyAttribute
{
    /// <summary>
    /// The tooltip text is dropped here, while Unity keeps it in a tooltip field, as Header keeps
    /// header and Range keeps min and max.
    /// </summary>
    public TooltipAttribute(string tooltip)
    {
    }
}

[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
public class HeaderAttribute : PropertyAttribute
{
    public HeaderAttribute(string header)
    {
    }
}

public sealed class RangeAttribute : PropertyAttribute
{
    public RangeAttribute(float min, float max)
    {
    }
}

[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
public class ContextMenuItemAttribute : PropertyAttribute
{
    public ContextMenuItemAttribute(string name, string function)
    {
    }
}

public interface ISerializationCallbackReceiver
{
    void OnBeforeSerialize();
    void OnAfterDeserialize();
}
