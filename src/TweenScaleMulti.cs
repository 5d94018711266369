using UnityEngine;

/// <summary>
/// Scales its object through a row of keys, evenly spread over the duration. Keys are relative to
/// the given scale: Begin(go, 0.4f, Vector3.one * 100f, 0.1, 1.1, 1) goes 10 → 110 → 100.
/// </summary>
public class TweenScaleMulti : MonoBehaviour
{
    private Vector3 scale;
    private Vector3[] keys;
    private float duration;
    private float time;

    /// <summary>
    /// Starts (or restarts) the animation on the object.
    /// </summary>
    public static void Begin(GameObject _go, float _duration, Vector3 _scale, params Vector3[] _keys)
    {
        var tween = _go.GetComponent<TweenScaleMulti>();
        if (tween == null)
            tween = _go.AddComponent<TweenScaleMulti>();

        tween.scale = _scale;
        tween.keys = _keys;
        tween.duration = _duration;
        tween.time = 0f;
        tween.enabled = true;
        tween.Apply(0f);
    }

    private void Update()
    {
        time += Time.deltaTime;
        Apply(Mathf.Clamp01(time / duration));
        if (time >= duration)
            enabled = false;
    }

    private void Apply(float _t)
    {
        int last = keys.Length - 1;
        float position = _t * last;
        int i = System.Math.Min(Mathf.FloorToInt(position), last - 1);
        Vector3 key = keys[i] + (keys[i + 1] - keys[i]) * (position - i);
        transform.localScale = Vector3.Scale(scale, key);
    }
}
