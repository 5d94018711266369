/*
 * Two components that keep a text display in the current language: TextMeshLocale writes to a
 * TextMesh, UILocale to a UI Text. Both re-render from their tag on enable, on ChangedLanguage,
 * and whenever the tag or the format data changes. The target is looked up on the same object
 * first, otherwise as the first match among the children, and is cached once found. Nothing is
 * written while the tag is null or empty.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class TextMeshLocale : LanguageReciever
{
    [SerializeField]
    private string _tag;
    [SerializeField]
    object[] data;

    TextMesh _text;

    public string LocaleTag { get { return _tag; } }

    public override void ChangedLanguage(LanguageCode language)
    {
        reWrite();
    }

    private void reWrite()
    {
        if (String.IsNullOrEmpty(_tag)) return;
        if (_text == null)
        {
            _text = GetComponent<TextMesh>();
        }
        if (_text == null)
        {
            TextMesh[] texts = GetComponentsInChildren<TextMesh>();
            if (texts != null && texts.Length > 0)
            {
                _text = texts[0];
            }
        }

        if (_text != null)
        {
            // With data set, the translation is used as a format pattern: a translation "Level
            // {0}" with data {3} gives "Level 3".
            if (data != null)
            {
                _text.text = string.Format(Language.Get(_tag), data);
            }
            else
            {
                _text.text = Language.Get(_tag);
            }
        }
    }

    /// <summary>
    /// Setting tag and data together renders once instead of twice.
    /// </summary>
    public void Localize(string pTag, params object[] data)
    {
        this._tag = pTag;
        this.data = data;

        reWrite();
    }

    public void UpdateData(params object[] data)
    {
        this.data = data;
        reWrite();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        reWrite();
    }
}

namespace Mimenia.SDK.GUI
{
    public class UILocale : LanguageReciever
    {
        [SerializeField, LocaleTagAttribute]
        private string _tag;
        [SerializeField]
        bool capital;
        [SerializeField]
        string[] data;

        Text _text;

        public string LocaleTag
        {
            get
            {
                return _tag;
            }
            // Assigning the tag re-renders at once, whether or not the component is enabled.
            set
            {
                _tag = value;
                reWrite();
            }
        }

        public override void ChangedLanguage(LanguageCode language)
        {
            reWrite();
        }

        private void reWrite()
        {
            if (String.IsNullOrEmpty(_tag)) return;
            if (_text == null)
            {
                _text = GetComponent<Text>();
            }
            if (_text == null)
            {
                Text[] texts = GetComponentsInChildren<Text>();
                if (texts != null && texts.Length > 0)
                {
                    _text = texts[0];
                }
            }

            if (_text != null)
            {
                // Here an empty data array counts as no data, whereas TextMeshLocale treats only
                // null that way; without data, capital chooses CapitalLocalize over Localize.
                if (data != null && data.Length > 0)
                {
                    _text.text = Language.Get(_tag, data);
                }
                else
                {
                    _text.text = capital ? _tag.CapitalLocalize() : _tag.Localize();
                }
            }
        }

        public void Localize(string pTag, params string[] data)
        {
            this._tag = pTag;
            this.data = data;

            reWrite();
        }

        public void UpdateData(params string[] data)
        {
            this.data = data;
            reWrite();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            reWrite();
        }
    }
}
