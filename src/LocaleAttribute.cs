/*
 * Holds localization tags: marker attributes for inspector fields, and StringLocale, which stores
 * a tag, converts to and from plain strings and resolves the tag through Language.Get when read as
 * text.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class LocaleTagAttribute : PropertyAttribute
{

}

public class LocaleTagListAttribute : PropertyAttribute
{
    public List<string> childList;
    public LocaleTagListAttribute(params string[] _values)
    {
        childList = new List<string>(_values);
    }
}

[Serializable]
public class StringLocale
{
    [SerializeField]
    private string tag;
    public StringLocale(string _tag)
    {
        tag = _tag;
    }

    public string Tag
    {
        get { return tag; }
        set { tag = value; }
    }
    public string Text
    {
        get
        {
            return tag != null ? Language.Get(tag) : null;
        }
        // Assigning Text stores the given string as the tag, not as translated text, so reading
        // Text afterwards translates it.
        set { tag = value; }
    }
    public static implicit operator string(StringLocale _text)
    {
        return _text != null ? _text.Text : null;
    }
    /// <summary>
    /// A plain string becomes a StringLocale whose tag is that string.
    /// </summary>
    public static implicit operator StringLocale(string _text)
    {
        return new StringLocale(_text);
    }
    public override string ToString()
    {
        return Text;
    }
}

public static class _StringLocale
{
    public static bool IsAssigned(this StringLocale _str)
    {
        return _str != null && !string.IsNullOrEmpty(_str.Tag);
    }
}
