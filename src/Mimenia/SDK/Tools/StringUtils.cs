/*
 * Percent-encodes a string for a URL component through Uri.EscapeDataString.
 */
using System;

namespace Mimenia.SDK.Tools
{
    public static class StringUtils
    {
        public static string EscapeURL(this string _s)
        {
            return Uri.EscapeDataString(_s);
        }
    }
}
