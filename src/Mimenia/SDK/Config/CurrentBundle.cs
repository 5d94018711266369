using System;
using UnityEngine;

namespace Mimenia.SDK.Config
{
    /// <summary>
    /// Version and device text shown in the system info window and sent with support reports.
    /// </summary>
    public static class CurrentBundle
    {
        public static string fullInfo
        {
            get
            {
                var bundle = typeof(CurrentBundle).Assembly.GetName();
                return string.Format("Bundle: {0} {1}\nOS: {2}\nRuntime: {3}\nScreen: {4}x{5}\nLanguage: {6}",
                    bundle.Name, bundle.Version, Environment.OSVersion, Environment.Version,
                    Screen.width, Screen.height, Language.CurrentLanguage);
            }
        }
    }
}
