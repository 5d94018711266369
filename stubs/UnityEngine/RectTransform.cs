// Stand-in for Unity's RectTransform and RectTransformUtility.

namespace UnityEngine;

/// <summary>
/// Stores anchors, pivot, sizeDelta and anchoredPosition like Unity; localPosition x/y is derived
/// from them and the parent's rect. Screen coordinates are world x/y.
/// </summary>
public sealed class RectTransform : Transform
{
    public enum Axis
    {
        Horizontal = 0,
        Vertical = 1
    }

    internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
    internal Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
    internal Vector2 m_AnchoredPosition;
    internal Vector2 m_SizeDelta = new Vector2(100, 100);
    internal Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

    internal RectTransform()
    {
    }

    Vector2 ParentSize => m_Parent is RectTransform p ? p.rect.size : Vector2.zero;

    internal Vector2 SizeFor(Vector2 parentSize) => m_SizeDelta + Vector2.Scale(m_AnchorMax - m_AnchorMin, parentSize);

    /// <summary>size = sizeDelta + (anchorMax - anchorMin) * parent size; x/y = -pivot * size.</summary>
    public Rect rect
    {
        get
        {
            var size = SizeFor(ParentSize);
            return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
        }
    }

    /// <summary>The point of the parent rect that anchoredPosition is measured from.</summary>
    Vector2 ReferencePoint()
    {
        if (!(m_Parent is RectTransform p))
        {
            return Vector2.zero;
        }
        var pr = p.rect;
        var a = m_AnchorMin + Vector2.Scale(m_AnchorMax - m_AnchorMin, m_Pivot);
        return new Vector2(pr.x + pr.width * a.x, pr.y + pr.height * a.y);
    }

    internal override Vector3 GetLocalPosition()
    {
        var r = ReferencePoint();
        return new Vector3(r.x + m_AnchoredPosition.x, r.y + m_AnchoredPosition.y, m_LocalPosition.z);
    }

    internal override void SetLocalPosition(Vector3 value)
    {
        m_AnchoredPosition = (Vector2)value - ReferencePoint();
        m_LocalPosition.z = value.z;
    }

    public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }

    public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }

    public Vector2 anchorMin { get => m_AnchorMin; set => SetSize(value, m_AnchorMax, m_SizeDelta); }

    public Vector2 anchorMax { get => m_AnchorMax; set => SetSize(m_AnchorMin, value, m_SizeDelta); }

    public Vector2 sizeDelta { get => m_SizeDelta; set => SetSize(m_AnchorMin, m_AnchorMax, value); }

    internal void SetAnchors(Vector2 min, Vector2 max) => SetSize(min, max, m_SizeDelta);

    void SetSize(Vector2 anchorMin, Vector2 anchorMax, Vector2 sizeDelta)
    {
        var old = rect.size;
        m_AnchorMin = anchorMin;
        m_AnchorMax = anchorMax;
        m_SizeDelta = sizeDelta;
        OnSizeMaybeChanged(old);
    }

    public void SetSizeWithCurrentAnchors(Axis axis, float size)
    {
        int i = (int)axis;
        var delta = m_SizeDelta;
        delta[i] = size - ParentSize[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
        sizeDelta = delta;
    }

    /// <summary>Corners in world space: bottom-left, top-left, top-right, bottom-right.</summary>
    public void GetWorldCorners(Vector3[] fourCornersArray)
    {
        var r = rect;
        fourCornersArray[0] = TransformPoint(new Vector3(r.x, r.y));
        fourCornersArray[1] = TransformPoint(new Vector3(r.x, r.yMax));
        fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
        fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.y));
    }

    /// <summary>
    /// Sends OnRectTransformDimensionsChange when the size differs from oldSize, and passes the
    /// change on to children whose size follows this one (stretched anchors).
    /// </summary>
    internal void OnSizeMaybeChanged(Vector2 oldSize)
    {
        if (rect.size == oldSize)
        {
            return;
        }
        Engine.SendDimensionsChange(gameObject);
        foreach (var child in m_Children.ToArray())
        {
            if (child is RectTransform rc && rc.m_AnchorMin != rc.m_AnchorMax)
            {
                rc.OnSizeMaybeChanged(rc.SizeFor(oldSize));
            }
        }
    }

    internal override void CopyLocalsFrom(Transform source)
    {
        base.CopyLocalsFrom(source);
        if (source is RectTransform r)
        {
            m_AnchorMin = r.m_AnchorMin;
            m_AnchorMax = r.m_AnchorMax;
            m_AnchoredPosition = r.m_AnchoredPosition;
            m_SizeDelta = r.m_SizeDelta;
            m_Pivot = r.m_Pivot;
        }
    }
}

public static class RectTransformUtility
{
    /// <summary>Screen point to the rect's local space; screen coordinates are world x/y.</summary>
    public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
    {
        localPoint = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
        return true;
    }

    public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => new Vector2(worldPoint.x, worldPoint.y);
}
