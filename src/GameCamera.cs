using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Interfaces;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Top-down camera over the farm: turns pointer presses into taps and long presses on the map
/// objects registered with it, keeps the zoom within its limits and holds the input restrictions.
/// </summary>
public class GameCamera : MonoBehaviour
{
    public delegate void ClickTransferHandler(ref Transform _target, bool _isLongPress);

    [Flags]
    public enum Restrictions
    {
        None = 0,
        /// <summary>
        /// Interface shortcuts that lead away from the current screen are hidden.
        /// </summary>
        UI = 1,
        /// <summary>
        /// Dragging on the farm, taps included, is off.
        /// </summary>
        Drag = 2
    }

    public enum ZoomLevel
    {
        /// <summary>
        /// The farthest zoom allowed.
        /// </summary>
        Far,
        /// <summary>
        /// The zoom for looking into a building.
        /// </summary>
        Close
    }

    private class RestrictionSet
    {
        public object Owner;
        public Restrictions Flags;
        public List<EntityBase> Targets;
        public GameObject[] UITargets;
    }

    private const float TapTime = 0.5f;
    private const float TapDistance = 20f;
    private const float DefaultZoom = 10f;

    public static GameCamera Instance;

    /// <summary>
    /// Raised on every tap or long press, before it goes to a map object.
    /// </summary>
    public static event Action PreClick;

    /// <summary>
    /// Lets a handler hand a tap on one map object over to another one.
    /// </summary>
    public static event ClickTransferHandler ClickTransfer;

    private static readonly List<IMapObject> mapObjects = new List<IMapObject>();
    private static readonly List<RestrictionSet> restrictionSets = new List<RestrictionSet>();

    [Tooltip("Текущий зум: высота экрана в единицах мира")]
    [SerializeField] private float zoom = DefaultZoom;
    [SerializeField] private float zoomMin = 5f;
    [SerializeField] private float zoomMax = 20f;
    [SerializeField] private float zoomClose = 7f;
    [SerializeField] private float zoomSpeed = 8f;

    private float zoomTarget;
    private bool isPressed;
    private bool isMoved;
    private bool isLongPressed;
    private Vector2 pressPoint;
    private float pressTime;

    public int TargetFPS
    {
        get { return Application.targetFrameRate; }
        set { Application.targetFrameRate = value; }
    }

    private void Awake()
    {
        Instance = this;
        zoomTarget = zoom;
    }

    private void Update()
    {
        if (zoom != zoomTarget)
        {
            zoom = Mathf.Lerp(zoom, zoomTarget, Mathf.Clamp01(Time.deltaTime * zoomSpeed));
            if (Mathf.Abs(zoom - zoomTarget) < 0.01f)
                zoom = zoomTarget;
        }
        UpdatePointer();
    }

    /// <summary>
    /// A press released within TapTime and TapDistance is a tap; held still for TapTime it is a
    /// long press, fired once. A press over the interface reaches no map object.
    /// </summary>
    private void UpdatePointer()
    {
        Vector2 point = Input.mousePosition;
        if (Input.GetMouseButtonDown(0))
        {
            isPressed = !EventSystem.current.IsPointerOverGameObject();
            isMoved = false;
            isLongPressed = false;
            pressPoint = point;
            pressTime = 0f;
        }
        else if (isPressed)
        {
            pressTime += Time.deltaTime;
        }
        if (!isPressed)
            return;

        if ((point - pressPoint).magnitude >= TapDistance)
            isMoved = true;

        if (Input.GetMouseButtonUp(0))
        {
            isPressed = false;
            if (!isMoved && !isLongPressed)
                Click(pressPoint, pressTime >= TapTime);
        }
        else if (!isMoved && !isLongPressed && pressTime >= TapTime)
        {
            isLongPressed = true;
            Click(pressPoint, true);
        }
    }

    private static void Click(Vector2 _point, bool _isLongPress)
    {
        PreClick.Execute();
        if ((GetRestrictions() & Restrictions.Drag) != 0)
            return;

        var hit = FindMapObject(PointScreen2World(_point), true);
        if (hit == null)
            return;
        Transform target = hit.transform;
        if (ClickTransfer != null)
            ClickTransfer(ref target, _isLongPress);
        if (target == null || !IsTapAllowed(target))
            return;

        var final = target == hit.transform ? hit : mapObjects.Find(_m => _m.transform == target);
        if (final == null)
            return;
        var chargeable = final as IClickChargeable;
        if (_isLongPress && chargeable != null)
            chargeable.OnLongPress();
        else
            final.OnTap();
    }

