/*
 * A Unity property attribute that records the name of another field and any number of string
 * values.
 */
using UnityEngine;

public class ConditionVisibleAttribute : PropertyAttribute
{
    public readonly string fieldName;
    public readonly string[] fieldValue;

    public ConditionVisibleAttribute(string _fieldName, params string[] _fieldValue)
    {
        fieldName = _fieldName;
        fieldValue = _fieldValue;
    }
}
