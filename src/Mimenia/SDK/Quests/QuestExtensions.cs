using System.Collections.Generic;
using Mimenia.SDK.Items;

namespace Mimenia.SDK.Quests
{
    public static class QuestExtensions
    {
        /// <summary>
        /// New Items with the ids and counts of the list.
        /// </summary>
        public static List<Item> ToItems<T>(this IList<T> _list) where T : IItem
        {
            List<Item> items = new List<Item>(_list.Count);
            foreach (T item in _list)
            {
                items.Add(new Item(item.id, item.Count));
            }
            return items;
        }
    }
}
