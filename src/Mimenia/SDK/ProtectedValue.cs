using System;
using UnityEngine;

namespace Mimenia.SDK
{
    /// <summary>
    /// An int kept masked in memory (value XOR a per-value key), so it cannot be found and edited by
    /// scanning memory for the plain number. The default value is 0.
    /// </summary>
    [Serializable]
    public struct ProtectedValue
    {
        private static readonly System.Random keys = new System.Random();

        [SerializeField] private int masked;
        [SerializeField] private int key;

        public ProtectedValue(int _value)
        {
            key = keys.Next(int.MinValue, int.MaxValue);
            masked = _value ^ key;
        }

        public int count
        {
            get { return masked ^ key; }
        }

        public static explicit operator int(ProtectedValue _value)
        {
            return _value.count;
        }

        public static explicit operator ProtectedValue(int _value)
        {
            return new ProtectedValue(_value);
        }
    }
}
