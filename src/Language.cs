using System;
using System.Collections.Generic;
using System.IO;
using Mimenia.SDK;
using UnityEngine;

public enum LanguageCode
{
    EN,
    RU
}

/// <summary>
/// Localized texts by tag, one table per language, read from the embedded files
/// Resources/Lang/&lt;code&gt;.json. A tag missing from the current language falls back to English,
/// then to the tag itself. The chosen language is kept in PlayerPrefs "lang".
/// </summary>
public static class Language
{
    private const string LanguageKey = "lang";

    private static readonly Dictionary<LanguageCode, Dictionary<string, string>> tables = new Dictionary<LanguageCode, Dictionary<string, string>>();

    public static event Action<LanguageCode> OnLanguageChanged;

    public static LanguageCode CurrentLanguage
    {
        get
        {
            LanguageCode code;
            return PlayerPrefs.HasKey(LanguageKey) && Enum.TryParse(PlayerPrefs.GetString(LanguageKey), out code) ? code : LanguageCode.EN;
        }
    }

    public static void SwitchLanguage(LanguageCode _code)
    {
        PlayerPrefs.SetString(LanguageKey, _code.ToString());
        OnLanguageChanged.Execute(_code);
    }

    public static string Get(string _tag)
    {
        if (string.IsNullOrEmpty(_tag))
        {
            return _tag;
        }
        string text;
        if (Table(CurrentLanguage).TryGetValue(_tag, out text) || Table(LanguageCode.EN).TryGetValue(_tag, out text))
        {
            return text;
        }
        return _tag;
    }

    /// <summary>
    /// The text of _tag used as a format string for _args ({0}, {1}, ...).
    /// </summary>
    public static string Get(string _tag, params string[] _args)
    {
        return string.Format(Get(_tag), _args);
    }

    public static string Localize(this string _tag)
    {
        return Get(_tag);
    }

    /// <summary>
    /// Localize with the first letter upper-cased.
    /// </summary>
    public static string CapitalLocalize(this string _tag)
    {
        string text = Get(_tag);
        return string.IsNullOrEmpty(text) ? text : char.ToUpper(text[0]) + text.Substring(1);
    }

    private static Dictionary<string, string> Table(LanguageCode _code)
    {
        Dictionary<string, string> table;
        if (tables.TryGetValue(_code, out table))
        {
            return table;
        }
        table = new Dictionary<string, string>();
        string resource = "Lang." + _code.ToString().ToLowerInvariant() + ".json";
        using (StreamReader reader = new StreamReader(typeof(Language).Assembly.GetManifestResourceStream(resource)))
        {
            foreach (KeyValuePair<string, object> pair in JSONHelper.Parse(reader.ReadToEnd()))
            {
                table[pair.Key] = (string)pair.Value;
            }
        }
        tables[_code] = table;
        return table;
    }
}

/// <summary>
/// A component that follows the language: ChangedLanguage is called on every switch while it is
/// enabled.
/// </summary>
public abstract class LanguageReciever : MonoBehaviour
{
    public abstract void ChangedLanguage(LanguageCode _language);

    protected virtual void OnEnable()
    {
        Language.OnLanguageChanged += ChangedLanguage;
    }

    protected virtual void OnDisable()
    {
        Language.OnLanguageChanged -= ChangedLanguage;
    }
}
