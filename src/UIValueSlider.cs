using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A bar with its text: Set(12, 50) fills it to 0.24 and writes "12/50".
/// </summary>
public class UIValueSlider : MonoBehaviour
{
    [SerializeField] private Transform fill;
    [SerializeField] private Text text;

    public void Set(int _value, int _max)
    {
        if (fill != null)
        {
            var scale = fill.localScale;
            fill.localScale = new Vector3(Mathf.Clamp01(_value / (float)_max), scale.y, scale.z);
        }
        text.text = _value + "/" + _max;
    }
}
