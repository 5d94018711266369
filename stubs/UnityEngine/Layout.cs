// Stand-in for Unity's uGUI layout: LayoutGroup, LayoutElement, LayoutUtility and LayoutRebuilder (engine replacement; Unity cannot run here).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI;

/// <summary>
/// Base of layout groups. A dirty group is rebuilt at the end of the frame (or by
/// LayoutRebuilder.ForceRebuildLayoutImmediate): CalculateLayoutInputHorizontal,
/// SetLayoutHorizontal, CalculateLayoutInputVertical, SetLayoutVertical.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public abstract class LayoutGroup : UIBehaviour
{
    [SerializeField] protected RectOffset m_Padding = new RectOffset();
    [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

    readonly List<RectTransform> m_RectChildren = new List<RectTransform>();
    Vector2 m_TotalMinSize;
    Vector2 m_TotalPreferredSize;
    Vector2 m_TotalFlexibleSize;
    internal bool m_Dirty;

    public RectOffset padding
    {
        get { return m_Padding; }
        set
        {
            m_Padding = value;
            SetDirty();
        }
    }

    public TextAnchor childAlignment
    {
        get { return m_ChildAlignment; }
        set
        {
            m_ChildAlignment = value;
            SetDirty();
        }
    }

    protected RectTransform rectTransform => transform as RectTransform;

    /// <summary>Active child RectTransforms, without those whose LayoutElement ignores layout.</summary>
    protected List<RectTransform> rectChildren => m_RectChildren;

    public virtual float minWidth { get { return GetTotalMinSize(0); } }
    public virtual float preferredWidth { get { return GetTotalPreferredSize(0); } }
    public virtual float flexibleWidth { get { return GetTotalFlexibleSize(0); } }
    public virtual float minHeight { get { return GetTotalMinSize(1); } }
    public virtual float preferredHeight { get { return GetTotalPreferredSize(1); } }
    public virtual float flexibleHeight { get { return GetTotalFlexibleSize(1); } }

    public virtual void CalculateLayoutInputHorizontal()
    {
        m_RectChildren.Clear();
        foreach (var child in rectTransform.m_Children)
        {
            if (!(child is RectTransform rt) || !child.gameObject.activeInHierarchy)
            {
                continue;
            }
            var element = child.GetComponent<LayoutElement>();
            if (element != null && element.enabled && element.ignoreLayout)
            {
                continue;
            }
            m_RectChildren.Add(rt);
        }
    }

    public abstract void CalculateLayoutInputVertical();

    public abstract void SetLayoutHorizontal();

    public abstract void SetLayoutVertical();

    protected float GetTotalMinSize(int axis) => m_TotalMinSize[axis];

    protected float GetTotalPreferredSize(int axis) => m_TotalPreferredSize[axis];

    protected float GetTotalFlexibleSize(int axis) => m_TotalFlexibleSize[axis];

    protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
    {
        m_TotalMinSize[axis] = totalMin;
        m_TotalPreferredSize[axis] = totalPreferred;
        m_TotalFlexibleSize[axis] = totalFlexible;
    }

    protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
    {
        float requiredSpace = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
        float surplus = rectTransform.rect.size[axis] - requiredSpace;
        return (axis == 0 ? padding.left : padding.top) + surplus * GetAlignmentOnAxis(axis);
    }

    protected float GetAlignmentOnAxis(int axis) => axis == 0 ? ((int)childAlignment % 3) * 0.5f : ((int)childAlignment / 3) * 0.5f;

    protected void SetChildAlongAxis(RectTransform rect, int axis, float pos)
    {
        if (rect == null)
        {
            return;
        }
        rect.SetAnchors(Vector2.up, Vector2.up);
        var anchored = rect.anchoredPosition;
        anchored[axis] = axis == 0 ? pos + rect.sizeDelta[axis] * rect.pivot[axis] : -pos - rect.sizeDelta[axis] * (1f - rect.pivot[axis]);
        rect.anchoredPosition = anchored;
    }

    protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
    {
        if (rect == null)
        {
            return;
        }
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

/// <summary>Sizes a child of a layout group; a negative value (the default, -1) means unset.</summary>
[RequireComponent(typeof(RectTransform))]
public class LayoutElement : UIBehaviour
{
    [SerializeField] bool m_IgnoreLayout;
    [SerializeField] float m_MinWidth = -1;
    [SerializeField] float m_MinHeight = -1;
    [SerializeField] float m_PreferredWidth = -1;
    [SerializeField] float m_PreferredHeight = -1;
    [SerializeField] float m_FlexibleWidth = -1;
    [SerializeField] float m_FlexibleHeight = -1;

    public virtual bool ignoreLayout { get { return m_IgnoreLayout; } set { m_IgnoreLayout = value; SetDirty(); } }
    public virtual float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; SetDirty(); } }
    public virtual float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; SetDirty(); } }
    public virtual float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; SetDirty(); } }
    public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; SetDirty(); } }
    public virtual float flexibleWidth { get { return m_FlexibleWidth; } set { m_FlexibleWidth = value; SetDirty(); } }
    public virtual float flexibleHeight { get { return m_FlexibleHeight; } set { m_FlexibleHeight = value; SetDirty(); } }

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
    protected void SetDirty()
    {
        if (gameObject != null)
        {
            Engine.MarkLayoutDirty(transform.parent);
        }
    }
}

