using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Null-safe delegate calls, list helpers and coroutine helpers shared by the whole game.
/// </summary>
public static class CoreExtensions
{
    public static void Execute(this Action _action)
    {
        if (_action != null) _action();
    }

    public static void Execute<T>(this Action<T> _action, T _p)
    {
        if (_action != null) _action(_p);
    }

    public static void Execute<T1, T2>(this Action<T1, T2> _action, T1 _p1, T2 _p2)
    {
        if (_action != null) _action(_p1, _p2);
    }

    public static void Execute<T1, T2, T3>(this Action<T1, T2, T3> _action, T1 _p1, T2 _p2, T3 _p3)
    {
        if (_action != null) _action(_p1, _p2, _p3);
    }

    public static void Execute<T1, T2, T3, T4>(this Action<T1, T2, T3, T4> _action, T1 _p1, T2 _p2, T3 _p3, T4 _p4)
    {
        if (_action != null) _action(_p1, _p2, _p3, _p4);
    }

    /// <summary>
    /// Calls every handler and returns true only when all of them return true (also when there
    /// are none).
    /// </summary>
    public static bool Execute<T1, T2>(this Func<T1, T2, bool> _func, T1 _p1, T2 _p2)
    {
        bool result = true;
        if (_func != null)
        {
            foreach (Func<T1, T2, bool> handler in _func.GetInvocationList())
            {
                result &= handler(_p1, _p2);
            }
        }
        return result;
    }

    public static T Get<T>(this IList<T> _list, int _index)
    {
        return _list.Get(_index, default(T));
    }

    public static T Get<T>(this IList<T> _list, int _index, T _defaultValue)
    {
        return _list.IsInRange(_index) ? _list[_index] : _defaultValue;
    }

    public static bool IsInRange<T>(this IList<T> _list, int _index)
    {
        return _list != null && _index >= 0 && _index < _list.Count;
    }

    public static T First<T>(this IList<T> _list, T _defaultValue)
    {
        return _list.Get(0, _defaultValue);
    }

    public static T GetRandom<T>(this IList<T> _list)
    {
        return _list == null || _list.Count == 0 ? default(T) : _list[UnityEngine.Random.Range(0, _list.Count)];
    }

    public static void AddOnce<T>(this List<T> _list, T _item)
    {
        if (!_list.Contains(_item)) _list.Add(_item);
    }

    public static int CountSafe<T>(this ICollection<T> _collection)
    {
        return _collection == null ? 0 : _collection.Count;
    }

    /// <summary>
    /// A shallow copy of the list.
    /// </summary>
    public static List<T> ToList<T>(this List<T> _list)
    {
        return new List<T>(_list);
    }

    /// <summary>
    /// Shuffles the list in place and returns it.
    /// </summary>
    public static List<T> Shuffle<T>(this List<T> _list)
    {
        for (int i = _list.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            T tmp = _list[i];
            _list[i] = _list[j];
            _list[j] = tmp;
        }
        return _list;
    }

    public static TValue GetOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> _dict, TKey _key)
    {
        TValue value;
        return _dict != null && _key != null && _dict.TryGetValue(_key, out value) ? value : default(TValue);
    }

    /// <summary>
    /// Converts between numeric types (as JSON numbers need) and to enums from numbers; gives
    /// _defaultValue for null.
    /// </summary>
    public static T Cast<T>(this object _value, T _defaultValue)
    {
        if (_value is T same) return same;
        if (_value == null) return _defaultValue;
        Type type = typeof(T);
        return (T)(type.IsEnum ? Enum.ToObject(type, Convert.ToInt64(_value)) : Convert.ChangeType(_value, type, CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Runs _action after _delay seconds of game time, or on the next frame for no delay. Nothing
    /// runs when the host is inactive or disabled before then.
    /// </summary>
    public static void CallTimeout(this MonoBehaviour _host, Action _action, float _delay = 0)
    {
        _host.StartCoroutineSafe(CallTimeoutRoutine(_action, _delay));
    }

    private static IEnumerator CallTimeoutRoutine(Action _action, float _delay)
    {
        yield return _delay > 0 ? new WaitForSeconds(_delay) : null;
        _action.Execute();
    }

    /// <summary>
    /// Starts the routine only when the host exists and is active; returns null otherwise.
    /// </summary>
    public static Coroutine StartCoroutineSafe(this MonoBehaviour _host, IEnumerator _routine)
    {
        if (_host == null || !_host.gameObject.activeInHierarchy) return null;
        return _host.StartCoroutine(_routine);
    }

    /// <summary>
    /// Stops the routine held in _handle, if any, and starts the new one in its place.
    /// </summary>
    public static Coroutine StartCoroutine(this MonoBehaviour _host, IEnumerator _routine, ref Coroutine _handle)
    {
        if (_handle != null)
        {
            _host.StopCoroutine(_handle);
        }
        _handle = _host.StartCoroutineSafe(_routine);
        return _handle;
    }
}
