using System;
using Mimenia.SDK.Plugins;
using UnityEngine;

namespace Mimenia.SDK.Items
{
    /// <summary>
    /// Anything that names an item kind and a count.
    /// </summary>
    public interface IItem
    {
        int id { get; }
        int Count { get; }
    }

    /// <summary>
    /// How an item change is shown.
    /// </summary>
    [Flags]
    public enum DisplayType
    {
        None = 0,
        Normal = 1,
        Drop = 2,
        Force = 4,
        Default = Normal
    }

    /// <summary>
    /// Capacity rule of an add. Reject refuses an add that does not fit, Truncate stores what fits,
    /// NoCheck ignores capacity. The other names are aliases of these three.
    /// </summary>
    public enum ProcessMethod
    {
        Reject = 0,
        Truncate = 1,
        NoCheck = 2,
        Add = Reject,
        AddLocal = Reject,
        Take = Reject,
        Provide = NoCheck
    }

    public delegate void PlayerItemsHandler(int _id, int _count, StatisticTag _tag);

    public delegate void PlayerItemsHandlerVisual(int _id, int _count, GameObject _obj, DisplayType _type, bool _isFirstItem);

    public delegate void PlayerItemsHandlerVisualGlobal(Player _player, int _id, int _count, GameObject _obj, DisplayType _type, bool _isFirstItem);

    public static class ItemDescription
    {
        public enum Type
        {
            DEFAULT
        }
    }
}
