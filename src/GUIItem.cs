using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An entry of a GUIList: its slot index, whether it holds data, and the shared state colours.
/// </summary>
public class GUIItem : MonoBehaviour
{
    [SerializeField] protected Color GoodColor = new Color(0.33f, 0.8f, 0.2f);
    [SerializeField] protected Color BadColor = new Color(0.9f, 0.2f, 0.15f);
    [SerializeField] protected Color WarningColor = new Color(1f, 0.7f, 0.1f);
    [SerializeField] protected Color StandartColor = Color.white;

    public int index { get; set; }

    public bool IsInitialized { get; set; }

    public virtual void Deinit()
    {
        IsInitialized = false;
    }

    protected void ExtendedChangeColor(Color _color, Text _text)
    {
        _text.color = _color;
    }
}
