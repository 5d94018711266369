using Mimenia.SDK.Items;
using Services;

namespace Mimenia.SDK
{
    public static class IAPWrapper
    {
        /// <summary>
        /// Asks billing for the sku; only a paid answer credits the good.
        /// </summary>
        public static void Purchase(string _sku)
        {
            Billing.Purchase(_sku, _paid =>
            {
                if (_paid)
                {
                    PlayerItems.Purchase(_sku);
                }
            });
        }
    }
}
