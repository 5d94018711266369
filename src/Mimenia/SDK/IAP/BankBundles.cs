using System;
using System.Collections.Generic;

namespace Mimenia.SDK.IAP
{
    /// <summary>
    /// A bank bundle: the store sku (tag), the item and amount it gives, and the store's price text.
    /// </summary>
    [Serializable]
    public class VirtualGood
    {
        public string tag;
        public int id;
        public int amount;
        public string price;
    }

    /// <summary>
    /// A special offer: myGood, shown against the bank's baseGood as sale percent off, for offerTime
    /// seconds.
    /// </summary>
    [Serializable]
    public class OfferType
    {
        public VirtualGood myGood;
        public VirtualGood baseGood;
        public int sale;
        public long offerTime;

        public string _baseTag => baseGood.tag;
    }

    /// <summary>
    /// The bank's goods and special offers, registered by the bank window (UIBank) when it awakes,
    /// and the purchases made.
    /// </summary>
    public static class BankBundles
    {
        public static readonly List<VirtualGood> Goods = new List<VirtualGood>();
        public static readonly List<OfferType> Offers = new List<OfferType>();

        private static readonly Dictionary<string, int> buys = new Dictionary<string, int>();

        /// <summary>
        /// The bank good or the offer good sold under that sku; null when none.
        /// </summary>
        public static VirtualGood getBySKU(string _sku)
        {
            return Goods.Find(_g => _g.tag == _sku) ?? Offers.Find(_o => _o.myGood.tag == _sku)?.myGood;
        }

        public static void AddBuy(string _sku)
        {
            buys[_sku] = GetBuyCount(_sku) + 1;
        }

        public static int GetBuyCount(string _sku)
        {
            return buys.GetValueOrDefault(_sku);
        }
    }
}
