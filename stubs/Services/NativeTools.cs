// Stands in for the device calls of the native plugin: quitting the application and opening URLs,
// both recorded.
using System.Collections.Generic;

namespace Mimenia.SDK.Tools
{
    public static class NativeTools
    {
        public static bool QuitRequested;
        public static readonly List<string> OpenedURLs = new List<string>();

        public static void QuitApplication()
        {
            QuitRequested = true;
        }

        public static void OpenURL(string _url)
        {
            OpenedURLs.Add(_url);
        }
    }
}
