/*
 * Layout components that size content in whole tiles. TiledLayoutElement reports a minimum width
 * equal to its parent's width minus the space taken by its siblings, rounded up to a multiple of
 * the tile size. TiledLayoutGroup lays children out in a row: horizontally it rounds the spare
 * width to a tile multiple given to flexible children and scales preferred widths so the rest
 * fills the group, while vertically children keep their own height and are only positioned.
 * Unity's layout system runs the Calculate methods before the Set methods, and the Set methods
 * read the totals stored by the Calculate methods.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[ExecuteInEditMode()]
public class TiledLayoutElement : LayoutElement
{
    [SerializeField]
    [Tooltip("Ширина тайла")]
    float tileSize = 30;
    [SerializeField]
    [Tooltip("Общая ширина всех остальных частей внутри группы - для вычитания из общей ширины")]
    float totalSiblingSize = 30;

    [SerializeField]
    RectTransform parent;

    float lastKnownSize;

    /// <summary>
    /// Only with a positive flexibleWidth: parent width 200, totalSiblingSize 30 and tileSize 30
    /// give ceil(170 / 30) * 30 = 180.
    /// </summary>
    public override float minWidth
    {
        get
        {
            if (flexibleWidth <= 0) return base.minWidth;
            float parentWidth = parent.rect.width;
            // A width of zero or less reuses the last positive width seen.
            if (parentWidth > 0)
            {
                lastKnownSize = parentWidth;
            }
            var availableSize = lastKnownSize - totalSiblingSize;
            return Mathf.Ceil(availableSize / tileSize) * tileSize;
        }
    }
}

public class TiledLayoutGroup : LayoutGroup
{
    /// <summary>
    /// Added to the tile-rounded flexible width in GetPreferedSizeKoef.
    /// </summary>
    public float TotalSizeOffset;

    public enum PreferedRounding
    {
        Round,
        Floor,
        Ceil
    }
    public PreferedRounding Rounding;

    public float TileSize = 45;

    public override void CalculateLayoutInputHorizontal()
    {
        base.CalculateLayoutInputHorizontal();
        // The base call collects rectChildren, which the Calculate and Set methods iterate.
        CalcAlongAxis(0, false);
    }

    public override void CalculateLayoutInputVertical()
    {
        CalcAlongAxis(1, false);
    }

    public override void SetLayoutHorizontal()
    {
        SetChildrenAlongAxis(0, false);
    }

    public override void SetLayoutVertical()
    {
        SetChildrenAlongAxis(1, false);
    }

    protected void CalcAlongAxis(int axis, bool isVertical)
    {
        float combinedPadding = (axis == 0 ? padding.horizontal : padding.vertical);
        // Only widths come from layout properties; heights use each child's sizeDelta with no
        // flexibility.
        bool controlSize = (axis == 0);
        float totalMin = combinedPadding;
        float totalPreferred = combinedPadding;
        float totalFlexible = 0;

        // With isVertical false, axis 0 sums the children and axis 1 takes the largest child plus
        // padding.
        bool alongOtherAxis = (isVertical ^ (axis == 1));
        for (int i = 0; i < rectChildren.Count; i++)
        {
            RectTransform child = rectChildren[i];
            float min, preferred, flexible;
            GetChildSizes(child, axis, controlSize, false, out min, out preferred, out flexible);

            if (alongOtherAxis)
            {
                totalMin = Mathf.Max(min + combinedPadding, totalMin);
                totalPreferred = Mathf.Max(preferred + combinedPadding, totalPreferred);
                totalFlexible = Mathf.Max(flexible, totalFlexible);
            }
            else
            {
                totalMin += min;
                totalPreferred += preferred;
                totalFlexible += flexible;
            }
        }

        float s = Mathf.Max(totalMin, totalPreferred);
        SetLayoutInputForAxis(totalMin, s, totalFlexible, axis);
    }

    protected void SetChildrenAlongAxis(int axis, bool isVertical)
    {
        float size = rectTransform.rect.size[axis];
        float preferedKoef, flexibleSize, correction;
        GetPreferedSizeKoef(axis, out preferedKoef, out flexibleSize, out correction);

        bool controlSize = (axis == 0);
        float alignmentOnAxis = GetAlignmentOnAxis(axis);

        if (isVertical ^ (axis == 1))
        {
            float innerSize = size - (axis == 0 ? padding.horizontal : padding.vertical);
            for (int i = 0; i < rectChildren.Count; i++)
            {
                RectTransform child = rectChildren[i];
                float min, preferred, flexible;
                GetChildSizes(child, axis, controlSize, false, out min, out preferred, out flexible);
                // With the calls made here this branch is the vertical one, where min and
                // preferred both equal the child's sizeDelta and flexible is 0, so the clamp gives
                // the child's own height.
                float requiredSpace = Mathf.Clamp(innerSize, min * preferedKoef, (flexible <= 0 ? (preferred * preferedKoef) : (flexibleSize)));
                float startOffset = GetStartOffset(axis, requiredSpace);
                if (controlSize)
                {
                    SetChildAlongAxis(child, axis, startOffset, requiredSpace);
                }
                else
                {
                    float offsetInCell = (requiredSpace - child.sizeDelta[axis]) * alignmentOnAxis;
                    SetChildAlongAxis(child, axis, startOffset + offsetInCell);
                }
            }
        }
        else
        {
            // The start moves by the rounding correction in tile units, scaled by alignment:
            // correction -0.44, TileSize 45 and centered alignment 0.5 shift it right by about
            // 9.9. Mathf.Max over one value returns that value.
            float pos = (axis == 0 ? padding.left : padding.top) - alignmentOnAxis * Mathf.Max(new float[] { (correction * TileSize) });
            // With nothing flexible and content narrower than the group, ordinary alignment sets
            // the start instead.
            if (GetTotalFlexibleSize(axis) == 0 && GetTotalPreferredSize(axis) < size)
                pos = GetStartOffset(axis, GetTotalPreferredSize(axis) - (axis == 0 ? padding.horizontal : padding.vertical));

            float t = 0;
            // t runs from 0 at the total minimum size to 1 at the total preferred size and
            // interpolates each child between its min and scaled preferred width.
            if (GetTotalMinSize(axis) != GetTotalPreferredSize(axis))
                t = Mathf.Clamp01((size - GetTotalMinSize(axis)) / (GetTotalPreferredSize(axis) - GetTotalMinSize(axis)));

            float flexibleSpaceForChildren = 0;
            if (size > GetTotalPreferredSize(axis) && GetTotalFlexibleSize(axis) > 0)
            {
                // Share of the tile-rounded flexible width per flexible unit: flexSize 90 over a
                // total flexibility of 2 gives 45 each.
                flexibleSpaceForChildren = flexibleSize / GetTotalFlexibleSize(axis);
            }

            for (int i = 0; i < rectChildren.Count; i++)
            {
                RectTransform child = rectChildren[i];
                float min, preferred, flexible;
                GetChildSizes(child, axis, controlSize, false, out min, out preferred, out flexible);
                // Example: min 50, preferred 100, koef 0.8, t 1 and flexible 1 with share 45 give
                // 80 + 45 = 125.
                float childSize = Mathf.Lerp(min, preferred * preferedKoef, t) + flexible * flexibleSpaceForChildren;

                if (controlSize)
                {
                    SetChildAlongAxis(child, axis, pos, childSize);
                }
                else
                {
                    float offsetInCell = (childSize - child.sizeDelta[axis]) * alignmentOnAxis;
                    SetChildAlongAxis(child, axis, pos + offsetInCell);
                }
                pos += childSize;
            }
        }
    }

    float Round(float _value)
    {
        switch (Rounding)
        {
            case PreferedRounding.Round:
                return Mathf.Round(_value);
            case PreferedRounding.Floor:
                return Mathf.Floor(_value);
            case PreferedRounding.Ceil:
                return Mathf.Ceil(_value);
        }
        return _value;
    }

    protected void GetPreferedSizeKoef(int axis, out float _prefKoef, out float _flexSize, out float _correction)
    {
        // Heights are not tiled: no scaling, the full height as flexible size, no correction.
        if (axis == 1)
        {
            _prefKoef = 1;
            _flexSize = rectTransform.rect.size[axis];
            _correction = 0;
            return;
        }

        float combinedPadding = (axis == 0 ? padding.horizontal : padding.vertical);
        float size = rectTransform.rect.size[axis];
        float prefSize = GetTotalPreferredSize(axis);
        // Spare width rounds to whole tiles: size 500, total preferred 300, TileSize 45 and Round
        // give round(4.44) = 4 tiles, so 180 plus TotalSizeOffset, never below 0.
        _flexSize = Mathf.Max(0, Round((size - prefSize) / TileSize) * TileSize + TotalSizeOffset);
        // Scales preferred widths without padding so they fill what the flexible width leaves:
        // with zero padding and offset, (500 - 180) / 300 is about 1.07.
        _prefKoef = (size - _flexSize - combinedPadding) / (prefSize - combinedPadding);
        // Distance between the rounded and exact tile counts, 4 - 4.44 = -0.44 in the example,
        // used to shift the start.
        _correction = Mathf.Max(0, Round((size - prefSize) / TileSize)) - (size - prefSize) / TileSize;
        // When no spare width is given and preferred widths would shrink, the scale stays 1 so
        // children keep their preferred width.
        if (_flexSize <= 0 && _prefKoef < 1)
            _prefKoef = 1;
    }

    /// <summary>
    /// Callers here always pass false for childForceExpand.
    /// </summary>
    void GetChildSizes(RectTransform child, int axis, bool controlSize, bool childForceExpand,
                        out float min, out float preferred, out float flexible)
    {
        if (!controlSize)
        {
            min = child.sizeDelta[axis];
            preferred = min;
            flexible = 0;
        }
        else
        {
            min = LayoutUtility.GetMinSize(child, axis);
            preferred = LayoutUtility.GetPreferredSize(child, axis);
            // A NaN preferred size counts as 0.
            if (float.IsNaN(preferred)) preferred = 0;
            flexible = LayoutUtility.GetFlexibleSize(child, axis);
        }

        if (childForceExpand)
            flexible = Mathf.Max(flexible, 1);
    }

    /// <summary>
    /// With an ignoreLayout LayoutElement on this object, a size change only marks the layout
    /// dirty; otherwise the base handling runs.
    /// </summary>
    protected override void OnRectTransformDimensionsChange()
    {
        LayoutElement element = GetComponent<LayoutElement>();
        if (element == null || !element.ignoreLayout)
        {
            base.OnRectTransformDimensionsChange();
        }
        else
        {
            SetDirty();
        }
    }
}
