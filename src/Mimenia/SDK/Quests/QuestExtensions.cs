using System.Collections.Generic;
using Mimenia.SDK.Items;

namespace Mimenia.SDK.Quests
{
    public static class QuestExtensions
    {
        /// <summary>
        /// New Items with the ids and counts of the list (empty for null).
        /// </summary>
        public static List<Item> ToItems<T>(this IList<T> _list) where T : IItem
        {
            List<Item> items = new List<Item>(_list != null ? _list.Count : 0);
            if (_list != null)
            {
                foreach (T item in _list)
                {
                    if (item != null)
                    {
                        items.Add(new Item(item.id, item.Count));
                    }
                }
            }
            return items;
        }
    }
}
