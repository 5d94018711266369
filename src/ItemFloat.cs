/*
 * Holds an item type with a fractional amount, so values can be scaled or accumulated before
 * becoming whole Item amounts through Floor, Ceil or Round. The integer Count view rounds
 * CountFloat. Equality looks only at the item data, so item-to-item arithmetic needs matching
 * data.
 */
using UnityEngine;
using UnityEngine.Serialization;
using Mimenia.SDK.Items;

[System.Serializable]
public struct ItemFloat : IItem
{
    [Tooltip("Данные ресурса"), SerializeField, FormerlySerializedAs("Data")] private ItemData data;
    [Tooltip("Количество"), FormerlySerializedAs("Count")] public float CountFloat;
    public ItemFloat(Item _item)
    {
        data = _item.Data;
        CountFloat = _item.Count;
    }

    public ItemFloat(ItemFloat _item)
    {
        data = _item.Data;
        CountFloat = _item.Count;
    }

    public ItemFloat(ItemData _data, float _count)
    {
        data = _data;
        CountFloat = _count;
    }

    public int id
    {
        set
        {
            // Replaces the data with the database entry for that id; the id is not stored anywhere
            // else.
            Data = ItemDatabase.instance[value];
        }
        get
        {
            if (Data == null) return -1;
            return Data.id;
        }
    }

    public int Count
    {
        get
        {
            // Unity rounds halves to the even integer, so 2.5 gives 2 and 3.5 gives 4.
            return Mathf.RoundToInt(CountFloat);
        }
        set
        {
            CountFloat = value;
        }
    }
    public ItemData Data
    {
        get
        {
            return data;
        }
        set
        {
            data = value;
        }
    }
    public string name
    {
        get
        {
            return Data == null ? "NULL" : Data.name;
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
    public override bool Equals(object obj)
    {
        if (obj == null && Data == null) return true;
        // Only the data is compared, never the amount; an Item with the same data also counts as
        // equal here.
        if (obj is ItemFloat f) return Data == f.Data;
        var i = obj as Item;
        if (i != null)
            return Data == i.Data;
        return false;
    }
    public static bool operator ==(ItemFloat f1, ItemFloat f2)
    {
        return f1.Data == f2.Data;
    }
    public static bool operator !=(ItemFloat f1, ItemFloat f2)
    {
        return !(f1 == f2);
    }
    public static ItemFloat operator +(ItemFloat _left, ItemFloat _right)
    {
        if (_left == _right)
        {
            // The struct arrives as a copy, so the caller's value changes only if it assigns the
            // result. The sum goes through the rounded Count, so 1.4 + 1.4 gives 2, not 2.8.
            _left.Count += _right.Count;
            return _left;
        }
        else
        {
            // On mismatched data the left operand comes back unchanged after the log.
            Debug.LogError("Can't add " + _right.SaveName + " to " + _left.SaveName);
            return _left;
        }
    }
    public static ItemFloat operator -(ItemFloat _left, ItemFloat _right)
    {
        if (_left == _right)
        {
            _left.Count -= _right.Count;
            return _left;
        }
        else
        {
            Debug.LogError("Can't remove " + _right.SaveName + " from " + _left.SaveName);
            return _left;
        }
    }
    public static ItemFloat operator +(ItemFloat _i1, float _value)
    {
        // The scalar operators act on CountFloat directly and keep the fraction, unlike the
        // item-to-item ones.
        _i1.CountFloat += _value;
        return _i1;
    }
    public static ItemFloat operator -(ItemFloat _i1, float _value)
    {
        _i1.CountFloat -= _value;
        return _i1;
    }
    public static ItemFloat operator *(ItemFloat _i1, float _value)
    {
        _i1.CountFloat *= _value;
        return _i1;
    }
    public static ItemFloat operator /(ItemFloat _i1, float _value)
    {
        _i1.CountFloat /= _value;
        return _i1;
    }
    public override int GetHashCode()
    {
        return Data == null ? 0 : Data.GetHashCode();
    }
    public string SaveName
    {
        get
        {
            return id.ToString();
        }
    }
    public ItemFloat Clone()
    {
        return new ItemFloat(this);
    }
    public Item Floor()
    {
        // Floor and Ceil work from CountFloat, so 2.3 gives 2 and 3 respectively.
        return new Item(Data, Mathf.FloorToInt(CountFloat));
    }
    public Item Ceil()
    {
        return new Item(Data, Mathf.CeilToInt(CountFloat));
    }
    public Item Round()
    {
        return new Item(Data, Mathf.RoundToInt(this.Count));
    }
}
