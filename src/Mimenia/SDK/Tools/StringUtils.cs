using System;

namespace Mimenia.SDK.Tools
{
    public static class StringUtils
    {
        /// <summary>
        /// Percent-encodes every character outside the unreserved set (as Uri.EscapeDataString);
        /// null gives an empty string.
        /// </summary>
        public static string EscapeURL(this string _s)
        {
            return string.IsNullOrEmpty(_s) ? string.Empty : Uri.EscapeDataString(_s);
        }
    }
}