    public static void Register(IMapObject _mapObject)
    {
        if (!mapObjects.Contains(_mapObject))
            mapObjects.Add(_mapObject);
    }

    public static void Unregister(IMapObject _mapObject)
    {
        mapObjects.Remove(_mapObject);
    }

    /// <summary>
    /// The view of the map object under the pointer, or null.
    /// </summary>
    public static GameObject ObjectUnderPointer()
    {
        var mapObject = FindMapObject(PointScreen2World(Input.mousePosition), false);
        return mapObject != null ? mapObject.transform.gameObject : null;
    }

    /// <summary>
    /// The registered object whose ground rectangle (position ± Size/2 on x and z) holds the point,
    /// the one with the nearest centre first.
    /// </summary>
    private static IMapObject FindMapObject(Vector3 _world, bool _clickableOnly)
    {
        IMapObject best = null;
        float bestDistance = float.MaxValue;
        foreach (var mapObject in mapObjects)
        {
            if (_clickableOnly && !mapObject.IsClickable)
                continue;
            Vector3 position = mapObject.transform.position;
            Vector3 size = mapObject.Size;
            float dx = Mathf.Abs(_world.x - position.x);
            float dz = Mathf.Abs(_world.z - position.z);
            if (dx > size.x * 0.5f || dz > size.z * 0.5f)
                continue;
            float distance = dx * dx + dz * dz;
            if (distance < bestDistance)
            {
                best = mapObject;
                bestDistance = distance;
            }
        }
        return best;
    }

    /// <summary>
    /// Pushes the owner's restriction set, replacing an earlier one of the same owner. A set with
    /// targets or interface targets lets map taps through only to its target entities.
    /// </summary>
    public static void Allow(object _owner, Restrictions _restrictions, List<EntityBase> _targets, params GameObject[] _uiTargets)
    {
        Disallow(_owner);
        restrictionSets.Add(new RestrictionSet { Owner = _owner, Flags = _restrictions, Targets = _targets, UITargets = _uiTargets ?? new GameObject[0] });
    }

    public static void Disallow(object _owner)
    {
        restrictionSets.RemoveAll(_s => ReferenceEquals(_s.Owner, _owner));
    }

    public static Restrictions GetRestrictions()
    {
        var result = Restrictions.None;
        foreach (var set in restrictionSets)
            result |= set.Flags;
        return result;
    }

    private static bool IsTapAllowed(Transform _target)
    {
        var view = _target.GetComponent<EntityView>();
        var entity = view != null ? view.Entity : null;
        foreach (var set in restrictionSets)
        {
            bool isLimited = (set.Targets != null && set.Targets.Count > 0) || set.UITargets.Length > 0;
            if (isLimited && (entity == null || set.Targets == null || !set.Targets.Contains(entity)))
                return false;
        }
        return true;
    }

    /// <summary>
    /// The ground point (y = 0) seen at the screen point: the camera's x/z plus the offset from the
    /// screen centre times zoom / Screen.height.
    /// </summary>
    public static Vector3 PointScreen2World(Vector2 _screenPoint)
    {
        Vector3 center;
        float scale;
        GetView(out center, out scale);
        return new Vector3(center.x + (_screenPoint.x - Screen.width * 0.5f) * scale, 0f,
            center.z + (_screenPoint.y - Screen.height * 0.5f) * scale);
    }

    private static void GetView(out Vector3 _center, out float _scale)
    {
        _center = Instance.transform.position;
        _scale = Instance.zoom / Screen.height;
    }

    public void SetZoomMinMax(float _min, float _max)
    {
        zoomMin = _min;
        zoomMax = _max;
        zoom = Mathf.Clamp(zoom, zoomMin, zoomMax);
        zoomTarget = Mathf.Clamp(zoomTarget, zoomMin, zoomMax);
    }

    /// <summary>
    /// Zooms to the level (Far is the largest zoom allowed), at once or over the next frames.
    /// </summary>
    public void Zoom(ZoomLevel _level, bool _instant)
    {
        zoomTarget = Mathf.Clamp(_level == ZoomLevel.Far ? zoomMax : zoomClose, zoomMin, zoomMax);
        if (_instant)
            zoom = zoomTarget;
    }

    public void SetZoomValue(ZoomLevel _level, float _value)
    {
        if (_level == ZoomLevel.Far)
            zoomMax = _value;
        else
            zoomClose = _value;
    }
}
