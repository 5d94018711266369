// Stand-in for Unity's UnityEngine.EventSystems: handler interfaces, PointerEventData, UIBehaviour, EventSystem and the pointer event dispatch.
using System;
using System.Linq;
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

/// <summary>
/// Unlike Unity's PointerEventData, whose constructor takes an EventSystem, this one is built
/// without one and carries only these five fields.
/// </summary>
public class PointerEventData
{
    public Vector2 position { get; set; }
    public Vector2 pressPosition { get; set; }
    public bool dragging { get; set; }
    public GameObject pointerEnter { get; set; }
    public GameObject pointerPress { get; set; }
}

public abstract class UIBehaviour : MonoBehaviour
{
    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
    }

    protected virtual void OnRectTransformDimensionsChange()
    {
    }
}

public class EventSystem
{
    /// <summary>
    /// This is one fixed instance that always exists. In Unity, EventSystem is a component, and
    /// current is null until one is enabled in the scene.
    /// </summary>
    public static EventSystem current { get; } = new EventSystem();

    /// <summary>Whether a raycast Graphic lies under the current pointer.</summary>
    public bool IsPointerOverGameObject() => EventDispatch.Raycast(Input.mousePosition) != null;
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

    /// <summary>Whether point lies within the screen bounds of the rect's corners.</summary>
    static bool Contains(RectTransform rt, Vector2 point)
    {
        var corners = new Vector3[4];
        rt.GetWorldCorners(corners);
        return corners.Min(c => c.x) <= point.x && point.x <= corners.Max(c => c.x) && corners.Min(c => c.y) <= point.y && point.y <= corners.Max(c => c.y);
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
        // Unlike Unity, no Canvas or GraphicRaycaster is needed. Any active RectTransform with an
        // enabled raycast-target Graphic can be hit, and only hierarchy order decides which one is
        // on top.
        if (t is RectTransform rt && t.GetComponents<Graphic>().Any(g => g.raycastTarget && g.enabled) && Contains(rt, point))
        {
            hit = t.gameObject;
        }
        foreach (var child in t.m_Children)
        {
            Visit(child, point, ref hit);
        }
    }

    static T[] Handlers<T>(GameObject go) => go.GetComponents<T>().Where(h => h is Behaviour b && b.isActiveAndEnabled).ToArray();

    /// <summary>The first object from go up the parent chain with a live handler of T.</summary>
    static GameObject GetHandler<T>(GameObject go)
    {
        for (var t = go == null ? null : go.transform; t != null; t = t.parent)
        {
            if (Handlers<T>(t.gameObject).Length > 0)
            {
                return t.gameObject;
            }
        }
        return null;
    }

    static void Execute<T>(GameObject target, Action<T> call)
    {
        if (target == null)
        {
            return;
        }
        foreach (var handler in Handlers<T>(target))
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

    internal static void Press(Vector2 point)
    {
        var hit = Raycast(point);
        current = new PointerEventData { position = point, pressPosition = point, pointerEnter = hit };
        pressHit = hit;
        clickAtPress = GetHandler<IPointerClickHandler>(hit);
        var down = GetHandler<IPointerDownHandler>(hit);
        current.pointerPress = down ?? clickAtPress;
        Execute<IPointerDownHandler>(down, h => h.OnPointerDown(current));
    }

    /// <summary>The current pointer moved to point, or null when it is not pressed.</summary>
    static PointerEventData MoveTo(Vector2 point)
    {
        if (current != null)
        {
            current.position = point;
            current.pointerEnter = Raycast(point);
        }
        return current;
    }

    internal static void Move(Vector2 point)
    {
        var data = MoveTo(point);
        if (data == null)
        {
            return;
        }
        if (!data.dragging && (point - data.pressPosition).magnitude > DragThreshold)
        {
            data.dragging = true;
            Execute<IBeginDragHandler>(GetHandler<IBeginDragHandler>(pressHit), h => h.OnBeginDrag(data));
        }
        if (data.dragging)
        {
            Execute<IDragHandler>(GetHandler<IDragHandler>(pressHit), h => h.OnDrag(data));
        }
    }

    internal static void Release(Vector2 point)
    {
        var data = MoveTo(point);
        if (data == null)
        {
            return;
        }
        var hit = data.pointerEnter;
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
        Reset();
    }
}
