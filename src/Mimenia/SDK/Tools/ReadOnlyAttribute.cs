/*
 * A Unity property attribute that holds an optional display name, which is null when none is
 * given.
 */
using UnityEngine;

namespace Mimenia.SDK.Tools
{
    public class ReadOnlyAttribute : PropertyAttribute
    {
        public string DisplayName;

        public ReadOnlyAttribute(string _customName = null)
        {
            DisplayName = _customName;
        }
    }
}
