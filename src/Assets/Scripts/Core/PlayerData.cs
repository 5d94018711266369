using System;
using System.Collections.Generic;
using Mimenia.SDK;

namespace Assets.Scripts.Core
{
    /// <summary>
    /// Extra values saved in the player's save under their own keys. A subscription that is not
    /// global is read back only for the local player, so visiting a friend leaves it alone.
    /// </summary>
    public static class PlayerData
    {
        private sealed class Subscription
        {
            public Func<Player, object> Serialize;
            public Action<Player, JsonObject> Deserialize;
            public bool IsGlobal;
        }

        private static readonly Dictionary<string, Subscription> subscriptions = new Dictionary<string, Subscription>();

        public static void SerializationSubscribe<T>(string _key, Func<Player, T> _onSerialize, Action<Player, T> _onDeserialize, bool _isGlobal)
        {
            subscriptions[_key] = new Subscription
            {
                Serialize = _player => _onSerialize(_player),
                Deserialize = (_player, _data) => _onDeserialize(_player, _data.Get<T>(_key)),
                IsGlobal = _isGlobal
            };
        }

        public static void SerializationUnsubscribe(string _key)
        {
            subscriptions.Remove(_key);
        }

        internal static void Serialize(Player _player, JsonObject _save)
        {
            foreach (KeyValuePair<string, Subscription> pair in subscriptions)
            {
                _save[pair.Key] = pair.Value.Serialize(_player);
            }
        }

        /// <summary>
        /// Each deserializer gets its value, or the default of its type when the save lacks it.
        /// </summary>
        internal static void Deserialize(Player _player, JsonObject _save)
        {
            foreach (Subscription subscription in new List<Subscription>(subscriptions.Values))
            {
                if (subscription.IsGlobal || _player.IsCurrent())
                {
                    subscription.Deserialize(_player, _save);
                }
            }
        }
    }
}
