using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A tab button: icon, localized name and the selected mark; a click reports the tab's own index.
/// </summary>
public class TabItem : GUIItem
{
    [SerializeField] private Image icon;
    [SerializeField] private Text label;
    [SerializeField] private Button button;
    [SerializeField] private GameObject selectedMark;

    public void Init(Sprite _icon, string _name, bool _isSelected, int _index, Action<int> _onClick)
    {
        IsInitialized = true;
        if (icon != null)
            icon.sprite = _icon;
        if (label != null)
            label.text = string.IsNullOrEmpty(_name) ? string.Empty : _name.Localize();
        if (selectedMark != null)
            selectedMark.SetActive(_isSelected);
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() => _onClick.Execute(_index));
    }
}
