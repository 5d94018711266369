/*
 * A UI slot for an item or database entry, with an icon, an optional count label and a scale tween
 * played on press. The virtual Init(DatabaseEntry, Color, string, bool) is the core that every
 * entry-based Init overload ends in, and subclasses override it to reset their own state. A tap is
 * recognized between OnPointerDown and OnPointerUp; it calls the OnTapCustom handler if one is set
 * and opens the item hint otherwise. The Active flag switches the icon between its original
 * material and a grayscale one.
 */
using Mimenia.SDK.GUI;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

public delegate void OnTapCustomDelegate(ItemPrefab _itemPrefab);

public class ItemPrefab : GUIItem, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField]
    [Tooltip("Текст с количеством предметов")]
    [FormerlySerializedAs("countText")]
    protected Text CountText;
    [SerializeField]
    [Tooltip("Иконка предмета")]
    [FormerlySerializedAs("image")]
    protected Image Image;
    [SerializeField]
    [Tooltip("Объект, который будет визуально реагировать на клик. Можно оставить null чтобы клик не было видно")]
    [FormerlySerializedAs("clickTarget")]
    protected Transform ClickTarget;
    [SerializeField]
    [Tooltip("Панель с текстом количества предметов. Если не указана - панелью считается сам объект с текстом")]
    [FormerlySerializedAs("countPanel")]
    protected GameObject CountPanel;
    [SerializeField]
    [Tooltip("Показывать подсказку по предмету")]
    protected bool showHint = false;

    protected Action<ItemPrefab> onTapCustom;
    /// <summary>
    /// While any handler is attached, a completed tap invokes it instead of ShowHint.
    /// </summary>
    public event Action<ItemPrefab> OnTapCustom { add { onTapCustom += value; } remove { if (onTapCustom != null) onTapCustom -= value; } }

    public DatabaseEntry Entry { get; protected set; }
    public int EntryID
    {
        // -1 when there is no entry, so drag events report -1 for an empty slot.
        get { return Entry != null ? Entry.id : -1; }
    }

    private bool _active = true;
    public bool Active
    {
        get { return _active; }
        // Only a real change reapplies the material; the initial true matches the SetActive(true)
        // in Awake.
        set
        {
            if (_active == value)
                return;

            SetActive(value);
            _active = value;
        }
    }

    public int CountTextSize
    {
        get { return CountText.fontSize; }
        set { if (CountText.fontSize != value) CountText.fontSize = value; }
    }

    /// <summary>
    /// Cached from the icon in Awake so the grayscale material can be undone; HideInInspector keeps
    /// it serialized but out of the editor.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private Material defaultMaterial;

    private TweenScale _iconScaleTweener;
    /// <summary>
    /// Created lazily: null without a ClickTarget, otherwise an existing TweenScale on it, or a new
    /// one scaling from 1 to 1.2 over 0.15 seconds, played once per call.
    /// </summary>
    public TweenScale iconScaleTweener
    {
        get
        {
            if (_iconScaleTweener != null || ClickTarget == null)
                return _iconScaleTweener;

            _iconScaleTweener = ClickTarget.GetComponent<TweenScale>();
            if (_iconScaleTweener != null)
                return _iconScaleTweener;

            _iconScaleTweener = ClickTarget.gameObject.AddComponent<TweenScale>();
            _iconScaleTweener.method = UITweener.Method.EaseInOut;
            _iconScaleTweener.from = Vector3.one;
            _iconScaleTweener.to = Vector3.one * 1.2f;
            _iconScaleTweener.duration = 0.15f;
            _iconScaleTweener.style = UITweener.Style.Once;
            _iconScaleTweener.SetOnFinished(new EventDelegate(OnTweenerFinished) { oneShot = false });

            return _iconScaleTweener;
        }
    }

    void OnTweenerFinished()
    {

    }

    protected void PlayForward(bool _instant = false)
    {
        if (iconScaleTweener == null)
            return;

        // Instant mode starts the opposite direction and rewinds it, which places the scale at
        // this direction's end and leaves the disabled tween idle; PlayReverse mirrors this.
        if (_instant)
        {
            iconScaleTweener.PlayReverse();
            iconScaleTweener.ResetToBeginning();
            iconScaleTweener.enabled = false;
        }
        else
        {
            iconScaleTweener.PlayForward();
        }
    }

    protected void PlayReverse(bool _instant = false)
    {
        if (iconScaleTweener == null)
            return;

        if (_instant)
        {
            iconScaleTweener.PlayForward();
            iconScaleTweener.ResetToBeginning();
            iconScaleTweener.enabled = false;
        }
        else
        {
            iconScaleTweener.PlayReverse();
        }
    }

    protected virtual void Awake()
    {
        // CountPanel falls back to the text object; Image must be assigned, since ClickTarget and
        // the default material are taken from it.
        if (CountPanel == null && CountText != null)
            CountPanel = CountText.gameObject;

        if (ClickTarget == null)
            ClickTarget = Image.transform;

        if (defaultMaterial == null)
            defaultMaterial = Image.material;

        SetActive(true);
    }

    protected virtual void Reset()
    {

    }

    protected virtual void OnEnable()
    {

    }

    protected virtual void OnDisable()
    {
        // Snaps the icon back to its unscaled size so a slot disabled while pressed reappears at
        // normal size.
        PlayReverse(true);
    }

    protected virtual void SetActive(bool _isActive)
    {
        Image.material = _isActive ? defaultMaterial : Materials.Get(MaterialType.Grayscale);
    }

    public void SetImage(Sprite _sprite)
    {
        Image.sprite = _sprite;
    }

    public virtual void Init(DatabaseEntry _entry, Color _color, string _text, bool _isActive = true)
    {
        IsInitialized = true;
        // Animated, so an icon still scaled up shrinks back when the slot is reused.
        PlayReverse(false);

        Active = _isActive;

        Entry = _entry;

        Image.sprite = _entry != null ? _entry.icon : null;

        // A null or empty text hides the whole count panel.
        CountPanel.gameObject.SetActive(!string.IsNullOrEmpty(_text));
        CountText.text = _text ?? string.Empty;
        ExtendedChangeColor(_color, CountText);
    }

    public void Init(DatabaseEntry _entry, string _text = null, bool _isActive = true)
    {
        Init(_entry, Color.white, _text, _isActive);
    }

    public virtual void Init(DatabaseEntry _entryData, int _needed, int _owned, bool _isActive = true)
    {        
        // Needing 5 and owning 3 shows "3/5" in BadColor. Needing 150 and owning 60 sums to 210,
        // which is 200 or more, so only "150" is shown, still in BadColor.
        var isMany = _needed + _owned >= 200;
        Init(_entryData, _owned >= _needed ? GoodColor : BadColor, (!isMany) ? string.Format("{0}/{1}", _owned, _needed) : _needed.ToString(), _isActive);
    }

    public void Init(Mimenia.SDK.Items.Item _item, bool _showWithOwnedCount = false, bool _isActive = true)
    {
        if (_item == null)
        {
            Init(null, "?", _isActive);
            return;
        }

        Init(_item.Data, _item.Count, _showWithOwnedCount, _isActive);
    }

    [System.Obsolete("Use Init(DatabaseEntry _entityData, string _text = null) instead")]
    public void Init(int _itemId, string _text = null)
    {
        Init(ItemDatabase.instance[_itemId], _text, true);
    }

    public void Init(ItemData _itemData, int _count, bool _showWithOwnedCount = false, bool _isActive = true)
    {
        if (_itemData == null)
        {
            Init(null, "?", _isActive);
            return;
        }

        if (_showWithOwnedCount)
        {
            // The owned amount is read once here and not refreshed later.
            var cnt = Mimenia.SDK.Player.Current.Items.ItemCount(_itemData.id);

            Init(_itemData, _count, cnt, _isActive);
        }
        else
            Init(_itemData, Color.white, _count.ToString(), _isActive);
    }

    /// <summary>
    /// The sprite overloads skip the core Init: Entry, Active and the panel's visibility stay as
    /// they were, and empty text keeps the previous count.
    /// </summary>
    public virtual void Init(Sprite _sprite, string _text = null)
    {
        Image.sprite = _sprite;
        if (CountText == null || string.IsNullOrEmpty(_text))
            return;

        CountText.text = _text;
    }

    public void Init(Sprite _sprite, Color _color, string _text = null)
    {
        Init(_sprite, _text);
        ExtendedChangeColor(_color, CountText);
    }

    public virtual void ShowHint()
    {
        // Hints appear only when showHint is enabled; currency-category items and other entry
        // types show nothing.
        if (!showHint || Entry == null)
            return;

        switch (Entry.Type)
        {
            case EntryTypes.Entity:
                GUIManager.Instance.GetWindow<UIItemHint>().Init((EntityData)Entry,
                    RectTransformUtility.WorldToScreenPoint(GUIManager.Camera, transform.position));
                break;
            case EntryTypes.Item:
                var itemData = (ItemData)Entry;
                if (itemData.Category > ItemCategory.Currency)
                    GUIManager.Instance.GetWindow<UIItemHint>().Init(itemData,
                        RectTransformUtility.WorldToScreenPoint(GUIManager.Camera, transform.position));
                break;
        }
    }

    public virtual void HideHint()
    {
        GUIManager.Instance.CloseWindow<UIItemHint>();
    }

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        if (!Active)
            return;

        PlayForward();
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {
        if (!Active)
            return;

        PlayReverse();

        // A tap counts only when no drag happened and the pointer is still over the pressed object
        // or one of its children.
        if (!eventData.dragging && eventData.pointerEnter != null && eventData.pointerPress != null
            && eventData.pointerEnter.transform.IsChildOf(eventData.pointerPress.transform))
        {
            if (onTapCustom == null)
                ShowHint();
            else
                onTapCustom(this);
        }
    }
}
