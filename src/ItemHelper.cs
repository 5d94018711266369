/*
 * Converts fractional item amounts to whole Items by multiplying, then rounding, so 2.4 with
 * multiplier 1.5 becomes 4. Null input gives an empty array.
 */
using System.Collections.Generic;
using Mimenia.SDK.Items;
using UnityEngine;

public static class ItemHelper
{
    public static Item[] Convert(this IList<ItemFloat> _original, float _multiplier = 1f)
    {
        var items = new Item[_original != null ? _original.Count : 0];

        if (_original == null) return items;

        for (var i = _original.Count - 1; i >= 0; i--)
        {
            items[i] = (_original[i] * _multiplier).Round();
        }

        return items;
    }
}
