// Stand-in for Unity's UnityEngine.EventSystems: handler interfaces, PointerEventData, UIBehaviour and a minimal pointer event system (engine replacement; Unity cannot run here).
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems;

public interface IEventSystemHandler
{
}

public interface IPointerDownHandler : IEventSystemHandler
{
    void OnPointerDown(PointerEventData eventData);
}

public interface IPointerUpHandler : IEventSystemHandler
{
    void OnPointerUp(PointerEventData eventData);
}

public interface IPointerClickHandler : IEventSystemHandler
{
    void OnPointerClick(PointerEventData eventData);
}

public interface IBeginDragHandler : IEventSystemHandler
{
    void OnBeginDrag(PointerEventData eventData);
}

public interface IDragHandler : IEventSystemHandler
{
    void OnDrag(PointerEventData eventData);
}

public interface IEndDragHandler : IEventSystemHandler
{
    void OnEndDrag(PointerEventData eventData);
}

public class PointerEventData
{
    public enum InputButton
    {
        Left = 0,
        Right = 1,
        Middle = 2
    }

    public Vector2 position { get; set; }
    public Vector2 pressPosition { get; set; }
    public Vector2 delta { get; set; }
    public bool dragging { get; set; }
    public GameObject pointerEnter { get; set; }
    public GameObject pointerPress { get; set; }
    public GameObject pointerDrag { get; set; }
    public InputButton button { get; set; }
}

public abstract class UIBehaviour : MonoBehaviour
{
    protected virtual void Awake()
    {
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void Start()
    {
    }

    protected virtual void OnDisable()
    {
    }

    protected virtual void OnDestroy()
    {
    }

    protected virtual void OnRectTransformDimensionsChange()
    {
    }

    public virtual bool IsActive() => isActiveAndEnabled;
}

/// <summary>
/// The pointer part of Unity's event system, driven by Host's pointer calls. The target of a
/// press is the topmost raycast Graphic under the point (later in depth-first hierarchy order is
/// on top); each event goes to the first object up the parent chain with a handler for it.
/// </summary>
internal static class EventDispatch
{
    const float DragThreshold = 10f;

    static PointerEventData current;
    static GameObject pressHit;
    static GameObject clickAtPress;

    internal static void Reset()
    {
        current = null;
        pressHit = null;
        clickAtPress = null;
    }

    internal static Rect ScreenRect(RectTransform rt)
    {
        var corners = new Vector3[4];
        rt.GetWorldCorners(corners);
        float x0 = corners[0].x, x1 = corners[0].x, y0 = corners[0].y, y1 = corners[0].y;
        foreach (var c in corners)
        {
            x0 = Math.Min(x0, c.x);
            x1 = Math.Max(x1, c.x);
            y0 = Math.Min(y0, c.y);
            y1 = Math.Max(y1, c.y);
        }
        return new Rect(x0, y0, x1 - x0, y1 - y0);
    }

    internal static GameObject Raycast(Vector2 point)
    {
        GameObject hit = null;
        foreach (var root in Engine.Roots.ToArray())
        {
            Visit(root.transform, point, ref hit);
        }
        return hit;
    }

    static void Visit(Transform t, Vector2 point, ref GameObject hit)
    {
        if (!t.gameObject.activeInHierarchy)
        {
            return;
        }
        foreach (var c in t.gameObject.m_Components)
        {
            if (c is Graphic g && g.raycastTarget && g.isActiveAndEnabled && t is RectTransform rt)
            {
                var r = ScreenRect(rt);
                if (point.x >= r.xMin && point.x <= r.xMax && point.y >= r.yMin && point.y <= r.yMax)
                {
                    hit = t.gameObject;
                    break;
                }
            }
        }
        foreach (var child in t.m_Children)
        {
            Visit(child, point, ref hit);
        }
    }

    static bool IsLive(Component c) => c is Behaviour b ? b.isActiveAndEnabled : !c.m_Destroyed && c.gameObject.activeInHierarchy;

    internal static GameObject GetHandler<T>(GameObject go) where T : class, IEventSystemHandler
    {
        for (var t = go == null ? null : go.transform; t != null; t = t.parent)
        {
            foreach (var c in t.gameObject.m_Components)
            {
                if (c is T && IsLive(c))
                {
                    return t.gameObject;
                }
            }
        }
        return null;
    }

    static void Execute<T>(GameObject target, Action<T> call) where T : class, IEventSystemHandler
    {
        if (target == null)
        {
            return;
        }
        foreach (var c in target.m_Components.ToArray())
        {
            if (c is T handler && IsLive(c))
            {
                try
                {
                    call(handler);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    internal static void Press(Vector2 point)
    {
        var hit = Raycast(point);
        current = new PointerEventData { position = point, pressPosition = point, pointerEnter = hit };
        pressHit = hit;
        clickAtPress = GetHandler<IPointerClickHandler>(hit);
        var down = GetHandler<IPointerDownHandler>(hit);
        current.pointerPress = down ?? clickAtPress;
        current.pointerDrag = GetHandler<IDragHandler>(hit);
        Execute<IPointerDownHandler>(down, h => h.OnPointerDown(current));
    }

    internal static void Move(Vector2 point)
    {
        if (current == null)
        {
            return;
        }
        var data = current;
        data.delta = point - data.position;
        data.position = point;
        data.pointerEnter = Raycast(point);
        if (!data.dragging && (point - data.pressPosition).magnitude > DragThreshold)
        {
            data.dragging = true;
            Execute<IBeginDragHandler>(GetHandler<IBeginDragHandler>(pressHit), h => h.OnBeginDrag(data));
        }
        if (data.dragging)
        {
            Execute<IDragHandler>(data.pointerDrag, h => h.OnDrag(data));
        }
    }

    internal static void Release(Vector2 point)
    {
        if (current == null)
        {
            return;
        }
        var data = current;
        data.delta = point - data.position;
        data.position = point;
        var hit = Raycast(point);
        data.pointerEnter = hit;
        Execute<IPointerUpHandler>(GetHandler<IPointerUpHandler>(pressHit), h => h.OnPointerUp(data));
        if (data.dragging)
        {
            Execute<IEndDragHandler>(GetHandler<IEndDragHandler>(pressHit), h => h.OnEndDrag(data));
        }
        else
        {
            var click = GetHandler<IPointerClickHandler>(hit);
            if (click != null && ReferenceEquals(click, clickAtPress))
            {
                Execute<IPointerClickHandler>(click, h => h.OnPointerClick(data));
            }
        }
        current = null;
        pressHit = null;
        clickAtPress = null;
    }
}
