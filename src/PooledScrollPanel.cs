/*
 * Shows a long list of data items in a ScrollRect while creating only enough item views for the
 * visible range plus margins. Each data object gets an ItemLink; CheckVisibility turns the current
 * scroll bounds into an index range, returns views that leave it to the pool through Push, and
 * fills new slots through Show, either at once or one by one from the Shower coroutine when
 * ShowTimeout is not negative. Positions and content length come from one fixed element length
 * along ContentDirection, so all items are treated as the same size. After Clear or Set, the first
 * ForcedItems.Length slots are null placeholders shown by the ForcedItems objects instead of
 * pooled views.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The panel assigns Data before OnShow, reads it back after OnShow so a view may replace it, and
/// sets it to null after OnHide.
/// </summary>
public interface IPooledScrollPanelItem
{
    GameObject gameObject { get; }
    Transform transform { get; }
    object Data { get; set; }

    void OnShow();
    void OnHide();
}

public class PooledScrollPanel : MonoBehaviour
{
    /// <summary>
    /// Zero still queues items through Shower but waits only one frame between them; only negative
    /// values show items at once.
    /// </summary>
    [Tooltip("Паузы между показами элементов в секундах. Отрицательные значения - моментальный показ")]
    public float ShowTimeout = -1f;
    public GameObject ElementPrefab;

    /// <summary>
    /// When false, ElementPrefab is a scene object that Awake hides and puts in the pool as the
    /// first reusable view.
    /// </summary>
    [SerializeField, HideInInspector] bool IsAsset;
    public ScrollRect Scroller;
    public bool ReverseOrder;
    /// <summary>
    /// Margins counted in elements: x widens the visible range before its start, y after its end.
    /// </summary>
    public Vector2 ViewSizeOffsets = Vector2.zero;
    /// <summary>
    /// Awake takes the absolute value of each component; the larger component decides which axis
    /// ResizeContent sets.
    /// </summary>
    public Vector2 ContentDirection = Vector2.up;

    [Tooltip("Элементы, которые будут принудетельно отображены в начале списка")]
    public GameObject[] ForcedItems = new GameObject[0];

    private RectTransform contentRectTransform, viewTransform;

    #region Pooling
    /// <summary>
    /// One list slot: its data and the view showing it, null while the slot is off-screen or still
    /// queued.
    /// </summary>
    private class ItemLink
    {
        public object Data;
        public IPooledScrollPanelItem Visual;
    }
    private List<ItemLink> elements = new List<ItemLink>();
    private Stack<IPooledScrollPanelItem> prefabsPool = new Stack<IPooledScrollPanelItem>();
    /// <summary>
    /// Index range used by the last CheckVisibility; -1 makes the next check treat the whole range
    /// as new.
    /// </summary>
    private int top = -1, bottom = -1;

    private float elementHeight, contentHeight;
    private float viewHeight { get { return Vector2.Dot(ContentDirection, viewTransform.rect.size); } }
    /// <summary>
    /// Visible window in content units along ContentDirection: x is its start and y its end.
    /// </summary>
    private Vector2 bounds;

    private WaitForSeconds timeoutRoutine;
    /// <summary>
    /// Indexes waiting for Shower, in the order they became visible.
    /// </summary>
    private List<int> showElements = new List<int>();
    /// <summary>
    /// Scrollable distance: content length minus view length.
    /// </summary>
    private float contentHeightKoef { get { return contentHeight - viewHeight; } }

    public event Action<IPooledScrollPanelItem> OnItemShow;
    public event Action<IPooledScrollPanelItem> OnItemHide;

    private void Awake()
    {
        ContentDirection = new Vector2(Mathf.Abs(ContentDirection.x), Mathf.Abs(ContentDirection.y));
        contentRectTransform = Scroller.content;
        viewTransform = ((Scroller.viewport == null) ? Scroller.transform : Scroller.viewport.transform) as RectTransform;
        var pref = ElementPrefab.transform as RectTransform;
        // Length of one element along the scroll axis, e.g. a 100x40 prefab with ContentDirection
        // (0,1) gives 40.
        elementHeight = Vector2.Dot(ContentDirection, pref.rect.size);
        // Pivot component along the axis, used by PositionOf to place items.
        offset = Vector2.Dot(ContentDirection, pref.pivot);
        timeoutRoutine = ShowTimeout > 0 ? new WaitForSeconds(ShowTimeout) : null;
        // Starts with the window covering the first view length of content.
        bounds = new Vector3(0, viewHeight);
        if (!IsAsset)
        {
            ElementPrefab.gameObject.SetActive(false);
            prefabsPool.Push(ElementPrefab.GetComponent<IPooledScrollPanelItem>());
        }
    }

    private void OnEnable()
    {
        Scroller.onValueChanged.AddListener(OnViewMove);
        // Items still queued when the panel was disabled are shown on.
        if (showElements.Count > 0)
            showingCoroutine = StartCoroutine(Shower());
    }

    private void OnDisable()
    {
        // Stopping the routine and clearing the handle leaves one Shower at a time: OnEnable or
        // CheckVisibility starts a fresh one later.
        if (showingCoroutine != null)
            StopCoroutine(showingCoroutine);
        showingCoroutine = null;
        Scroller.onValueChanged.RemoveListener(OnViewMove);
    }

    void OnViewMove(Vector2 _newPos)
    {
        if (contentHeight > viewHeight)
        {
            // The normalized scroll value is 1 at the start, so it is inverted: with content 1000,
            // view 200 and normalized 0.75, pos is 0.25 * 800 = 200 and the window becomes
            // 200..400.
            var pos = (1 - Vector2.Dot(_newPos, ContentDirection)) * contentHeightKoef;
            bounds = new Vector3(pos, pos + viewHeight);
        }
        else
        {
            // When everything fits, the window is the view padded by the margins; CheckVisibility
            // clamps the result to valid indexes.
            bounds = new Vector3(-ViewSizeOffsets.x * elementHeight, viewHeight + ViewSizeOffsets.y * elementHeight);
        }
        CheckVisibility();
    }

    void AddNoCheck(object _data)
    {
        elements.Add(new ItemLink { Data = _data });
        ResizeContent();
    }

    void ResizeContent()
    {
        contentHeight = elements.Count * elementHeight;
        if (ContentDirection.y > ContentDirection.x)
            contentRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, contentHeight);
        else
            contentRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, contentHeight);
    }

    public void Add(object _data)
    {
        AddNoCheck(_data);
        CheckVisibility();
    }

    public void Remove(object _data)
    {
        // Matches by reference, removes only the last matching entry, and does nothing when
        // nothing matches.
        for (int i = elements.Count - 1; i >= 0; i--)
        {
            if (elements[i].Data == _data)
            {
                // The view is pooled while the index is still valid; queued indexes after it then
                // drop by one so they still point at the same data.
                Push(i);
                for (int j = showElements.Count - 1; j >= 0; j--)
                {
                    if (showElements[j] > i) showElements[j]--;
                }
                elements.RemoveAt(i);
                ResizeContent();
                // Shown items after the removed one move up into its place.
                for (int j = i; j < elements.Count; j++)
                {
                    if (elements[j].Visual != null)
                        elements[j].Visual.transform.localPosition = PositionOf(j);
                }
                // Indexes now refer to different items, so resetting the range makes
                // CheckVisibility rebuild it completely.
                top = -1;
                bottom = -1;
                CheckVisibility();
                break;
            }
        }
    }

    public void Set<T>(IList<T> _data, bool _resetScroll = true) where T : class
    {
        // Clear adds the forced placeholders first, so the new data starts after them; ScrollTo(0)
        // also runs CheckVisibility.
        Clear();
        for (int i = 0; i < _data.Count; i++)
        {
            AddNoCheck(_data[i]);
        }
        if (_resetScroll)
        {
            ScrollTo(0);
        }
        else
        {
            CheckVisibility();
        }
    }

    public void ScrollTo<T>(Func<T, bool> _match) where T : class
    {
        for (int i = 0; i < elements.Count; i++)
        {
            if (_match(elements[i].Data as T))
            {
                ScrollTo(i);
                return;
            }
        }
    }

    public void ScrollTo<T>(T _element) where T : class
    {
        for (int i = 0; i < elements.Count; i++)
        {
            if (elements[i].Data == _element)
            {
                ScrollTo(i);
                return;
            }
        }
    }

    public void ScrollTo(int _index)
    {
        // Moves the content so the target index sits at the start: with elementHeight 40 and index
        // 5 the content moves 200 along ContentDirection; with ReverseOrder the distance counts
        // from the end. The normalized value is then rebuilt and passed to OnViewMove so the
        // window matches without waiting for the scroll event.
        contentRectTransform.localPosition = ContentDirection * elementHeight * (ReverseOrder ? elements.Count - _index : _index);
        OnViewMove(new Vector2(0, 1 - Vector2.Dot(ContentDirection, contentRectTransform.localPosition) / contentHeightKoef));
        // Stops inertia so the ScrollRect does not carry the content away from the target.
        Scroller.velocity = Vector2.zero;
        CheckVisibility();
    }

    /// <summary>
    /// Returns the view of the first matching data whose view exists; with _forced the list scrolls
    /// to it and an off-screen item is shown at once, otherwise an off-screen match is passed over.
    /// </summary>
    public IPooledScrollPanelItem Find(Func<object, bool> _match, bool _forced = false)
    {
        for (int i = 0; i < elements.Count; i++)
        {
            var item = elements[i];
            if (_match(item.Data))
            {
                if (item.Visual != null)
                {
                    if (_forced)
                    {
                        ScrollTo(i);
                    }
                    return item.Visual;
                }
                else
                {
                    if (_forced)
                    {
                        ScrollTo(i);
                        Show(i);
                        return item.Visual;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Every view returns to the pool before the list empties, then one null placeholder per
    /// ForcedItems entry is added so forced items keep the first indexes.
    /// </summary>
    public void Clear()
    {
        showElements.Clear();
        for (int i = elements.Count - 1; i >= 0; i--)
        {
            Push(i);
        }
        elements.Clear();
        ResizeContent();
        top = -1;
        bottom = -1;
        for (int i = 0; i < ForcedItems.Length; i++)
        {
            AddNoCheck(null);
        }
    }

    void CheckVisibility()
    {
        // Converts the window to indexes and widens it by the margins: elementHeight 40, window
        // 200..400 and margins (1,1) give 200/40 - 1 = 4 to 400/40 + 1 = 11, clamped to the list.
        int topB = Mathf.Clamp(Mathf.FloorToInt(bounds.x / elementHeight - ViewSizeOffsets.x), 0, elements.Count - 1),
            bottomB = Mathf.Clamp(Mathf.FloorToInt(bounds.y / elementHeight + ViewSizeOffsets.y), 0, elements.Count - 1);

        // Mirrors the range for reverse order: with 20 elements, 4..11 becomes 8..15.
        if (ReverseOrder)
        {
            int temp = topB - bottomB;
            bottomB = elements.Count - 1 - topB;
            topB = bottomB + temp;
        }

        if (topB == top && bottomB == bottom)
            return;
        // Only slots that left the range at either end are pushed; Push ignores -1 and other
        // out-of-range indexes, which covers the first call.
        for (int i = top; i < topB; i++)
        {
            Push(i);
        }
        for (int i = bottom; i > bottomB; i--)
        {
            Push(i);
        }

        // Skipped on an empty list, where there is no index to fill.
        if (elements.Count > 0)
        {
            for (int i = topB; i <= bottomB; i++)
            {
                var item = elements[i];
                if (item.Visual == null)
                {
                    if (ShowTimeout >= 0)
                    {
                        // An index already queued is not added twice, and a new Shower starts only
                        // when none is running.
                        if (showElements.Contains(i)) continue;
                        showElements.Add(i);
                        if (showingCoroutine == null)
                        {
                            showingCoroutine = StartCoroutine(Shower());
                        }
                    }
                    else
                    {
                        Show(i);
                    }
                }
            }
        }
        top = topB;
        bottom = bottomB;
    }

    Coroutine showingCoroutine;
    IEnumerator Shower()
    {
        while (showElements.Count > 0)
        {
            // timeoutRoutine is null for a zero timeout, which waits one frame.
            yield return timeoutRoutine;
            // Set, Clear or Remove may have emptied the queue during the wait.
            if (showElements.Count == 0) break;
            Show(showElements[0]);
            showElements.RemoveAt(0);
        }
        showingCoroutine = null;
    }

    float offset;
    void Show(int _index)
    {
        if (_index < ForcedItems.Length)
        {
            ForcedItems[_index].gameObject.SetActive(true);
            return;
        }
        var item = elements[_index];
        if (item.Visual != null)
        {
            return;
        }

        var visual = Pop();

        item.Visual = visual;
        visual.Data = item.Data;
        visual.transform.localPosition = PositionOf(_index);
        visual.OnShow();
        if (OnItemShow != null)
        {
            OnItemShow(visual);
        }

        // Read back after OnShow and the OnItemShow handlers, so a view may replace the stored
        // data object.
        item.Data = visual.Data;
    }

    Vector2 PositionOf(int _index)
    {
        // Items step backwards from the content origin: with elementHeight 40, pivot offset 0.5
        // and ContentDirection (0,1), index 0 sits at y = -20 and index 2 at y = -100;
        // ReverseOrder flips the sign.
        return ContentDirection * (ReverseOrder ? -1 : 1) * (-_index + offset - 1) * elementHeight;
    }

    IPooledScrollPanelItem Pop()
    {
        IPooledScrollPanelItem visual;
        if (prefabsPool.Count == 0)
        {
            // The pool is empty, so a new copy is made under the content; Push returns views to
            // the pool instead of destroying them.
            var go = Instantiate(ElementPrefab.gameObject) as GameObject;
            go.transform.SetParent(contentRectTransform, false);
            visual = go.GetComponent<IPooledScrollPanelItem>();
        }
        else
        {
            visual = prefabsPool.Pop();
        }
        visual.gameObject.SetActive(true);
        return visual;
    }

    void Push(int _index)
    {
        // The unsigned cast rejects negative indexes and indexes past the end in one comparison.
        if ((uint)_index >= elements.Count) return;
        // Also drops a pending show for this index and hides the forced item when the index
        // belongs to one.
        showElements.Remove(_index);
        if (_index < ForcedItems.Length)
        {
            ForcedItems[_index].SetActive(false);
        }
        var item = elements[_index];
        var visual = item.Visual;
        if (visual == null) return;
        // The view re-enters the pool before OnHide and OnItemHide run, then loses its data and is
        // deactivated.
        prefabsPool.Push(visual);
        visual.OnHide();
        if (OnItemHide != null)
        {
            OnItemHide(visual);
        }

        visual.Data = null;
        visual.gameObject.SetActive(false);
        item.Visual = null;
    }
    #endregion
}

/// <summary>
/// Base view with empty hooks; the explicit interface members expose the component's own gameObject
/// and transform.
/// </summary>
public class PooledScrollPanelItem : MonoBehaviour, IPooledScrollPanelItem
{
    GameObject IPooledScrollPanelItem.gameObject { get { return gameObject; } }
    Transform IPooledScrollPanelItem.transform { get { return transform; } }

    public virtual object Data { get; set; }

    public virtual void OnShow() { }

    public virtual void OnHide() { }
}
