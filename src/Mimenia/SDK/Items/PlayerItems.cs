/*
 * Keeps a player's inventory split across several Storage buckets, each capped by an upgradeable
 * size and accepting item categories chosen by a bitmask. InitCache maps every database item id to
 * one storage. AddItem, RemoveItem and GetItem find the right storage through GetStorage, change
 * it, and then raise per-player and static events. The visual end event can be buffered on a
 * static stack between EffectDelayBegin and EffectDelayEnd. Saving writes each storage plus the
 * ids ever shown; loading clears storages, restores sizes, then items, and also reads a flat
 * legacy layout. Requester components on the player are summed into per-id request counts.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.IAP;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Skills;
using UnityEngine;
using UnityEngine.Serialization;

namespace Mimenia.SDK.Items
{
    /// <summary>
    /// Awake must run before any item call, because it builds the shownItems and storageBindings
    /// arrays that AddItem, GetStorage and Serialize index by item id.
    /// </summary>
    public class PlayerItems : PlayerStored
    {
        /// <summary>
        /// Returned by the GetNameShort and GetNameFull overrides of PlayerStored.
        /// </summary>
        public const string NameShort = "it";
        public const string NameFull = "Items";

        /// <summary>
        /// A component on the player that reports how many of an item it wants; raising OnUpdate
        /// makes RefreshRequestList recompute the summed counts for every id.
        /// </summary>
        public interface IItemRequester
        {
            event Action OnUpdate;
            int GetItemRequested(int _itemId);
        }

        /// <summary>
        /// One capacity bucket. Owner is set at runtime by InitCache because it is not serialized,
        /// and TryUpgrade and DeserializeItems dereference it.
        /// </summary>
        [Serializable]
        public class Storage
        {
            [NonSerialized] public PlayerItems Owner;
            /// <summary>
            /// The tag of this name is the key written under "n" and matched by
            /// PlayerItems.Deserialize and GetStorage(string).
            /// </summary>
            public StringLocale StorageName = (StringLocale) "";
            public Sprite StorageIcon;
            /// <summary>
            /// Size is used directly in int arithmetic and comparisons (Size + 1, newCapacity &gt;
            /// Size), and its Level is the storage level that is saved under "lv".
            /// </summary>
            public UpgradeableValue Size = new UpgradeableValue();

            /// <summary>
            /// бинарный код категорий, которые может хранить хранилище. 2^категория
            /// </summary>
            public int CategoryMask;
                
            /// <summary>
            /// Running total of the counts of non-weightless items. Only Add, Remove and Clear
            /// change it, and it is never saved; on load it is rebuilt by re-adding the saved
            /// items.
            /// </summary>
            private int currentAmount;
            /// <summary>
            /// Holds this storage's saved JSON between BeforeDeserialize and DeserializeItems.
            /// Clear and DeserializeItems set it back to null.
            /// </summary>
            private JsonObject jsonData;

            public int CurrentAmount
            {
                get => currentAmount;
                private set => currentAmount = value;
            }

            public int StorageLevel
            {
                get => Size.Level;
                set => Size.Level = value;
            }

            /// <summary>
            /// One more than Size. Add rejects or truncates only above this value, but it opens
            /// UIStorage.Extend as soon as the total passes Size.
            /// </summary>
            public int MaxCapacity => Size + 1;


            /// <summary>
            /// Entries can sit at zero count, because GetItemForced appends them and Remove leaves
            /// them in place; Serialize drops them.
            /// </summary>
            [SerializeField] private List<Item> Items = new List<Item>();

            public int NextSize => Size.NextValue;

            /// <summary>
            /// Price at the current level, read from Size.
            /// </summary>
            public List<Item> UpgradePrice()
            {
                return Size.UpgradePrice(Size.Level);
            }

            /// <summary>
            /// Static, so listeners hear upgrades of every storage of every player, along with the
            /// map object passed to TryUpgrade.
            /// </summary>
            public static event Action<Storage, GameObject> OnStorageUpdate;

            /// <summary>
            /// True only means the owner could pay Size.UpgradePrice(); the result of
            /// Size.TryUpgrade is not checked. The puff effect, OnStorageUpdate and _onUpgrade run
            /// in that order from its callback.
            /// </summary>
            public bool TryUpgrade(GameObject _mapObject = null, Action _onUpgrade = null)
            {
                if (!Owner.CanRemoveItems(Size.UpgradePrice()))
                {
                    return false;
                }
                Size.TryUpgrade(StatisticTag.RECIPE, null, () =>
                {
                    if (_mapObject != null)
                    {
                        ClickerObjectBase.PlayPuff(_mapObject.transform.position);
                    }
                    
                    OnStorageUpdate?.Invoke(this, _mapObject);
                    _onUpgrade?.Invoke();
                }, null, false);
                return true;
            }

            /// <summary>
            /// Linear scan that returns the first entry with that name, or null.
            /// </summary>
            [CanBeNull]
            public Item GetItem(string _name)
            {
                foreach (Item item in Items)
                {
                    if (item.Name == _name)
                    {
                        return item;
                    }
                }
                return null;
            }

            [CanBeNull]
            public Item GetItem(int _id)
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    if (Items[i].id == _id)
                    {
                        return Items[i];
                    }
                }
                return null;
            }

            /// <summary>
            /// A missing id gets a new zero-count entry appended, so even read-only checks such as
            /// CanAdd can make the list grow.
            /// </summary>
            [NotNull]
            public Item GetItemForced(int _id)
            {
                Item item = GetItem(_id);
                if (item == null)
                {
                    item = new Item(_id, 0);
                    Items.Add(item);
                }
                return item;
            }

            /// <summary>
            /// Returns the live list itself, so changing it from outside bypasses CurrentAmount.
            /// </summary>
            [NotNull]
            public List<Item> GetItems()
            {
                return Items;
            }

            /// <summary>
            /// Builds a new list of the entries whose Data.Category matches; the starting capacity
            /// of half the entries is only a size hint.
            /// </summary>
            [NotNull]
            public List<Item> GetItems(ItemCategory _category)
            {
                List<Item> list = new List<Item>(Items.Count / 2);
                foreach (Item item in Items)
                {
                    if (item.Data.Category == _category)
                    {
                        list.Add(item);
                    }
                }
                return list;
            }

            /// <summary>
            /// NoCheck always passes. Items with no Data, or weightless ones, always fit, and
            /// MaxCapacity &lt;= 0 counts as unlimited. Truncate needs one free unit, because Add
            /// shrinks the count, while Reject needs the whole count to fit. Example: with
            /// MaxCapacity 10, CurrentAmount 9 and _count 5, Truncate returns true and Reject
            /// returns false, since 14 &gt; 10.
            /// </summary>
            public bool CanAdd(int _id, int _count, ProcessMethod _method = ProcessMethod.Reject)
            {
                switch (_method)
                {
                    case ProcessMethod.NoCheck:
                        return true;
                    
                    case ProcessMethod.Truncate:
                    {
                        Item item = GetItemForced(_id);
                        if (item.Data == null || item.IsWeightless)
                        {
                            return true;
                        }
                        return MaxCapacity <= 0 || MaxCapacity - CurrentAmount > 0;
                    }

                    case ProcessMethod.Reject:
                    {
                        Item item = GetItemForced(_id);
                        if (item.Data == null || item.IsWeightless)
                        {
                            return true;
                        }
                        return MaxCapacity <= 0 || CurrentAmount + _count <= MaxCapacity;
                    }

                    default:
                        Debug.LogError("Unknown method: " + _method);
                        return false;
                }
            }

            /// <summary>
            /// A zero count passes even when there is no entry; otherwise an entry with at least
            /// _count is required. Remove does not call this method.
            /// </summary>
            public bool CanRemove(int _id, int _count)
            {
                if (_count == 0)
                {
                    return true; // any count can remove
                }

                Item item = GetItem(_id);
                return item != null && item.Count >= _count;
            }

            /// <summary>
            /// Unless the method is NoCheck or the item is weightless, the new total is checked
            /// against MaxCapacity. Truncate cuts the count to the free space and fails only when
            /// none is left; any other method fails outright. Extend is opened only for the current
            /// player. Example: MaxCapacity 10, Size 9, CurrentAmount 7 and Truncate with 5 give a
            /// total of 12, the count becomes 3, Extend opens because 12 &gt; 9, and CurrentAmount
            /// ends at 10.
            /// </summary>
            public bool Add(int _id, int _count, ProcessMethod _method = ProcessMethod.Reject)
            {
                Item item = GetItemForced(_id);
                if (_method != ProcessMethod.NoCheck && !item.IsWeightless)
                {
                    int newCapacity = CurrentAmount + _count;
                    if (newCapacity > MaxCapacity)
                    {
                        switch (_method)
                        {
                            case ProcessMethod.Truncate:
                                _count = MaxCapacity - CurrentAmount;
                                if (_count <= 0)
                                {
                                    if (Mimenia.SDK.Player.Current.IsCurrent())
                                    {
                                        UIStorage.Extend(this);
                                    }
                                    return false;
                                }
                                break;

                            default:
                                if (Mimenia.SDK.Player.Current.IsCurrent())
                                {
                                    UIStorage.Extend(this);
                                }
                                return false;
                        }
                    }

                    // newCapacity still holds the total before truncation, so a partly truncated
                    // add also reaches this prompt.
                    if (newCapacity > Size)
                    {
                        if (Mimenia.SDK.Player.Current.IsCurrent())
                        {
                            UIStorage.Extend(this);
                        }
                    }
                }

                // Item's + operator is applied to the entry returned by GetItemForced, and
                // CurrentAmount is raised by the possibly truncated count.
                item += _count;
                if (!item.IsWeightless)
                {
                    CurrentAmount += _count;
                }
                return true;
            }

            /// <summary>
            /// A null ItemData fails here, while the Item overload below treats null as nothing to
            /// add and succeeds.
            /// </summary>
            public bool Add(ItemData _item, int _count, ProcessMethod _method = ProcessMethod.Reject)
            {
                if (_item == null)
                {
                    return false;
                }
                return Add(_item.id, _count, _method);
            }

            public bool Add(Item _item, ProcessMethod _method = ProcessMethod.Reject)
            {
                if (_item == null)
                {
                    return true;
                }
                return Add(_item.id, _item.Count, _method);
            }

            /// <summary>
            /// Fails when there is no entry or when the count would drop below zero. A successful
            /// removal leaves the entry in the list, even at zero.
            /// </summary>
            public bool Remove(int _id, int _count)
            {
                Item item = GetItem(_id);
                if (item != null && item.Count - _count >= 0)
                {
                    item -= _count;
                    if (!item.IsWeightless)
                    {
                        CurrentAmount -= _count;
                    }
                    return true;
                }
                return false;
            }
            
            /// <summary>
            /// A null argument counts as a successful removal of nothing.
            /// </summary>
            public bool Remove(ItemData _item, int _count)
            {
                if (_item == null)
                {
                    return true;
                }
                return Remove(_item.id, _count);
            }

            public bool Remove(Item _item)
            {
                if (_item == null)
                {
                    return true;
                }
                return Remove(_item.id, _item.Count);
            }

            /// <summary>
            /// Also drops any pending save data, so a later DeserializeItems finds nothing to read.
            /// </summary>
            public void Clear()
            {
                Items.Clear();
                CurrentAmount = 0;
                jsonData = null;
            }

            /// <summary>
            /// Writes the items under "i", the size under "lv" and the name tag under "n", which is
            /// the key PlayerItems.Deserialize matches; entries with null or non-positive count are
            /// skipped.
            /// </summary>
            public JsonObject Serialize()
            {
                JsonObject res = new JsonObject();
                JsonArray list = new JsonArray(Items.Count);

                foreach (Item item in Items)
                {
                    if (item != null && item.Count > 0)
                    {
                        list.Add(item.Serialize());
                    }
                }

                res["i"] = list;
                res["lv"] = Size.Serialize();
                res["n"] = StorageName.Tag;
                return res;
            }

            /// <summary>
            /// Only stashes the data. Parsing is split into DeserializeStorage and DeserializeItems
            /// so the owner can restore every storage's size before adding any items.
            /// </summary>
            public void BeforeDeserialize(JsonObject _data)
            {
                jsonData = _data;
            }

            public void DeserializeStorage()
            {
                Size.Deserialize(JSONHelper.Get<JsonObject>(jsonData, "lv"));
            }

            /// <summary>
            /// Each saved item is re-added through Owner.GetStorage with NoCheck. It lands in
            /// whichever storage the current bindings pick, not necessarily this one, and capacity
            /// is ignored. Items whose Data test fails are skipped.
            /// </summary>
            public void DeserializeItems()
            {
                JsonArray list = JSONHelper.Get<JsonArray>(jsonData, "i");
                if (list != null)
                {
                    foreach (JsonObject item in list)
                    {
                        Item it = new Item(item);

                        if (it.Data)
                        {
                            Owner.GetStorage(it.id).Add(it, ProcessMethod.NoCheck);
                        }
                    }
                }
                jsonData = null;
            }
        }
        /// <summary>
        /// Index 0 is the fallback for unbound ids and unknown tags throughout, so the array needs
        /// at least one element.
        /// </summary>
        [FormerlySerializedAs("storages")] public Storage[] Storages = new Storage[1];

        public override string GetNameShort()
        {
            return NameShort;
        }

        public override string GetNameFull()
        {
            return NameFull;
        }

        public override bool CanSave()
        {
            return true;
        }

        /// <summary>
        /// These shortcuts go through GetItemForced, so reading one creates a zero-count entry if
        /// none exists.
        /// </summary>
        public Item Coins => GetItemForced(ItemDatabase.instance.basicCurrencyId);
        public Item Goods => GetItemForced(ItemDatabase.instance.secondaryCurrency.id);
        public Item Experience => GetItemForced(ItemDatabase.instance.expId);
        public Item Gems => GetItemForced(ItemDatabase.instance.bankCurrencyId);
		
        /// <summary>
        /// Starting inventory, used by Deserialize only when the save has neither "st" nor "i".
        /// </summary>
        [Tooltip("Список ресурсов")]
        [SerializeField, ContextMenuItem("Sort by Names", "SortByName")]
        private List<Item> itemsDefault = new List<Item>();

        /// <summary>
        /// Raised on every add and remove, with a negative count for removals; Awake forwards it to
        /// ItemsUpdatedEventGlobal.
        /// </summary>
        public event PlayerItemsHandler ItemsUpdatedEvent;
        /// <summary>
        /// The visual event, which may be deferred through the effect stack; Awake forwards it to
        /// ItemUpdatedEventEndGlobal.
        /// </summary>
        public event PlayerItemsHandlerVisual ItemUpdatedEventEnd;
        /// <summary>
        /// Raised first in OnItemsUpdate, before either instance event.
        /// </summary>
        public static event Action<int, int, GameObject, StatisticTag> OnGlobalItemsUpdate;
        public static event Action<Player, int, int, StatisticTag> ItemsUpdatedEventGlobal;
        public static event PlayerItemsHandlerVisualGlobal ItemUpdatedEventEndGlobal;

        /// <summary>
        /// The cache is built before the forwarders are attached; each forwarder adds this
        /// component's Player so global listeners can tell players apart.
        /// </summary>
        private void Awake()
        {
            InitCache(false);
            ItemsUpdatedEvent += (_id, _count, _tag) =>
            {
                if (ItemsUpdatedEventGlobal != null)
                {
                    ItemsUpdatedEventGlobal(Player, _id, _count, _tag);
                }
            };
            
            ItemUpdatedEventEnd += (_id, _count, _o, _type, _time) =>
            {
                if (ItemUpdatedEventEndGlobal != null)
                {
                    ItemUpdatedEventEndGlobal(Player, _id, _count, _o, _type, _time);
                }
            };
        }

        /// <summary>
        /// Skipped when the cache already exists, unless forced. The arrays are sized maxID + 1 and
        /// indexed directly by item id.
        /// </summary>
        public void InitCache(bool _forced = false)
        {
            if (!_forced && shownItems != null && shownItems.Length > 0) return;
            shownItems = new bool[ItemDatabase.instance.maxID + 1];
            storageBindings = new Storage[shownItems.Length];
            foreach (Storage storage in Storages)
            {
                storage.Owner = this;
            }
            foreach (ItemData data in ItemDatabase.instance.entries)
            {
                bool bound = false;
                // Storages are scanned from last to first, so when masks overlap the highest-index
                // storage wins; ids that match no mask fall back to Storages[0].
                for (int i = Storages.Length - 1; i >= 0; i--)
                {
                    Storage storage = Storages[i];
                    // Shift binds tighter than &, so this tests the category's bit in the mask;
                    // category 2, for example, tests bit value 4.
                    if ((storage.CategoryMask & 1 << (byte)data.Category) > 0)
                    {
                        storageBindings[data.id] = storage;
                        bound = true;
                        break;
                    }
                }
                if (!bound)
                {
                    storageBindings[data.id] = Storages[0];
                }
            }
        }

        /// <summary>
        /// Per-id flag set the first time an item is added. AddItem uses it to report the first
        /// acquisition, and it is saved under "s".
        /// </summary>
        private bool[] shownItems;
        private Storage[] storageBindings;
        /// <summary>
        /// Stays null until Start runs; GetItemRequested returns 0 in the meantime.
        /// </summary>
        private int[] requestCount;
        private IItemRequester[] requesters;

        /// <summary>
        /// Collects the requester components on the player and allocates the count array. It also
        /// hooks the static load event, which OnDestroy unhooks so the static event holds no
        /// destroyed component.
        /// </summary>
        private void Start()
        {
            requesters = Player.GetComponents<IItemRequester>();
            foreach (IItemRequester requester in requesters)
            {
                requester.OnUpdate += RefreshRequestList;
            }
            requestCount = new int[ItemDatabase.instance.maxID + 1];

            Mimenia.SDK.Player.OnBeforeLoad += ResetRequesters;
        }

        private void OnDestroy()
        {
            Mimenia.SDK.Player.OnBeforeLoad -= ResetRequesters;
        }

        /// <summary>
        /// Zeroes all counts before a load; they stay zero until some requester raises OnUpdate.
        /// </summary>
        private void ResetRequesters(Player _player, bool _b)
        {
            for (int i = requestCount.Length - 1; i >= 0; i--)
            {
                requestCount[i] = 0;
            }
        }

        /// <summary>
        /// Full recompute that calls every requester for every id, so it costs requesters times
        /// (maxID + 1) calls. Example: two requesters asking for 3 and 2 of id 5 give
        /// requestCount[5] = 5.
        /// </summary>
        private void RefreshRequestList()
        {
            for (int i = requestCount.Length - 1; i >= 0; i--)
            {
                requestCount[i] = 0;
            }
            for (int j = requesters.Length - 1; j >= 0; j--)
            {
                for (int i = requestCount.Length - 1; i >= 0; i--)
                {
                    requestCount[i] += requesters[j].GetItemRequested(i);
                }
            }
        }

        public int GetItemRequested(int _itemId)
        {
            return requestCount == null ? 0 : requestCount.Get(_itemId);
        }
        
        /// <summary>
        /// Asks one requester directly, bypassing the summed cache.
        /// </summary>
        public int GetItemRequested(IItemRequester _requester, int _itemId)
        {
            return _requester.GetItemRequested(_itemId);
        }

        public static void MultResources(List<Item> _resources, float _multiplier)
        {
            Item.BoostItems(_resources, _multiplier, false);
        }

        /// <summary>
        /// Each incoming item is merged with += into the first destination entry that Item's ==
        /// operator finds equal, or else appended through Clone(). Because appended items join the
        /// destination, later duplicates inside addItems merge into them too.
        /// </summary>
        [NotNull]
        public static List<Item> AddItemsToListWithoutDuplicates(IList<Item> addItems, List<Item> destinationList = null)
        {
            if (addItems == null || addItems.Count == 0)
            {
                return destinationList ?? new List<Item>();
            }

            if (destinationList == null)
            {
                destinationList = new List<Item>();
            }
            for (int i = 0; i < addItems.Count; i++)
            {
                bool added = false;
                for (int ii = 0; ii < destinationList.Count; ii++)
                {
                    if (destinationList[ii] == addItems[i])
                    {
                        destinationList[ii] += addItems[i];
                        added = true;
                        break;
                    }
                }
                if (!added)
                {
                    destinationList.Add(addItems[i].Clone());
                }
            }
            return destinationList;
        }
        
        /// <summary>
        /// When the destination is null, the new list holds _item itself; in the other branch, new
        /// Item(_item) is appended instead.
        /// </summary>
        [NotNull]
        public static List<Item> AddItemsToListWithoutDuplicates(Item _item, [CanBeNull] List<Item> _destinationList = null)
        {
            if (_item == null)
            {
                return _destinationList ?? new List<Item>();
            }

            if (_destinationList == null)
            {
                _destinationList = new List<Item>() { _item };
            }
            else
            {
                for (int i = 0; i < _destinationList.Count; i++)
                {
                    if(_destinationList[i] == _item)
                    {
                        _destinationList[i] += _item;
                        return _destinationList;
                    }
                }
                _destinationList.Add(new Item(_item));
            }
            return _destinationList;
        }

        #region Events

        /// <summary>
        /// The recorded arguments of one deferred ItemUpdatedEventEnd call.
        /// </summary>
        public class OnItemUpdateStack
        {
            public int ID;
            public int Count;
            public GameObject Object;
            public DisplayType Type;
            public bool IsFirstItem;

            public OnItemUpdateStack(int _id, int _count, GameObject _o, DisplayType _type, bool _isFirstItem)
            {
                ID = _id;
                Count = _count;
                Object = _o;
                Type = _type;
                IsFirstItem = _isFirstItem;
            }

            /// <summary>
            /// Looked up in the database on every access.
            /// </summary>
            public ItemData Data => ItemDatabase.instance[ID];
        }

        /// <summary>
        /// A batch of deferred visual events, enumerated in the order they were recorded.
        /// </summary>
        public class EffectStack : IEnumerable<OnItemUpdateStack>
        {
            public List<OnItemUpdateStack> Stack = new List<OnItemUpdateStack>();

            public OnItemUpdateStack this[int _i] => Stack.Get(_i);
            
            public IEnumerator<OnItemUpdateStack> GetEnumerator()
            {
                return Stack.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return Stack.GetEnumerator();
            }
        }

        /// <summary>
        /// Static, so one open EffectDelayBegin from any PlayerItems defers the visual events of
        /// every instance; with nested batches, records go to the innermost one.
        /// </summary>
        private static bool delayEffects => tempStack.Count > 0;
        private static Stack<EffectStack> tempStack = new Stack<EffectStack>();

        /// <summary>
        /// The static global event and ItemsUpdatedEvent always fire at once; only the visual end
        /// event is either raised now or recorded into the top batch.
        /// </summary>
        private void OnItemsUpdate(int pId, int pCount, GameObject pObject, StatisticTag pStatisticTag, DisplayType _type = DisplayType.Normal, bool _isFirstItem = false)
        {
            OnGlobalItemsUpdate.Execute(pId, pCount, pObject, pStatisticTag);
            if (ItemsUpdatedEvent != null)
            {
                ItemsUpdatedEvent(pId, pCount, pStatisticTag);
            }
            if (!delayEffects)
            {
                if (ItemUpdatedEventEnd != null)
                {
                    ItemUpdatedEventEnd(pId, pCount, pObject, _type, _isFirstItem);
                }
            }
            else
            {
                tempStack.Peek().Stack.Add(new OnItemUpdateStack(pId, pCount, pObject, _type, _isFirstItem));
            }
        }

        /// <summary>
        /// Each call must be matched by EffectDelayEnd; until then every visual event is buffered.
        /// </summary>
        public void EffectDelayBegin()
        {
            tempStack.Push(new EffectStack());
        }

        /// <summary>
        /// Pops the batch without firing it; unless the caller passes it to EffectDelayExecute, its
        /// effects are dropped. Popping an empty Stack&lt;T&gt; throws InvalidOperationException.
        /// </summary>
        public EffectStack EffectDelayEnd()
        {
            return tempStack.Pop();
        }

        /// <summary>
        /// Replays the batch in order through this instance's ItemUpdatedEventEnd, even for records
        /// that another instance buffered.
        /// </summary>
        public void EffectDelayExecute(EffectStack _stack)
        {
            if (ItemUpdatedEventEnd != null)
            {
                foreach (OnItemUpdateStack it in _stack.Stack)
                {
                    ItemUpdatedEventEnd(it.ID, it.Count, it.Object, it.Type, it.IsFirstItem);
                }
            }
        }
        #endregion
        
        #region IAP
        
        public static event Action<VirtualGood> OnGlobalPurchased;

        /// <summary>
        /// An unknown SKU is logged and ignored. NoCheck means storage capacity can never block a
        /// purchased grant. Windows close, the buy is recorded and the player saved before
        /// OnGlobalPurchased fires.
        /// </summary>
        public static void Purchase(string _sku)
        {
            VirtualGood good = BankBundles.getBySKU(_sku);
            if (good == null)
            {
                Debug.LogError("Not found good for " + _sku);
                return;
            }
			
            Mimenia.SDK.Player.Current.Items.AddItem(good.id, good.amount, null, StatisticTag.PURCHASE, ProcessMethod.NoCheck);
            GUIManager.Instance.CloseAllWindows();
            BankBundles.AddBuy(_sku);
            Mimenia.SDK.Player.Current.Save();
            OnGlobalPurchased.Execute(good);
        }

        #endregion

        #region Get

        /// <summary>
        /// The name is resolved through the database, not by scanning storages; an unknown name
        /// yields null.
        /// </summary>
        public Item GetItem(string _name)
        {
            ItemData data = ItemDatabase.instance.GetByName(_name);
            return data == null ? null : GetItem(data.id);
        }

        /// <summary>
        /// Routed through the storage binding; unlike GetItemForced, it creates no entry.
        /// </summary>
        public Item GetItem(int _id)
        {
            return GetStorage(_id).GetItem(_id);
        }

        [NotNull]
        protected Item GetItemForced(int _id)
        {
            return GetStorage(_id).GetItemForced(_id);
        }

        [Obsolete("Use GetItems() instead")]
        public List<Item> GetItemTypesByCategory(ItemCategory _category)
        {
            return GetItems(_category);
        }
        
        /// <summary>
        /// Only storages whose mask includes the category are searched. An item of this category
        /// that fell back to Storages[0] without its bit set is not returned.
        /// </summary>
        [NotNull]
        public List<Item> GetItems(ItemCategory _category)
        {
            List<Item> res = new List<Item>();
            foreach (Storage storage in Storages)
            {
                if ((storage.CategoryMask & 1 << (byte)_category) > 0)
                {
                    res.AddRange(storage.GetItems(_category));
                }
            }
            return res;
        }

        /// <summary>
        /// The id must lie inside 0..maxID. When Truncate shortens the add, the events still report
        /// the requested _count. isFirstItem is read before the flag is set, and adding experience
        /// triggers PlayerExperience.check().
        /// </summary>
        public bool AddItem(int _id, int _count, GameObject _object, StatisticTag _statisticTag, ProcessMethod _method = ProcessMethod.Reject, DisplayType _display = DisplayType.Normal)
        {
            if (!shownItems.IsInRange(_id))
            {
                Debug.LogError("Item with ID " + _id + " is out of bounds");
                return false;
            }

            if (!GetStorage(_id).Add(_id, _count, _method))
            {
                return false;
            }

            bool isFirstItem = !shownItems[_id];
            shownItems[_id] = true;
            
            OnItemsUpdate(_id, _count, _object, _statisticTag, _display, isFirstItem);
            if (_id == ItemDatabase.instance.expId)
            {
                PlayerExperience.check();
            }
            return true;
        }

        public bool AddItem(IItem _item, GameObject _object, StatisticTag _statisticTag, ProcessMethod _method = ProcessMethod.Reject, DisplayType _display = DisplayType.Normal)
        {
            if (_item == null)
            {
                return false;
            }
            return AddItem(_item.id, _item.Count, _object, _statisticTag, _method, _display);
        }

        /// <summary>
        /// The whole list is checked up front, with the Extend prompt, and then each item is added.
        /// Null or non-positive entries are skipped, and single AddItem results are not checked, so
        /// true only means the up-front check passed.
        /// </summary>
        public bool AddItems(IList<Item> _itemList, GameObject _object, StatisticTag _statisticTag, ProcessMethod _method = ProcessMethod.Reject, DisplayType _display = DisplayType.Normal)
        {
            if (_itemList == null || _itemList.Count == 0)
            {
                return true;
            }
            if (!CanAddItems(_itemList, _method, true))
            {
                return false;
            }
            foreach (Item it in _itemList)
            {
                if (it == null || it.Count <= 0)
                {
                    continue;
                }
                AddItem(it.id, it.Count, _object, _statisticTag, _method, _display);
            }
            return true;
        }

        /// <summary>
        /// The events receive -_count. There is no range check; an out-of-range id goes to
        /// Storages[0] through GetStorage.
        /// </summary>
        public bool RemoveItem(int _id, int _count, GameObject _object, StatisticTag _statisticTag, DisplayType _type = DisplayType.Normal)
        {
            if (!GetStorage(_id).Remove(_id, _count))
            {
                return false;
            }
            OnItemsUpdate(_id, -_count, _object, _statisticTag, _type);
            return true;
        }

        public bool RemoveItem(ItemData _item, int _count, GameObject _object, StatisticTag _statisticTag, DisplayType _type = DisplayType.Normal)
        {
            if (_item == null)
            {
                return false;
            }
            return RemoveItem(_item.id, _count, _object, _statisticTag, _type);
        }

        public bool RemoveItem(Item _item, GameObject _object, StatisticTag _statisticTag, DisplayType _type = DisplayType.Normal)
        {
            if (_item == null)
            {
                return false;
            }
            return RemoveItem(_item.id, _item.Count, _object, _statisticTag, _type);
        }

        /// <summary>
        /// Every entry is checked on its own against the full owned count. Example: owning 5 with
        /// entries of 3 and 3, both checks pass, the second removal fails, and the method still
        /// returns true. A null entry makes CanRemoveItems return false.
        /// </summary>
        public bool RemoveItems(IList<Item> _itemList, GameObject _object, StatisticTag _statisticTag, DisplayType _type = DisplayType.Normal)
        {
            if (_itemList == null)
            {
                return true;
            }
            if (!CanRemoveItems(_itemList))
            {
                return false;
            }
            foreach (Item item in _itemList)
            {
                RemoveItem(item.id, item.Count, _object, _statisticTag, _type);
            }
            return true;
        }

        public int ItemCount(int _id)
        {
            Item item = GetItem(_id);
            return item == null ? 0 : item.Count;
        }

        public int ItemCount(string _name)
        {
            Item item = GetItem(_name);
            return item == null ? 0 : item.Count;
        }

        /// <summary>
        /// True when GetStorageTight finds no storage that would overflow.
        /// </summary>
        public bool CanAddItem(int _id, int _count, ProcessMethod _method = ProcessMethod.Reject)
        {
            return GetStorageTight(_id, _count, _method) == null;
        }

        /// <summary>
        /// When asked, opens UIStorage.Extend for the first storage that would overflow before
        /// returning false.
        /// </summary>
        public bool CanAddItems(IList<Item> _itemList, ProcessMethod _method = ProcessMethod.Reject, bool _showExtentMessage = false)
        {
            Storage storage = GetStorageTight(_itemList, _method);
            if (storage == null)
            {
                return true;
            }
            if (_showExtentMessage)
            {
                UIStorage.Extend(storage);
            }
            return false;
        }

        /// <summary>
        /// A zero or negative count always passes, since ItemCount is never negative.
        /// </summary>
        public bool CanRemoveItem(int _id, int _count)
        {
            return ItemCount(_id) >= _count;
        }

        public bool CanRemoveItem(Item _item)
        {
            return _item != null && CanRemoveItem(_item.id, _item.Count);
        }

        public bool CanRemoveItems(IList<Item> _itemList)
        {
            if (_itemList == null)
            {
                return true;
            }
            foreach (Item item in _itemList)
            {
                if (!CanRemoveItem(item))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Shortfall clamped at zero. Example: needing 10 and owning 4 gives 6; owning 12 gives 0.
        /// </summary>
        public int NotEnought(int _id, int _count)
        {
            int count = _count - ItemCount(_id);
            return count > 0 ? count : 0;
        }

        public int NotEnought(Item _item)
        {
            return _item == null ? 0 : NotEnought(_item.id, _item.Count);
        }

        /// <summary>
        /// Walks the list backwards, so the shortfalls come out in reverse order. Returns null when
        /// nothing is missing, and each entry is checked on its own against the owned count.
        /// </summary>
        [CanBeNull]
        public List<Item> NotEnought(IList<Item> _itemList)
        {
            List<Item> boughtResources = null;
            for (int i = _itemList.Count - 1; i >= 0; i--)
            {
                Item item = _itemList[i];
                int count = item.Count - ItemCount(item.id);
                if (count > 0)
                {
                    if (boughtResources == null)
                    {
                        boughtResources = new List<Item>(i + 1);
                    }
                    boughtResources.Add(new Item(item.id, count));
                }
            }
            return boughtResources;
        }

        #endregion

        /// <summary>
        /// Clears every storage and every shown flag ahead of Deserialize; _data is not read here.
        /// </summary>
        public override void BeforeDeserialize(JsonObject _data)
        {
            foreach (Storage storage in Storages)
            {
                storage.Clear();
            }
            
            if (shownItems != null)
            {
                for (int i = shownItems.Length - 1; i >= 0; i--)
                {
                    shownItems[i] = false;
                }
            }
        }

        /// <summary>
        /// Steps run in this order: clear, stash each saved storage by tag, restore all sizes,
        /// apply the legacy "lv" and "i" keys, and add storage items or defaults. Shown flags are
        /// rebuilt last.
        /// </summary>
        public override void Deserialize(JsonObject _data)
        {
            // clear
            foreach (Storage storage in Storages)
            {
                storage.Clear();
            }

            // storages
            JsonArray storagesData = JSONHelper.Get<JsonArray>(_data, "st");
            if (storagesData != null)
            {
                for (int i = storagesData.Count - 1; i >= 0; i--)
                {
                    // Saved storages are matched by name tag, not by position. A storage absent
                    // from the save keeps null pending data, and an unknown tag is only logged.
                    JsonObject it = (JsonObject) storagesData[i];

                    string storageTag = JSONHelper.Get<string>(it, "n");
                    Storage foundStorage = Array.Find(Storages, _storage => _storage.StorageName.Tag == storageTag);
                    if (foundStorage != null)
                    {
                        foundStorage.BeforeDeserialize(it);
                    }
                    else
                    {
                        Debug.LogError("Storage with tag " + storageTag + " not found");
                    }
                }
            }
            // parse storages without items
            foreach (Storage storage in Storages)
            {
                storage.DeserializeStorage();
            }
            
            // old backup save system
            int capacity = JSONHelper.Get(_data, "lv", -1);
            // The legacy level applies only to Storages[0] and overrides the level that
            // DeserializeStorage just restored for it.
            if (capacity >= 0)
            {
                Storages[0].Size.Level = capacity;
            }

            // old backup save system
            JsonArray itemsList = JSONHelper.Get<JsonArray>(_data, "i");
            // Clear also drops each storage's pending data, so when both "i" and "st" are present,
            // the later DeserializeItems calls add nothing and the flat list wins.
            if (itemsList != null)
            {
                foreach (Storage storage in Storages)
                {
                    storage.Clear();
                }
                
                foreach (JsonObject item in itemsList)
                {
                    Item it = new Item(item);
                    if (it.Data)
                    {
                        GetStorage(it.id).Add(it.id, it.Count, ProcessMethod.NoCheck);
                    }
                }
            }

            // storages
            if (storagesData != null)
            {
                // deserialize storages' items
                foreach (Storage storage in Storages)
                {
                    storage.DeserializeItems();
                }
            }
            else if (itemsList == null)
            {
                // no storages nor flat item list provided - add default one
                foreach (Item item in itemsDefault)
                {
                    GetStorage(item.id).Add(item, ProcessMethod.NoCheck);
                }
            }

            JsonArray shown = JSONHelper.Get<JsonArray>(_data, "s");
            // Without saved flags, the experience, bank and basic currency ids and every item now
            // held are marked as shown.
            if (shown == null || shown.Count == 0)
            {
                shownItems[ItemDatabase.instance.expId] = true;
                shownItems[ItemDatabase.instance.bankCurrencyId] = true;
                shownItems[ItemDatabase.instance.basicCurrencyId] = true;
                foreach (Storage storage in Storages)
                {
                    foreach (Item item in storage.GetItems())
                    {
                        shownItems[item.id] = true;
                    }
                }
            }
            else
            {
                foreach (object i in shown)
                {
                    // Saved ids outside the cache range are ignored.
                    int id = i.Cast(0);
                    if (shownItems.IsInRange(id))
                    {
                        shownItems[id] = true;
                    }
                }
            }
        }

        /// <summary>
        /// Writes only "st" and "s", with shown ids in descending order, so the legacy "lv" and "i"
        /// branches of Deserialize never see data produced here.
        /// </summary>
        public override JsonObject Serialize()
        {
            JsonObject list = new JsonObject();

            JsonArray storages = new JsonArray();
            foreach (Storage storage in Storages)
            {
                storages.Add(storage.Serialize());
            }

            list["st"] = storages;
            
            JsonArray arr = new JsonArray(shownItems.Length);
            for (int i = shownItems.Length - 1; i >= 0; i--)
            {
                if (shownItems[i])
                {
                    arr.Add(i);
                }
            }
            list["s"] = arr;
            return list;
        }

        /// <summary>
        /// Ids outside the binding array fall back to Storages[0].
        /// </summary>
        [NotNull]
        public Storage GetStorage(int _itemId)
        {
            if (storageBindings.IsInRange(_itemId))
            {
                return storageBindings[_itemId];
            }
            else
            {
                return Storages[0];
            }
        }

        /// <summary>
        /// A null or empty tag, or one that matches no storage, returns Storages[0].
        /// </summary>
        public Storage GetStorage(string _tag = null)
        {
            return string.IsNullOrEmpty(_tag) 
                ? Storages[0] 
                : Array.Find(Storages, _storage => _storage.StorageName.Tag == _tag) ?? Storages[0];
        }

        /// <summary>
        /// Gets storage if it reached full capacity, or null
        /// </summary>
        [CanBeNull]
        public Storage GetStorageTight(int _id, int _count, ProcessMethod _method = ProcessMethod.Reject)
        {
            // Wraps Storage.CanAdd, which can append a zero-count entry through GetItemForced.
            Storage storage = GetStorage(_id);
            return storage.CanAdd(_id, _count, _method) ? null : storage;
        }

        /// <summary>
        /// Gets storage if it reached full capacity, or null
        /// </summary>
        [CanBeNull]
        public Storage GetStorageTight(IList<Item> _itemsAdding, ProcessMethod _method = ProcessMethod.Reject)
        {
            // NoCheck or a null list never overflows.
            if (_itemsAdding == null || _method == ProcessMethod.NoCheck)
            {
                return null;
            }
            int[] countsToStorages = new int[Storages.Length];
            foreach (Item item in _itemsAdding)
            {
                if (item == null || item.IsWeightless)
                {
                    continue;
                }
                int storageIndex = Array.IndexOf(Storages, GetStorage(item.id));
                // Under Reject each storage's demand is the sum of the counts; otherwise each item
                // adds 1, since truncation needs only one free unit.
                countsToStorages[storageIndex] += _method == ProcessMethod.Reject ? item.Count : 1; // when truncate we only need 1 or fail
            }
            for (int i = 0; i < countsToStorages.Length; i++)
            {
                Storage storage = Storages[i];
                int itemCountRequiredForStorage = countsToStorages[i];
                // Compares against Size, not MaxCapacity, and returns the first over-full storage
                // in array order. Example: Size 50, CurrentAmount 48 and two items of 2 give 52
                // under Reject, which is tight, but 50 under Truncate, which passes.
                if (itemCountRequiredForStorage > 0 
                    && storage.CurrentAmount + itemCountRequiredForStorage > storage.Size)
                {
                    return storage;
                }
            }
            return null;
        }

        public void RecalcStorage(int _capacity)
        {
            // Scales the capacity to 70% and rounds up, so 100 becomes 70 and 15 becomes 11.
            _capacity = Mathf.CeilToInt(_capacity * 0.7f);
            foreach (Storage storage in Storages)
            {
                // Levels only ever go up, until Size reaches the larger of the items held and the
                // scaled capacity. The loop ends only if raising Level eventually makes Size reach
                // that value.
                int needSize = Mathf.Max(storage.CurrentAmount, _capacity);
                while (storage.Size < needSize)
                {
                    storage.Size.Level++;
                }
            }
        }
    }
}
