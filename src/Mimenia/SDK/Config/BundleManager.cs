namespace Mimenia.SDK.Config
{
    public static class BundleManager
    {
        /// <summary>
        /// The community page, opened from the settings and when the Facebook group page can't be.
        /// </summary>
        public static string forumLink = "http://studio.example/forum";
    }
}
