using UnityEngine;

namespace Mimenia.SDK.Items
{
    /// <summary>
    /// Gem prices: goods cost their basic-currency value at CoinsPerGem coins a gem, and a speed-up
    /// costs one gem per started SecondsPerGem seconds.
    /// </summary>
    public static class GamePricing
    {
        private const int CoinsPerGem = 10;
        private const int SecondsPerGem = 60;

        /// <summary>
        /// Gems for _item.Count units, at least 1 for any positive count.
        /// </summary>
        public static int ItemPrice(Item _item)
        {
            if (_item.Count <= 0)
            {
                return 0;
            }
            return Mathf.Max(1, Mathf.CeilToInt(_item.Count * (float)_item.Data.BasicPrice / CoinsPerGem));
        }

        /// <summary>
        /// Gems to finish _seconds of waiting at once; at least 1 while time remains, 0 after.
        /// </summary>
        public static int SpeedUpPrice(long _seconds)
        {
            return _seconds > 0 ? (int)((_seconds + SecondsPerGem - 1) / SecondsPerGem) : 0;
        }
    }
}
