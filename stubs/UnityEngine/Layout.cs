// Stand-in for Unity's uGUI layout: LayoutGroup, LayoutElement, LayoutUtility and LayoutRebuilder.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI;

/// <summary>Base of layout groups; a dirty group is rebuilt at the end of the frame.</summary>
[RequireComponent(typeof(RectTransform))]
public abstract class LayoutGroup : UIBehaviour
{
    [SerializeField] protected RectOffset m_Padding = new RectOffset();

    readonly List<RectTransform> m_RectChildren = new List<RectTransform>();
    /// <summary>Totals per axis: min, preferred, flexible.</summary>
    readonly float[,] m_Totals = new float[2, 3];
    internal bool m_Dirty;

    public RectOffset padding => m_Padding;

    protected RectTransform rectTransform => transform as RectTransform;

    /// <summary>Active child RectTransforms, without those whose LayoutElement ignores layout.</summary>
    protected List<RectTransform> rectChildren => m_RectChildren;

    public virtual void CalculateLayoutInputHorizontal()
    {
        m_RectChildren.Clear();
        foreach (var child in rectTransform.m_Children)
        {
            var element = child.GetComponent<LayoutElement>();
            if (child is RectTransform rt && child.gameObject.activeInHierarchy && (element == null || !element.enabled || !element.ignoreLayout))
            {
                m_RectChildren.Add(rt);
            }
        }
    }

    public abstract void CalculateLayoutInputVertical();

    public abstract void SetLayoutHorizontal();

    public abstract void SetLayoutVertical();

    /// <summary>kind: 0 min, 1 preferred, 2 flexible.</summary>
    internal float GetTotal(int axis, int kind) => m_Totals[axis, kind];

    protected float GetTotalMinSize(int axis) => m_Totals[axis, 0];

    protected float GetTotalPreferredSize(int axis) => m_Totals[axis, 1];

    protected float GetTotalFlexibleSize(int axis) => m_Totals[axis, 2];

    protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
    {
        m_Totals[axis, 0] = totalMin;
        m_Totals[axis, 1] = totalPreferred;
        m_Totals[axis, 2] = totalFlexible;
    }

    protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
    {
        float requiredSpace = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
        float surplus = rectTransform.rect.size[axis] - requiredSpace;
        return (axis == 0 ? padding.left : padding.top) + surplus * GetAlignmentOnAxis(axis);
    }

    /// <summary>Children align to the upper left (Unity's default childAlignment), the only alignment here.</summary>
    protected float GetAlignmentOnAxis(int axis) => 0f;

    protected void SetChildAlongAxis(RectTransform rect, int axis, float pos) => SetChildAlongAxis(rect, axis, pos, rect.sizeDelta[axis]);

    protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
    {
        rect.SetAnchors(Vector2.up, Vector2.up);
        var delta = rect.sizeDelta;
        delta[axis] = size;
        rect.sizeDelta = delta;
        var anchored = rect.anchoredPosition;
        anchored[axis] = axis == 0 ? pos + size * rect.pivot[axis] : -pos - size * (1f - rect.pivot[axis]);
        rect.anchoredPosition = anchored;
    }

    protected void SetDirty() => LayoutRebuilder.MarkDirty(this);

    protected override void OnEnable()
    {
        base.OnEnable();
        SetDirty();
    }

    protected override void OnDisable()
    {
        Engine.MarkLayoutDirty(transform.parent);
        base.OnDisable();
    }

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        SetDirty();
    }
}

/// <summary>Sizes a child of a layout group along x (heights stay unset); a negative value (the default, -1) means unset.</summary>
[RequireComponent(typeof(RectTransform))]
public class LayoutElement : UIBehaviour
{
    [SerializeField] bool m_IgnoreLayout;
    [SerializeField] float m_MinWidth = -1;
    [SerializeField] float m_PreferredWidth = -1;
    [SerializeField] float m_FlexibleWidth = -1;

