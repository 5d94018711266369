// Stands in for the store's billing behind IAPWrapper: answers unpaid unless the host sets Paid.
using System;
using System.Collections.Generic;

namespace Services
{
    public static class Billing
    {
        public static bool Paid;
        public static readonly List<string> Requested = new List<string>();

        public static void Purchase(string _sku, Action<bool> _onResult)
        {
            Requested.Add(_sku);
            _onResult?.Invoke(Paid);
        }
    }
}
