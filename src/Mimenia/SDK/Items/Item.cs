/*
 * Represents a stack of one item type as a database id plus a count held in a ProtectedValue.
 * Name, icon and category are looked up from ItemDatabase on each access. Unity serializes the
 * fields, and OnAfterDeserialize moves the obsolete data reference into the id. Serialize and
 * Deserialize use a compact JSON form with keys n and c. Equality and the item-to-item operators
 * look only at the item type, IsIdentical also compares counts, and the Boost methods scale counts
 * by a fractional bonus.
 */
using Mimenia.JSON;
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;

namespace Mimenia.SDK.Items
{
    [System.Serializable]
    public class Item : ISerializationCallbackReceiver, IItem, ISerializable<JsonObject>
    {
        /// <summary>
        /// Read only in OnAfterDeserialize, where its id is copied into _id.
        /// </summary>
        [SerializeField, HideInInspector, System.Obsolete]
        private ItemData data;
        [SerializeField, Tooltip("Количество"), FormerlySerializedAs("Count")]
        protected ProtectedValue count;
        [SerializeField, FormerlySerializedAs("dataId"), Tooltip("ID предмета"), Id(typeof(ItemDatabase))]
        protected int _id = -1;
        public Item()
        {
            // Setting Data to null stores -1, so a default Item has no type and a count of 1.
            Data = null;
            Count = 1;
        }
        public Item(int _id, int _pCount)
        {
            this.id = _id;
            Count = _pCount;
        }
        /// <summary>
        /// A null source yields id -1 and count 0; the other item's protected count is read
        /// directly rather than through Count.
        /// </summary>
        public Item(Item _item) : this(_item?.id ?? -1, _item?.count.count ?? 0)
        {
        }
        public Item(ItemData _data, int _count) : this(_data != null ? _data.id : -1, _count)
        {
        }
        /// <summary>
        /// Missing keys fall back to id -1 and count 0, the same defaults Deserialize uses.
        /// </summary>
        public Item(JsonObject _data) : this(JSONHelper.Get<int>(_data, "n", -1), JSONHelper.Get<int>(_data, "c", 0))
        {
        }
        #region Deprecated
        [System.Obsolete("Use Name instead")]
        public string name
        {
            get
            {
                return Name;
            }
        }
        #endregion

        #region Property
        /// <summary>
        /// В data лежат все необходимые данные о ресурсе.
        /// </summary>
        public ItemData Data
        {
            get
            {
                return ItemDatabase.instance[_id];
            }
            set
            {
                _id = value != null ? value.id : -1;
            }
        }
        /// <summary>
        /// Необходимо для отображения интерфейса.
        /// </summary>
        public Sprite Icon
        {
            get
            {
                ItemData _data = Data;
                return _data != null ? _data.icon : null;
            }
        }
        public int Count
        {
            get
            {
                return (int)count;
            }
            set
            {
                count = (ProtectedValue)value;
            }
        }
        public int id
        {
            set
            {
                _id = value;
            }
            get
            {
                return _id;
            }
        }
        public string Name
        {
            get
            {
                // When Data is null the raw id is kept in the text, for example NULL (42).
                return Data == null ? "NULL (" + _id + ")" : Data.name;
            }
        }
        public ItemCategory Category
        {
            get
            {
                return Data == null ? ItemCategory.None : Data.Category;
            }
        }
        public bool IsWeightless
        {
            get
            {
                return Data != null && Data.Weightless;
            }
        }
        #endregion

