using UnityEngine;

/// <summary>
/// A marker that can pulse once to draw attention.
/// </summary>
public class ResourceIndicator : MonoBehaviour
{
    private Vector3 baseScale;
    private bool hasBaseScale;

    /// <summary>
    /// Grows the marker by a third and back over the duration.
    /// </summary>
    public void FinalPulseAnimation(float _duration)
    {
        // Taken once, so a pulse started during another one does not start from a grown scale.
        if (!hasBaseScale)
        {
            baseScale = transform.localScale;
            hasBaseScale = true;
        }
        TweenScaleMulti.Begin(gameObject, _duration, baseScale, Vector3.one, Vector3.one * 1.3f, Vector3.one);
    }
}