    public bool ignoreLayout => m_IgnoreLayout;
    public virtual float minWidth => m_MinWidth;
    public float preferredWidth { get => m_PreferredWidth; set => Set(ref m_PreferredWidth, value); }
    public float flexibleWidth { get => m_FlexibleWidth; set => Set(ref m_FlexibleWidth, value); }

    /// <summary>kind: 0 min, 1 preferred, 2 flexible.</summary>
    internal float Get(int axis, int kind) => axis == 1 ? -1 : kind == 0 ? minWidth : kind == 1 ? preferredWidth : flexibleWidth;

    void Set(ref float field, float value)
    {
        field = value;
        SetDirty();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        SetDirty();
    }

    protected override void OnDisable()
    {
        SetDirty();
        base.OnDisable();
    }

    /// <summary>Marks the layout group of the parent for a rebuild.</summary>
    void SetDirty() => Engine.MarkLayoutDirty(transform.parent);
}

public static class LayoutUtility
{
    public static float GetMinSize(RectTransform rect, int axis) => Get(rect, axis, 0, out _) ?? 0f;

    /// <summary>max(min, preferred); with no layout component on the object the rect size stands in for preferred.</summary>
    public static float GetPreferredSize(RectTransform rect, int axis)
    {
        var preferred = Get(rect, axis, 1, out bool anySource);
        return Math.Max(GetMinSize(rect, axis), preferred ?? (anySource ? 0f : rect.rect.size[axis]));
    }

    public static float GetFlexibleSize(RectTransform rect, int axis) => Get(rect, axis, 2, out _) ?? 0f;

    /// <summary>The LayoutElement's value when set (it has priority), else the LayoutGroup's.</summary>
    static float? Get(RectTransform rect, int axis, int kind, out bool anySource)
    {
        anySource = false;
        foreach (var source in rect.GetComponents<UIBehaviour>().OrderBy(b => b is LayoutElement ? 0 : 1))
        {
            if (!(source is LayoutElement || source is LayoutGroup) || !source.isActiveAndEnabled)
            {
                continue;
            }
            anySource = true;
            float v = source is LayoutElement e ? e.Get(axis, kind) : ((LayoutGroup)source).GetTotal(axis, kind);
            if (v >= 0)
            {
                return v;
            }
        }
        return null;
    }
}

/// <summary>Rebuilds dirty layout groups at the end of each frame.</summary>
internal static class LayoutRebuilder
{
    static readonly List<LayoutGroup> dirty = new List<LayoutGroup>();

    internal static void MarkDirty(LayoutGroup group)
    {
        if (!group.m_Dirty)
        {
            group.m_Dirty = true;
            dirty.Add(group);
        }
    }

    internal static void Clear() => dirty.Clear();

    static int Depth(Transform t) => t.m_Parent == null ? 0 : 1 + Depth(t.m_Parent);

    /// <summary>
    /// Sizes are calculated children first and set parents first, horizontal before vertical;
    /// groups dirtied meanwhile get further passes.
    /// </summary>
    internal static void RebuildDirty()
    {
        for (int pass = 0; pass < 10 && dirty.Count > 0; pass++)
        {
            var deepFirst = dirty.Where(g => g.isActiveAndEnabled).OrderByDescending(g => Depth(g.transform)).ToList();
            dirty.ForEach(g => g.m_Dirty = false);
            dirty.Clear();
            var shallowFirst = Enumerable.Reverse(deepFirst).ToList();
            Run(deepFirst, g => g.CalculateLayoutInputHorizontal());
            Run(shallowFirst, g => g.SetLayoutHorizontal());
            Run(deepFirst, g => g.CalculateLayoutInputVertical());
            Run(shallowFirst, g => g.SetLayoutVertical());
        }
    }

    static void Run(List<LayoutGroup> groups, Action<LayoutGroup> step)
    {
        foreach (var g in groups)
        {
            if (g.isActiveAndEnabled)
            {
                try
                {
                    step(g);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
