// Stands in for the Tapjoy offer wall: whether offers are cached, and how often they were shown.
namespace Mimenia.SDK.Plugins
{
    public static class TapjoyMimenia
    {
        public static bool OffersCached;
        public static int OffersShown;

        public static void ShowOffers()
        {
            OffersShown++;
        }
    }
}
