using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.BannerRouter
{
    /// <summary>
    /// A window with a cross-promotion banner; banners and myFile stay null while the banner source
    /// has none.
    /// </summary>
    public class BannerRouterWindow : WindowBase
    {
        [SerializeField] protected Button bannerButton;

        protected object banners;
        protected object myFile;

        /// <summary>
        /// Reads the banner list and its file from the banner source; unless forced, only while none
        /// is loaded yet.
        /// </summary>
        public void UpdateBanners(bool forced = false)
        {
            if (!forced && banners != null && myFile != null)
                return;
            banners = Services.BannerSource.Banners;
            myFile = Services.BannerSource.File;
        }
    }
}
