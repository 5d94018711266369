using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Tools
{
    /// <summary>
    /// Game clock in Unix seconds. It is read from the wall clock once, at first use, and then
    /// advances with Time.realtimeSinceStartup. A driver object created on first use raises OnTick
    /// once per new second of time and calls back subscriptions whose time has come.
    /// </summary>
    public static class Clocks
    {
        private sealed class Subscription
        {
            public object Owner;
            public long Time;
            public Action Callback;
        }

        private sealed class Driver : MonoBehaviour
        {
            private long lastTick = -1;

            private void Update()
            {
                long now = time;
                if (now != lastTick)
                {
                    lastTick = now;
                    Tick(now);
                }
            }
        }

        private static long startTime = long.MinValue;
        private static Driver driver;
        private static Action onTick;
        private static readonly List<Subscription> subscriptions = new List<Subscription>();

        public static long time
        {
            get
            {
                if (startTime == long.MinValue)
                {
                    startTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - (long)Time.realtimeSinceStartup;
                }
                EnsureDriver();
                return startTime + (long)Time.realtimeSinceStartup;
            }
        }

        public static event Action OnTick
        {
            add
            {
                EnsureDriver();
                onTick += value;
            }
            remove
            {
                onTick -= value;
            }
        }

        /// <summary>
        /// Calls _callback once, on the first tick at or after _time.
        /// </summary>
        public static void Subscribe(object _owner, long _time, Action _callback)
        {
            EnsureDriver();
            subscriptions.Add(new Subscription { Owner = _owner, Time = _time, Callback = _callback });
        }

        public static void Unsubscribe(object _owner)
        {
            subscriptions.RemoveAll(_s => Equals(_s.Owner, _owner));
        }

        /// <summary>
        /// "H:MM:SS", or "M:SS" under an hour; partial seconds round up and negatives show as 0:00.
        /// </summary>
        public static string SecToTime(this float _seconds)
        {
            int total = Mathf.CeilToInt(Mathf.Max(0f, _seconds));
            int hours = total / 3600;
            int minutes = total / 60 % 60;
            int seconds = total % 60;
            return hours > 0
                ? string.Format("{0}:{1:00}:{2:00}", hours, minutes, seconds)
                : string.Format("{0}:{1:00}", minutes, seconds);
        }

        private static void EnsureDriver()
        {
            if (driver == null)
            {
                driver = new GameObject("Clocks").AddComponent<Driver>();
            }
        }

        private static void Tick(long _now)
        {
            onTick.Execute();
            foreach (Subscription subscription in subscriptions.FindAll(_s => _s.Time <= _now))
            {
                // Skipped when an earlier callback of this tick already unsubscribed it.
                if (subscriptions.Remove(subscription))
                {
                    subscription.Callback.Execute();
                }
            }
        }
    }
}
