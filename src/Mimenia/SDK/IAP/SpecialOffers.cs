using System;
using Mimenia.SDK.Tools;

namespace Mimenia.SDK.IAP
{
    /// <summary>
    /// The running special offer: begun from the bank's offers, ended by Clocks when Timeout passes.
    /// </summary>
    public static class SpecialOffers
    {
        private static readonly object clocksOwner = new object();

        public static OfferType Offer { get; private set; }

        /// <summary>
        /// Clocks.time at which the running offer ends.
        /// </summary>
        public static long Timeout { get; private set; }

        public static event Action<OfferType, long> OnOfferBegin;
        /// <summary>
        /// Raised instead of OnOfferBegin when an offer begins while another is running.
        /// </summary>
        public static event Action<OfferType, long> OnOfferRefresh;
        public static event Action<long> OnOfferEnd;

        /// <summary>
        /// Starts the first offer whose good was never bought, when none is running.
        /// </summary>
        public static void CheckOffers()
        {
            if (Offer != null)
            {
                return;
            }
            var offer = BankBundles.Offers.Find(_o => BankBundles.GetBuyCount(_o.myGood.tag) == 0);
            if (offer != null)
            {
                Begin(offer);
            }
        }

        public static void Begin(OfferType _offer)
        {
            var running = Offer != null;
            Clocks.Unsubscribe(clocksOwner);
            Offer = _offer;
            Timeout = Clocks.time + _offer.offerTime;
            Clocks.Subscribe(clocksOwner, Timeout, End);
            if (running)
            {
                OnOfferRefresh.Execute(Offer, Timeout);
            }
            else
            {
                OnOfferBegin.Execute(Offer, Timeout);
            }
        }

        public static void End()
        {
            if (Offer == null)
            {
                return;
            }
            Clocks.Unsubscribe(clocksOwner);
            Offer = null;
            OnOfferEnd.Execute(Timeout);
        }
    }
}
