/*
 * Drives the storage window, which lists the entities and items of the current storage, filtered
 * by category tabs, and fills a capacity bar. The static Show, GetItem and GetItemData calls set
 * the shared static TargetStorage and the mode before opening, and OnOpen reads both to build the
 * header, tabs and item slots. FillItems starts two coroutines: entities fill the first slots,
 * then items fill the slots after them. OnClose resets the mode and filters and records each
 * storage's fill in lastFill, so the next opening animates the bar from that amount. Extend opens
 * an upgrade dialog, and a successful upgrade reopens this window with a capacity animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using static Mimenia.SDK.Items.PlayerItems;
using Mimenia.SDK.Plugins;
using JetBrains.Annotations;
using Tools;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class UIStorage : WindowBase
{
    /// <summary>
    /// Browsing only shows items, while both selecting modes let a tap pick an item for the
    /// load-goods window.
    /// </summary>
    public enum StorageMode : byte
    {
        Browsing,
        Selecting,
        SingleSelecting
    }

    [SerializeField] private Button extendButton;
    [SerializeField] private GUIList items;
    [SerializeField] private GUIList tabs;
    [SerializeField] private UIValueSlider progressBar;

    [Header("Store switch")] [SerializeField]
    private Button switchButton;

    [SerializeField] private Text storeName;
    [SerializeField] private Image storeIcon;
    [Tooltip("Рамка выбранной ячейки")] [SerializeField]
    private Image selectBorder;


    [Header("Mode")] [SerializeField] private ModeSwitcher storeModeSwitch;
    [SerializeField] private UILoadGoods loadGoodsWindow;

    private StorageMode mode;

    public StorageMode Mode
    {
        get => mode;
        // Setting the mode also updates the switcher, so the view always matches the stored value.
        private set { storeModeSwitch.Mode = (byte) (mode = value); }
    }

    [SerializeField]
    private StorageCategories[] Categories;

    /// <summary>
    /// Shared by all static entry points and coroutines, and set to null on close, so anything that
    /// needs it after Close must copy it first.
    /// </summary>
    [CanBeNull] public static Storage TargetStorage;

    private StorageCategories currentCategory;

    /// <summary>
    /// Last known amount per storage, used as the start point of the fill animation on the next
    /// opening.
    /// </summary>
    private Dictionary<Storage, int> lastFill = new Dictionary<Storage, int>();
    
    /// <summary>
    /// When set, this replaces the storage's own item list, letting GetItemData limit the choice.
    /// </summary>
    private IList<Item> customItemList;


    private Coroutine loadItemRoutine;
    private Coroutine loadEntitiesRoutine;
    /// <summary>
    /// Extra visibility test set by GetItem from its limiter and cleared on close.
    /// </summary>
    private Func<Item, bool> isItemVisible;

    protected override void Awake()
    {
        extendButton.onClick.AddListener(ExtendStorage);

        // These masks are ANDed into the serialized filters in place, before base.Awake. For tags,
        // ~(-1 << T) keeps only the low T bits: with 3 tags, -1 << 3 ends in 000 and its
        // complement is 0b111.
        var maxItemCategories = ~(1 << Enum.GetValues(typeof(ItemCategory)).Length);
        var maxEntityCategories = ~(1 << Enum.GetValues(typeof(EntityCategory)).Length);
        var maxTags = ~(-1 << ItemDatabase.instance.Tags.Length);
        foreach (var categories in Categories)
        foreach (var storageCategoriese in categories.Filters)
        {
            storageCategoriese.ItemFilter &= maxItemCategories;
            storageCategoriese.EntityFilter &= maxEntityCategories;
            storageCategoriese.ItemTagInclude &= maxTags;
            storageCategoriese.ItemTagExclude &= maxTags;
        }
        
        base.Awake();
    }

    private void ExtendStorage()
    {
        // Read before Close, because OnClose sets TargetStorage to null.
        var targetStorage = TargetStorage;
        Close();
        Extend(targetStorage);
    }

    private void SwitchStorage(int pStorNo)
    {
        // Out-of-range indices are ignored and the current storage stays.
        if (pStorNo >= Player.Current.Items.Storages.Length || pStorNo < 0) return;
        TargetStorage = Player.Current.Items.Storages[pStorNo];
        
        // A storage seen for the first time starts from its current amount, so no animation plays
        // for it.
        if (!lastFill.TryGetValue(TargetStorage, out var lastStorageFill))
        {
            lastStorageFill = TargetStorage.CurrentAmount;
            lastFill[TargetStorage] = lastStorageFill;
        }

        var storageSize = (int) TargetStorage.Size;
        storeName.text = TargetStorage.StorageName.Tag.CapitalLocalize();
        storeIcon.sprite = TargetStorage.StorageIcon;
        ChangeCategory();

        // Rescales the remembered fill to the Size read after ChangeCategory using integer
        // division; with an unchanged size of 100 and a fill of 40 it stays 40*100/100 = 40.
        lastStorageFill = lastStorageFill * (int) TargetStorage.Size / storageSize;
        progressBar.Set(lastStorageFill, (int) TargetStorage.Size);
        ShowFillAnimation(lastStorageFill, TargetStorage.CurrentAmount);
    }

    private void OnTabClick(int pCatNo)
    {
        selectBorder.enabled = false;
        // pCatNo is an index into Categories, not a tab position, because FillTabs hands each tab
        // its category index.
        currentCategory = Categories[pCatNo];
        FillTabs(pCatNo);
        FillItems();
    }

    public void ChangeCategory(StorageCategories _cat = null)
    {
        // With no category given, the first category that has any filter sharing a bit with the
        // storage's CategoryMask is taken. If none match, it stays null and FillItems lists
        // nothing.
        if (_cat is null)
        {
            foreach (var storageCategories in Categories)
            {
                foreach (var filter in storageCategories.Filters)
                {
                    if ((TargetStorage.CategoryMask & filter.ItemFilter) > 0)
                    {
                        _cat = storageCategories;
                        break;
                    }
                }

                if (_cat != null)
                    break;
            }
        }

        currentCategory = _cat;
        selectBorder.enabled = false;
         FillTabs(Categories.IndexOf(currentCategory));
        FillItems();
    }

    private void FillTabs(int pTabNo)
    {
        // i counts every category and j counts only the tabs shown, so tab j can carry category
        // index i.
        int i = 0, j = 0;
        tabs.gameObject.SetActive(true);
        foreach (var storageCategories in Categories)
        {
            var isContain = false;
            foreach (var filter in storageCategories.Filters)
            {
                if ((TargetStorage.CategoryMask & filter.ItemFilter) > 0)
                {
                    isContain = true;
                    break;
                }
            }

            if (isContain)
            {
                var t = tabs.GetItem<TabItem>(j);
                t.gameObject.SetActive(true);
                t.Init(storageCategories.Icon, storageCategories.Name, i == pTabNo, i, OnTabClick);
                j++;
            }

            i++;
        }

        // A single tab is pointless, so the bar shows only with two or more.
        tabs.gameObject.SetActive(j >= 2);

        // Hides leftover tab objects from j up to the total category count and stops at the first
        // missing one. For example, with 4 categories and 2 matching, tabs 2 and 3 are hidden.
        for (var index = j; index < i; index++)
        {
            var item = tabs.GetItem<TabItem>(index);
            if (item != null)
            {
                item.gameObject.SetActive(false);
            }
            else
            {
                break;
            }
        }

    }

    private void FillItems()
    {
        items.Clear();

        // A storage that no category takes lists nothing.
        var filters = currentCategory?.Filters ?? new StorageCategories.Filter[0];

        var entityDataList = new List<EntityData>();
        // An entity is taken when any filter's EntityFilter has the bit for its category; category
        // 2 needs bit 4.
        entityDataList.AddRange(Player.Current.Entities.GetEntitiesInStorage(_e =>
            filters.IndexOf(_flt => (_flt.EntityFilter & 1 << (byte) _e.Category) > 0) >= 0));

        // Each distinct entity takes one of the first slots; they are made now so that item slots
        // follow them.
        var entitySlots = new HashSet<EntityData>(entityDataList).Count;
        items.Clear(entitySlots, true);
        // Passing the routine by ref stops the entities of a previous fill from writing these slots.
        this.StartCoroutine(LoadEntitiesCoroutine(entityDataList), ref loadEntitiesRoutine);


        List<Item> itemList = new List<Item>();
        var loadList = customItemList ?? TargetStorage.GetItems();
        
        foreach (Item item in loadList)
        {
            var isVisible = false;

            foreach (var filter in filters)
            {
                // The item's category bit must be in this filter before its tags are checked.
                if ((filter.ItemFilter & (1 << (byte) item.Data.Category)) == 0)
                    continue;

                var itemTags = item.Data.TagMask;

                // Because && binds tighter than ||, an item passes if it is untagged and the
                // filter includes untagged items, or if it shares a tag with the include mask and
                // none with the exclude mask. For example, tags 0b0110 with include 0b0010 and
                // exclude 0b1000 pass.
                if (itemTags == 0 && filter.IncludeUntagged || (itemTags & filter.ItemTagInclude) > 0 &&
                    (itemTags & filter.ItemTagExclude) == 0)
                {
                    isVisible = true;
                    break;
                }
            }
            
            if (isVisible)
                itemList.Add(item);
        }

        // Items start right after the entity slots, at index entitySlots.
        this.StartCoroutine(LoadItemCoroutine(itemList, entitySlots), ref loadItemRoutine);
    }

    private IEnumerator LoadItemCoroutine(IList<Item> itemsList, int _firstSlot)
    {

        // The slot index follows the list position after the entity slots, so hidden or empty
        // items leave their slot as it was.
        for (int i = 0; i < itemsList.Count; i++)
        {
            Item item = itemsList[i];
            var itemCount = item.Count;
            if (itemCount > 0)
            {
                // Items rejected by the limiter keep their slot but are not initialised.
                if (isItemVisible is null || isItemVisible.Invoke(item))
                {
                    var itemPref = (ItemPrefab) items.GetItem(_firstSlot + i);
                    itemPref.Init(item);
                    // Removing before adding keeps a reused slot from stacking handlers over
                    // several fills.
                    itemPref.OnTapCustom -= LoadOnTap;
                    if (Mode != StorageMode.Browsing)
                        itemPref.OnTapCustom += LoadOnTap;
                }
            }

            // Each step waits AnimationTime/(Count*10), so the whole list takes about a tenth of
            // AnimationTime; with 1 s and 20 items, each wait is 0.005 s.
            yield return new WaitForSeconds(AnimationTime / (itemsList.Count * 10f));
        }
    }

    private void LoadOnTap(ItemPrefab _itemPrefab)
    {
        // Selection works only while the load-goods window is active and the tapped entry is item
        // data; otherwise the tap shows the item hint.
        if (UILoadGoods.Instance != null && UILoadGoods.Instance.isActiveAndEnabled && _itemPrefab.Entry is ItemData data)
        {
            selectBorder.enabled = true;
            selectBorder.transform.localPosition = _itemPrefab.transform.localPosition;
            UILoadGoods.Instance.SelectItem(data);
        }
        else
        {
            _itemPrefab.ShowHint();
        }
    }

    private IEnumerator LoadEntitiesCoroutine(IList<EntityData> entitiesArray)
    {
        var i = 0;

        // Duplicates are dropped in first-seen order, so the slot count matches the distinct count
        // reserved in FillItems.
        var singleEntities = new List<EntityData>();
        foreach (var entityData in entitiesArray)
            if (!singleEntities.Contains(entityData))
                singleEntities.Add(entityData);
        
        // One entity is filled per frame into slots 0 to n-1.
        while (i < singleEntities.Count)
        {
            var entityData = singleEntities[i];
            ((ItemPrefab) items.GetItem(i)).Init(entityData);
            i++;
            yield return null;
        }
    }

    public override bool Open(EntityBase _entity)
    {
        // The storage is looked up by the entity's object name.
        return Show(_entity.Player.Items.GetStorage(_entity.name)).IsOpened;
    }

    public static UIStorage Show(Storage _storage)
    {
        // Null falls back to the player's first storage.
        TargetStorage = _storage ?? Player.Current.Items.Storages[0];
        var window = GUIManager.Instance.GetWindow<UIStorage>();
        // The mode is set before Open because the item coroutine checks it to decide whether taps
        // select.
        window.Mode = StorageMode.Browsing;
        window.Open();
        return window;
    }

    public static UIStorage GetItem(Item _item, Action _onSelected, Action _onCanceled = null,
        Func<ItemData, int> _itemLimiter = null, Func<Item, Item> _priceCalculator = null,  Func<ItemData, Item, int> _loadedCount = null)
    {
        // The storage is chosen by the item's id.
        TargetStorage = Player.Current.Items.GetStorage(_item.id);
        var window = GUIManager.Instance.GetWindow<UIStorage>();

        if (_itemLimiter != null)
            window.isItemVisible = _i => _itemLimiter(_i.Data) > 0;
        
        window.Mode = StorageMode.Selecting;
        window.Open();
        // The load-goods window is set up after Open, so the storage is already showing.
        window.loadGoodsWindow.Init(_item, _onSelected, _onCanceled, _itemLimiter, _priceCalculator, _loadedCount);
        return window;
    }

    public static UIStorage GetItemData(Item _item, Action _onSelected, Action _onCanceled = null, IList<Item> _allowedItems = null)
    {
        TargetStorage = Player.Current.Items.GetStorage(_item.id);
        var window = GUIManager.Instance.GetWindow<UIStorage>();
        window.customItemList = _allowedItems;

        window.Mode = StorageMode.SingleSelecting;
        window.Open();
        window.loadGoodsWindow.Init(_item, _onSelected, _onCanceled);
        return window;
    }

    public override void OnOpen()
    {
        storeIcon.sprite = TargetStorage.StorageIcon;
        storeName.text = TargetStorage.StorageName.Tag.CapitalLocalize();

        extendButton.gameObject.SetActive(true);

        // The bar starts at the amount recorded at the last close and animates to the current one.
        if (!lastFill.TryGetValue(TargetStorage, out var from))
        {
            from = TargetStorage.CurrentAmount;
            lastFill[TargetStorage] = from;
        }

        progressBar.Set(from, (int) TargetStorage.Size);
        ShowFillAnimation(from, TargetStorage.CurrentAmount);
        ChangeCategory();

        // Old listeners are removed so repeated openings don't add one switch per opening.
        switchButton.onClick.RemoveAllListeners();
        switchButton.onClick.AddListener((() =>
        {
            var index = Player.Current.Items.Storages.IndexOf(TargetStorage);
            // Cycles to the next storage and wraps at the end; with 3 storages, index 2 goes to 0.
            SwitchStorage(index < Player.Current.Items.Storages.Length - 1 ? index + 1 : 0);
        }));

        selectBorder.enabled = false;
    }

    public override void OnClose()
    {
        // These resets make the next Show start in browsing mode with the storage's full list.
        isItemVisible = null;
        customItemList = null;
        Mode = StorageMode.Browsing;
        items.Clear();

        if (animRoutine != null)
        {
            StopCoroutine(animRoutine);
            animRoutine = null;
        }

        if (TargetStorage != null)
        {
            // Records the fill that the next opening animates from.
            lastFill[TargetStorage] = TargetStorage.CurrentAmount;
            TargetStorage = null;
        }
    }

    private Coroutine animRoutine;

    public void ShowFillAnimation(int _from, int _to)
    {
        // Equal values start no animation.
        if (_from == _to)
            return;

        // The duration is 0.2 s per unit, capped at 2 s: a change of 3 takes 0.6 s and a change of
        // 15 takes 2 s. Any running animation held in animRoutine is replaced.
        this.StartCoroutine(FillAnimationRoutine(_from, _to, Mathf.Min(Mathf.Abs(_to - _from) * 0.2f, 2f)),
            ref animRoutine);
    }

    private IEnumerator FillAnimationRoutine(int _from, int _to, float _length = 2f)
    {
        var time = 0f;
        var size = (int) TargetStorage.Size;
        while (time < _length)
        {
            // The amount eases from _from to _to while the bar's capacity stays fixed.
            progressBar.Set(Mathf.RoundToInt(Easing.easeInOutCirc(_from, _to, time / _length)), size);
            time += Time.deltaTime;
            yield return null;
        }

        animRoutine = null;
    }

    public void ShowUpdateAnimation(int _from, int _to)
    {
        this.StartCoroutine(UpdateAnimationRoutine(_from, _to), ref animRoutine);
    }

    private IEnumerator UpdateAnimationRoutine(int _from, int _to, float _length = 3f)
    {
        var time = 0f;
        var currentCount = TargetStorage.CurrentAmount;
        while (time < _length)
        {
            // Here the capacity eases from the old size to the new one while the amount stays
            // fixed.
            progressBar.Set(currentCount, Mathf.RoundToInt(Easing.easeInOutCirc(_from, _to, time / _length)));
            time += Time.deltaTime;
            yield return null;
        }

        animRoutine = null;
    }

    public static void Extend(Storage _storage)
    {
        if (_storage is null)
            return;
        GameObject targetStorageObject = null;
        // The storage's entity, if one exists, supplies the view object passed to the purchase
        // flow.
        var entity = _storage.Owner.Player.Entities.GetEntity(_storage.StorageName.Tag);
        if (entity != null)
        {
            targetStorageObject = entity.ViewGameObject;
        }

        UIDialog.Show(_storage.StorageName.Tag.CapitalLocalize(), 
            new UIDialog.StorageProgressbar(_storage.CurrentAmount, (int) _storage.Size, _storage.NextSize - (int) _storage.Size, _storage.StorageIcon),
            new UIDialog.ItemListBuy(_storage.UpgradePrice(), Language.Get("storage_upgrade", _storage.NextSize.ToString())),
            new UIDialog.ButtonConfirm(() => ExtendStorage(_storage,targetStorageObject))
        );
    }
        
    public static void Extend(Item _itemAdding)
    {
        // Upgrades whichever storage GetStorageTight returns for this item; a null result does
        // nothing.
        Extend(Player.Current.Items.GetStorageTight(_itemAdding.id, _itemAdding.Count, ProcessMethod.Take));
    }

    public static void Extend(IList<Item> _itemsAdding)
    {
        Extend(Player.Current.Items.GetStorageTight(_itemsAdding, ProcessMethod.Take));
    }

    private static void ExtendStorage(Storage _storage, GameObject _viewObject)
    {
        // The size is read before the upgrade so the animation can start from it.
        var from = (int) _storage.Size;
        if (!_storage.TryUpgrade())
        {
            // If the upgrade fails, the shortage purchase flow runs and retries this method when
            // it succeeds.
            Payment.PurchaseShortage(_storage.UpgradePrice(), StatisticTag.StorageUpgrade, () => ExtendStorage(_storage, _viewObject), null, _viewObject);
        }
        else
        {
            // Reopens this window on the upgraded storage and animates its capacity.
            Show(_storage).ShowUpdateAnimation(from, (int) _storage.Size);
        }
    }
}