        public override bool Equals(object obj)
        {
            if (obj == null && Data == null) return true;
            var i = obj as Item;
            if (i != null)
                return Data == i.Data;
            return false;
        }
        public static bool IsIdentical(Item _first, Item _second)
        {
            return _first.id == _second.id && _first.Count == _second.Count;
        }
        public static bool operator ==(Item f1, Item f2)
        {
            // Casting to object avoids recursing into this operator; two nulls are equal, one null
            // is not.
            if ((object)f1 == null || (object)f2 == null) return (object)f1 == null && (object)f2 == null;
            // Counts are ignored, so 3 wood and 5 wood compare equal; IsIdentical compares amounts
            // as well.
            return f1.Data == f2.Data;
        }
        public static bool operator !=(Item f1, Item f2)
        {
            return !(f1 == f2);
        }
        public static Item operator +(Item _left, Item _right)
        {
            if (_left == _right)
            {
                // Mutates and returns the left instance itself, so every reference to it sees the
                // new count.
                _left.Count += _right.Count;
                return _left;
            }
            else
            {
                // Mismatched types leave the left item unchanged apart from the log.
                Debug.LogError("Can't add " + _right.Name + " to " + _left.Name);
                return _left;
            }
        }
        public static Item operator -(Item _left, Item _right)
        {
            if (_left == _right)
            {
                _left.Count -= _right.Count;
                return _left;
            }
            else
            {
                Debug.LogError("Can't remove " + _right.Name + " from " + _left.Name);
                return _left;
            }
        }
        public static Item operator +(Item _i1, int _value)
        {
            // The int operators also change _i1 in place rather than returning a copy.
            _i1.Count += _value;
            return _i1;
        }
        public static Item operator -(Item _i1, int _value)
        {
            _i1.Count -= _value;
            return _i1;
        }
        public override int GetHashCode()
        {
            return Data == null ? 0 : Data.GetHashCode();
        }
        public override string ToString()
        {
            if (Data != null) return Data.name + " x" + Count;
            return "??? x" + Count;
        }
        public Item Clone()
        {
            return new Item(this);
        }
        /// <summary>
        /// Головное уравнение, использовать его для изменения значений (предметов) всех зданий и тд
        /// </summary>
        public static int BoostValue(int _value, float _boost)
        {
            // Only positive boosts apply, and the bonus is truncated toward zero: 10 with 0.25
            // gives 10 + (int)2.5 = 12. A zero or negative boost returns the value as is.
            if (_boost > 0)
            {
                return _value + (int)((_value) * (_boost));
            }
            else
            {
                return _value;
            }
        }
        public static Item BoostItem(Item _item, float _boost, bool _clone)
        {
            // Cloning comes before the early return, so a cloned request returns a new instance
            // even with no boost.
            if (_clone) _item = _item.Clone();
            if (_boost <= 0f) return _item;
            _item.Count = BoostValue(_item.Count, _boost);
            return _item;
        }
        public static Item[] BoostItems(Item[] _items, float _boost, bool _clone)
        {
            if (_items == null) return null;
            // With _clone false, the input array itself is modified and returned.
            var newItems = _clone ? new Item[_items.Length] : _items;
            if (_items.Length == 0) return newItems;
            // With _clone true the loop still runs for a zero boost, so every element is copied.
            if (_boost <= 0f && !_clone) return newItems;
            for (var i = 0; i < _items.Length; i++)
            {
                newItems[i] = BoostItem(_items[i], _boost, _clone);
            }
            return newItems;
        }
        public static List<Item> BoostItems(List<Item> _items, float _boost, bool _clone)
        {
            if (_items == null) return null;
            // The copied list is only a new container; the loop replaces its elements with clones.
            var newItems = _clone ? new List<Item>(_items) : _items;
            if (_items.Count == 0) return newItems;
            if (_boost <= 0f && !_clone) return newItems;
            for (var i = 0; i < _items.Count; i++)
            {
                newItems[i] = BoostItem(_items[i], _boost, _clone);
            }
            return newItems;
        }
        public virtual JsonObject Serialize()
        {
            var js = new JsonObject
            {
                {"n", id},
                {"c", Count}
            };
            return js;
        }
        public virtual void Deserialize(JsonObject _data)
        {
            id = JSONHelper.Get<int>(_data, "n", -1);
            Count = JSONHelper.Get<int>(_data, "c", 0);
        }
        /// <summary>
        /// Do not call it!
        /// </summary>
        public void OnBeforeSerialize() { }
        /// <summary>
        /// Do not call it!
        /// </summary>
        public void OnAfterDeserialize()
        {
            // A valid obsolete reference overrides _id, while a null or negative one leaves the
            // serialized id in place.
            if (data != null && data.id >= 0)
            {
                _id = data.id;
            }
        }
        #region SHORTCUTS
        /// <summary>
        /// The shortcuts read from ItemDatabase.instance, so they throw if no database instance is
        /// set when they are called.
        /// </summary>
        public static ItemData Experience
        {
            get
            {
                return ItemDatabase.instance.exp;
            }
        }
        public static ItemData Coin
        {
            get
            {
                return ItemDatabase.instance.basicCurrency;
            }
        }
        public static ItemData Gem
        {
            get
            {
                return ItemDatabase.instance.bankCurrency;
            }
        }
        public static int ExperienceID
        {
            get
            {
                return ItemDatabase.instance.expId;
            }
        }
        public static int CoinID
        {
            get
            {
                return ItemDatabase.instance.basicCurrencyId;
            }
        }
        public static int GemID
        {
            get
            {
                return ItemDatabase.instance.bankCurrencyId;
            }
        }
        public static ItemData Get(int _id)
        {
            return ItemDatabase.instance[_id];
        }
        #endregion
    }
}
