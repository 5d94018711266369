/*
 * Stores a bare id and a whole count for serialization. Item data is looked up in the database on
 * access, and the type converts to Item implicitly.
 */
using System.Collections.Generic;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.Serialization;

[System.Serializable]
public class ItemLight : IItem
{
    private Item asItem;

    [SerializeField, FormerlySerializedAs("id")] private int _id;
    [SerializeField, FormerlySerializedAs("Count")] private int count;

    public ItemLight()
    {
    }

    public Item AsItem
    {
        // The Item is built on first access and reused afterwards, so later changes to id or Count
        // do not reach it.
        get { return asItem ?? (asItem = new Item(_id, Count)); }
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
    public int Count
    {
        get
        {
            return count;
        }
        set
        {
            count = value;
        }
    }


    public static implicit operator Item(ItemLight _item)
    {
        // A null ItemLight converts to a null Item.
        if (_item == null) return null;
        return _item.AsItem;
    }

    public ItemData Data
    {
        get { return ItemDatabase.instance[_id]; }
        set
        {
            // Null data stores -1 as the id.
            _id = value != null ? value.id : -1;
        }
    }

    public static Item[] AsItems(IList<ItemLight> _items)
    {
        var lst = new Item[_items.Count];

        for (var i = _items.Count - 1; i >= 0; i--)
        {
            lst[i] = _items[i].AsItem;
        }

        return lst;
    }
}
