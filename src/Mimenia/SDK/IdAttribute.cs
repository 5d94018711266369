using System;
using UnityEngine;

namespace Mimenia.SDK
{
    /// <summary>
    /// Marks an int (or int[]) field as an id of an entry of the given database, for the editor.
    /// </summary>
    public class IdAttribute : PropertyAttribute
    {
        public Type databaseType;

        public IdAttribute(Type _databaseType)
        {
            databaseType = _databaseType;
        }
    }
}
