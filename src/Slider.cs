using UnityEngine;

/// <summary>
/// A plain progress bar: Value (0..1) is the horizontal scale of its fill.
/// </summary>
public class Slider : MonoBehaviour
{
    [SerializeField] private Transform fill;

    private float value;

    public float Value
    {
        get { return value; }
        set
        {
            this.value = Mathf.Clamp01(value);
            var scale = fill.localScale;
            fill.localScale = new Vector3(this.value, scale.y, scale.z);
        }
    }
}
