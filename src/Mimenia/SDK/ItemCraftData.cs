using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;

namespace Mimenia.SDK
{
    /// <summary>
    /// A recipe: Components make Item in Time seconds, from player Level on.
    /// </summary>
    [Serializable]
    public class ItemCraftData
    {
        public Item Item = new Item();
        public List<Item> Components = new List<Item>();
        public int Level;
        public float Time;
    }
}
