// Stands in for the cross-promotion banner service read by BannerRouterWindow: the banner list and
// its downloaded file, both null when there are no banners.
namespace Services
{
    public static class BannerSource
    {
        public static object Banners;
        public static object File;
    }
}
