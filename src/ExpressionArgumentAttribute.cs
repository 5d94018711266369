/*
 * A plain attribute that can appear more than once on a field and records an argument key, a
 * default numeric value and a tooltip.
 */
using System;

[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public class ExpressionArgumentAttribute : Attribute
{
    public string Key;
    public string Tooltip;
    public double DefaultValue;

    public ExpressionArgumentAttribute(string _key, double _value = 0, string _tooltip = "")
    {
        Key = _key;
        DefaultValue = _value;
        Tooltip = _tooltip;
    }
}
