/*
 * An item slot that can be dragged around the canvas and can stand for a craft recipe. When a drag
 * starts, the click target is reparented under DragParent and follows the pointer. Static events
 * report the entry id at start and at end, and on drop the target returns to its slot. The recipe
 * Init chooses the product or a component to show, grays the slot below the recipe level and can
 * keep an owned-count label refreshed on every drag move. The basket and recipe overloads pass
 * through the Init override, which clears recipe state and resets the drag position first.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class DragItemPrefab : ItemPrefab,
    IBeginDragHandler,
    IDragHandler,
    IEndDragHandler
{
    public delegate void DragStarDelegate(int _itemID);
    public delegate void DragEndDelegate(int _itemID, bool _isCanceled);

    public static event DragStarDelegate OnDragStart;
    public static event DragEndDelegate OnDragEnd;
    /// <summary>
    /// Raised by CallDragEnd after OnDragEnd, so its handlers run once every OnDragEnd handler has
    /// finished.
    /// </summary>
    public static event DragEndDelegate OnAfterDragEnd;

    [SerializeField]
    [Tooltip("Фоновое изображение иконки")]
    [FormerlySerializedAs("bg")]
    protected GameObject BG;
    [SerializeField]
    [Tooltip("Объект, внутри которого будет производиться перетаскивание")]
    [FormerlySerializedAs("dragParent")]
    protected Transform DragParent;
    [SerializeField]
    [Tooltip("текст требуемого уровня")]
    [FormerlySerializedAs("needLevelText")]
    protected Text NeedLevelText;
    [SerializeField]
    [Tooltip("звезда требуемого уровня")]
    protected GameObject NeedLevelStar;
    [SerializeField]
    [Tooltip("Анимация для перетаскивания")]
    [FormerlySerializedAs("sowItemAnim")]
    protected Animator DragAnim;
    [SerializeField]
    [Tooltip("Анимация для открытия окна")]
    protected Animator ItemAnim;

    public bool Draggable = true;
    public Mimenia.SDK.ItemCraftData Recipe { get; protected set; }
    public Item RecipeItemShown { get; protected set; }

    protected EntityCategory OwnerCategory;

    /// <summary>
    /// Read from GUIManager.Canvas in Awake; OnDrag converts pointer positions through its
    /// transform and world camera.
    /// </summary>
    protected Canvas myCanvas;
    /// <summary>
    /// The click target's parent as found in Awake; ResetPosition always returns the target here.
    /// </summary>
    protected Transform DefeaultParent;

    public bool IsDragging { get; protected set; }

    /// <summary>
    /// Set only by the recipe Init when a count label is wanted and cleared by the Init override;
    /// OnDrag runs it on each move so the owned count stays current during a drag.
    /// </summary>
    private System.Action ActionOnDrag;

    public void ShowBG(bool _isVisible)
    {
        if (BG != null)
            BG.SetActive(_isVisible);
    }

    protected override void Awake()
    {
        base.Awake();

        myCanvas = GUIManager.Canvas;

        // Repeats the base Awake fallback so ClickTarget is known before its parent is read.
        if (ClickTarget == null)
            ClickTarget = Image.transform;
        
        DefeaultParent = ClickTarget.parent;

        if (DragParent == null)
            DragParent = DefeaultParent;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        StartCoroutine(AnimDelay());
    }

    /// <summary>
    /// Freezes both animators and waits one frame. It then waits a delay that grows with the slot's
    /// index before resuming them, so slots in a list start their animations one after another.
    /// </summary>
    private System.Collections.IEnumerator AnimDelay()
    {
        if (DragAnim != null)
            DragAnim.speed = 0;

        if (ItemAnim != null)
            ItemAnim.speed = 0;

        yield return null;

        // delay = 0.12·i − 0.01·i²: index 0 waits 0s, index 1 waits 0.11s, index 3 waits 0.27s,
        // the largest wait is 0.36s at index 6, and it falls back to 0 at index 12.
        var delay = (0.12f * index) - (0.02f * index * index / 2f);

        yield return new WaitForSeconds(delay);

        if (DragAnim != null)
            DragAnim.speed = 1;

        if (ItemAnim != null)
            ItemAnim.speed = 1;
    }

    protected static void CallDragStart(int _itemID)
    {
        if (OnDragStart != null)
            OnDragStart(_itemID);
    }

    /// <summary>
    /// All OnDragEnd handlers run before any OnAfterDragEnd handler.
    /// </summary>
    protected static void CallDragEnd(int _itemID, bool _isCanceled)
    {
        if (OnDragEnd != null)
            OnDragEnd(_itemID, _isCanceled);

        if (OnAfterDragEnd != null)
            OnAfterDragEnd(_itemID, _isCanceled);
    }

    /// <summary>
    /// Undoes OnBeginDrag: the target goes back under its original parent at sibling index 1 and
    /// the local origin, the background is shown, IsDragging is cleared, and both animators cut to
    /// their Stop state.
    /// </summary>
    protected void ResetPosition()
    {
        ClickTarget.SetParent(DefeaultParent);
        ClickTarget.SetSiblingIndex(1);
        ClickTarget.localPosition = Vector2.zero;

        IsDragging = false;
        ShowBG(true);

        if (DragAnim != null)
            DragAnim.CrossFade("Stop", 0);

        if (ItemAnim != null)
            ItemAnim.CrossFade("Stop", 0);
    }

    #region EventSystem

    public virtual void OnBeginDrag(PointerEventData eventData)
    {
        // Inactive or non-draggable slots ignore all three drag callbacks, so no drag events are
        // raised for them.
        if (!Active || !Draggable)
            return;

        HideHint();

        // Cancels the press scale-up started in OnPointerDown before the icon leaves its slot.
        PlayReverse();

        IsDragging = true;

        // Passing true keeps the icon at its screen position across the parent change;
        // SetAsLastSibling draws it above its new siblings.
        ClickTarget.SetParent(DragParent, true);
        ClickTarget.SetAsLastSibling();

        CallDragStart(EntryID);

        if (DragAnim != null)
            DragAnim.CrossFade("Play", 0);
    }

    public virtual void OnDrag(PointerEventData eventData)
    {
        if (!Active || !Draggable)
            return;

        Vector2 movePos;

        // Uses Input.mousePosition rather than eventData, converting it to canvas-local space and
        // back to world space through the canvas camera.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            myCanvas.transform as RectTransform,
            Input.mousePosition,
            myCanvas.worldCamera,
            out movePos);

        ClickTarget.position = myCanvas.transform.TransformPoint(movePos);

        ActionOnDrag.Execute();
    }

    public virtual void OnEndDrag(PointerEventData eventData)
    {
        if (!Active || !Draggable)
            return;

        // The target is back in its slot before the end events fire, so their handlers see the
        // reset state.
        ResetPosition();

        PlayReverse(true);

        // A drop is canceled when there is no event data or the pointer ends under 64 units from
        // where it was pressed: 40 units away counts as canceled, 100 does not.
        bool isCanceled = eventData == null || (eventData.position - eventData.pressPosition).magnitude < 64;

        CallDragEnd(EntryID, isCanceled);
    }
    #endregion

    public override void Init(DatabaseEntry _entry, Color _color, string _text, bool _isActive = true)
    {
        ActionOnDrag = null;

        Recipe = null;
        RecipeItemShown = null;

        if (NeedLevelText != null)
        {
            NeedLevelText.gameObject.SetActive(false);
            NeedLevelStar.SetActive(false);
            NeedLevelText.text = string.Empty;
        }

        // ResetPosition also clears IsDragging, so a reinitialized slot never starts out as
        // dragged.
        ResetPosition();

        OwnerCategory = EntityCategory.None;
        base.Init(_entry, _color, _text, _isActive);
    }

    public void Init(Sprite _basket, EntityCategory _ownerCategory, bool _isActive)
    {
        Init(null, Color.white, null, _isActive);

        OwnerCategory = _ownerCategory;

        SetImage(_basket);
    }

    public void Init(Mimenia.SDK.ItemCraftData _recipe, 
        EntityCategory _ownerCategory, 
        bool _showItemCount = false, 
        int _componentIndex = -1)
    {
        if (_recipe == null)
        {
            Init(null, null, true);
            return;
        }

        // The recipe is usable only at or above its level; below it the slot becomes inactive and
        // grayscale and shows the required level.
        var isValid = Mimenia.SDK.Player.Current.level >= _recipe.Level;

        // "?" only makes the base Init show the count panel; the ActionOnDrag call at the end
        // replaces it with the owned amount.
        var text = (_showItemCount && isValid) ? "?" : null;
        Init(_recipe.Item.Data, Color.white, text, isValid);

        OwnerCategory = _ownerCategory;
        Recipe = _recipe;

        // A negative index, or a recipe with no components, shows the product. Otherwise it shows
        // the component at that index, or the product when there is none at it.
        RecipeItemShown = _componentIndex < 0 || Recipe.Components.Count == 0
            ? Recipe.Item
            : Recipe.Components.Get(_componentIndex, Recipe.Item);

        SetImage(RecipeItemShown.Data.icon);

        if (NeedLevelText != null)
        {
            // The level text stays visible when it is the same object as CountText, so the count
            // shown in it is not hidden.
            NeedLevelText.gameObject.SetActive(!isValid || NeedLevelText == CountText);
            NeedLevelStar.gameObject.SetActive(!isValid);
            if (!isValid)
                NeedLevelText.text = _recipe.Level.ToString();
        }

        if (text != null)
        {
            ActionOnDrag = () =>
            {
                string _count;
                Color _color;
                GetItemCount(out _count, out _color);
                CountText.text = _count;
                ExtendedChangeColor(_color, CountText);
            };
            ActionOnDrag.Execute();
        }
    }

    /// <summary>
    /// Writes the owned amount of RecipeItemShown. For a farm owner holding none, when
    /// EntityFarm.IsAllSpent is true, it writes "1" in WarningColor instead. When a component is
    /// shown, the text is white if the holdings cover the component count and BadColor otherwise.
    /// </summary>
    void GetItemCount(out string _text, out Color _color)
    {
        _color = Color.white;

        var amount = Mimenia.SDK.Player.Current.Items.ItemCount(RecipeItemShown.id);

        if (OwnerCategory == EntityCategory.Farm && amount == 0 && EntityFarm.IsAllSpent(RecipeItemShown.id))
        {
            _color = WarningColor;
            _text = "1";
            return;
        }

        // -1 marks the shown item as the slot's own entry (the product), whose count is not
        // checked; a component needing 3 with 2 owned shows "2" in BadColor.
        var recipeCount = RecipeItemShown.Data != Entry ? RecipeItemShown.Count : -1;

        if (recipeCount >= 0)
        {
            _text = amount.ToString();
            _color = amount >= recipeCount ? Color.white : BadColor;
        }
        else
        {
            _text = amount.ToString();
        }
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        // With an OnTapCustom handler the base tap handling applies; otherwise the hint opens on
        // press, not on release.
        if (onTapCustom != null)
        {
            base.OnPointerDown(eventData);
            return;
        }

        if (!Active)
            return;

        PlayForward();

        ShowHint();
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        if (onTapCustom != null)
        {
            base.OnPointerUp(eventData);
            return;
        }

        if (!Active)
            return;

        PlayReverse();
    }

    public override void ShowHint()
    {
        // A positive product count opens the hint with the whole recipe; otherwise only the
        // product item is passed.
        if (Recipe != null)
        {
            if (Recipe.Item.Count > 0)
            {
                GUIManager.Instance.GetWindow<UIItemHint>().Init(Recipe,
                    RectTransformUtility.WorldToScreenPoint(GUIManager.Camera, transform.position));
            }
            else
            {
                GUIManager.Instance.GetWindow<UIItemHint>().Init(Recipe.Item,
                    RectTransformUtility.WorldToScreenPoint(GUIManager.Camera, transform.position));
            }
        }
        else
        {
            base.ShowHint();
        }
    }

    public override void HideHint()
    {
        if (Recipe != null)
        {
            GUIManager.Instance.CloseWindow<UIItemHint>();
        }
        else
        {
            base.HideHint();
        }
    }
}
