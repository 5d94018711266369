/*
 * Describes an item whose amount is an Expression and turns it into concrete Item instances on
 * demand. AsItem evaluates Count with the given arguments on every call, and AsItems maps a list
 * to an array, keeping each index.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using UnityEngine;

[Serializable]
public class ItemDynamic
{
    private Item asItem;

    public int id;
    public Expression Count = new Expression("1");

    public ItemDynamic()
    {
    }

    public Item AsItem(params Expression.Arg[] _arguments)
    {
        return new Item(id, Count.EvaluateToInt(_arguments));
    }

    public ItemData Data
    {
        get { return ItemDatabase.instance[id]; }
    }

    public static Item[] AsItems(IList<ItemDynamic> _items, params Expression.Arg[] _arguments)
    {
        var lst = new Item[_items.Count];

        for (var i = _items.Count - 1; i >= 0; i--)
        {
            lst[i] = _items[i].AsItem(_arguments);
        }

        return lst;
    }
}
