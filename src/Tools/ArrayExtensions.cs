/*
 * Lets arrays call IndexOf by item or by predicate as extension methods; both return -1 when
 * nothing matches.
 */
using System;

namespace Tools
{
    public static class ArrayExtensions
    {
        public static int IndexOf<T>(this T[] _array, T _item)
        {
            return Array.IndexOf(_array, _item);
        }

        public static int IndexOf<T>(this T[] _array, Predicate<T> _match)
        {
            return Array.FindIndex(_array, _match);
        }
    }
}