public static class LayoutUtility
{
    public static float GetMinSize(RectTransform rect, int axis)
    {
        return Get(rect, axis == 0 ? (Func<LayoutElement, float>)(e => e.minWidth) : e => e.minHeight,
            axis == 0 ? (Func<LayoutGroup, float>)(g => g.minWidth) : g => g.minHeight, out _) ?? 0f;
    }

    /// <summary>max(min, preferred); with no layout component on the object the rect size stands in for preferred.</summary>
    public static float GetPreferredSize(RectTransform rect, int axis)
    {
        var preferred = Get(rect, axis == 0 ? (Func<LayoutElement, float>)(e => e.preferredWidth) : e => e.preferredHeight,
            axis == 0 ? (Func<LayoutGroup, float>)(g => g.preferredWidth) : g => g.preferredHeight, out bool anySource);
        float value = preferred ?? (anySource || rect == null ? 0f : rect.rect.size[axis]);
        return Math.Max(GetMinSize(rect, axis), value);
    }

    public static float GetFlexibleSize(RectTransform rect, int axis)
    {
        return Get(rect, axis == 0 ? (Func<LayoutElement, float>)(e => e.flexibleWidth) : e => e.flexibleHeight,
            axis == 0 ? (Func<LayoutGroup, float>)(g => g.flexibleWidth) : g => g.flexibleHeight, out _) ?? 0f;
    }

    /// <summary>The LayoutElement's value when set (it has priority), else the LayoutGroup's.</summary>
    static float? Get(RectTransform rect, Func<LayoutElement, float> element, Func<LayoutGroup, float> group, out bool anySource)
    {
        anySource = false;
        if (rect == null)
        {
            return null;
        }
        foreach (var e in rect.GetComponents<LayoutElement>())
        {
            if (!e.isActiveAndEnabled)
            {
                continue;
            }
            anySource = true;
            float v = element(e);
            if (v >= 0)
            {
                return v;
            }
        }
        foreach (var g in rect.GetComponents<LayoutGroup>())
        {
            if (!g.isActiveAndEnabled)
            {
                continue;
            }
            anySource = true;
            float v = group(g);
            if (v >= 0)
            {
                return v;
            }
        }
        return null;
    }
}

public static class LayoutRebuilder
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

    /// <summary>Rebuilds the dirty groups (end of each frame); groups dirtied meanwhile get further passes.</summary>
    internal static void RebuildDirty()
    {
        for (int pass = 0; pass < 10 && dirty.Count > 0; pass++)
        {
            var groups = dirty.ToArray();
            dirty.Clear();
            foreach (var g in groups)
            {
                g.m_Dirty = false;
            }
            Rebuild(groups);
        }
    }

    public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
    {
        var groups = layoutRoot.GetComponentsInChildren<LayoutGroup>();
        foreach (var g in groups)
        {
            if (g.m_Dirty)
            {
                g.m_Dirty = false;
                dirty.Remove(g);
            }
        }
        Rebuild(groups);
    }

    static int Depth(Transform t)
    {
        int d = 0;
        for (; t.m_Parent != null; t = t.m_Parent)
        {
            d++;
        }
        return d;
    }

    /// <summary>Sizes are calculated children first and set parents first, horizontal before vertical.</summary>
    static void Rebuild(IEnumerable<LayoutGroup> candidates)
    {
        var groups = new List<LayoutGroup>();
        foreach (var g in candidates)
        {
            if (g.isActiveAndEnabled)
            {
                groups.Add(g);
            }
        }
        if (groups.Count == 0)
        {
            return;
        }
        var deepFirst = new List<LayoutGroup>(groups);
        deepFirst.Sort((a, b) => Depth(b.transform).CompareTo(Depth(a.transform)));
        var shallowFirst = new List<LayoutGroup>(deepFirst);
        shallowFirst.Reverse();
        Run(deepFirst, g => g.CalculateLayoutInputHorizontal());
        Run(shallowFirst, g => g.SetLayoutHorizontal());
        Run(deepFirst, g => g.CalculateLayoutInputVertical());
        Run(shallowFirst, g => g.SetLayoutVertical());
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
