// Stand-in for Unity's UnityEngine.Serialization attributes.
using System;

namespace UnityEngine.Serialization;

[AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
public class FormerlySerializedAsAttribute : Attribute
{
    /// <summary>
    /// Ignores oldName; Unity keeps it.
    /// </summary>
    public FormerlySerializedAsAttribute(string oldName)
    {
    }
}
