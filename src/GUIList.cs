/*
 * Pools list rows cloned from a prefab and keeps them in entries in creation order. Rows are
 * reused by index or by predicate and are hidden rather than destroyed. Clear(amount) keeps the
 * first rows visible, deinits and hides the rest, and can append rows up to the amount.
 * Enumeration yields rows that are active or report IsInitialized.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUIList : MonoBehaviour, IEnumerable<GUIItem>
{
    [SerializeField]
    private Transform prefab;
    [SerializeField]
    private Transform grid;

    /// <summary>
    /// Never shrinks: Clear only hides entries past the kept count.
    /// </summary>
    public List<GUIItem> entries = new List<GUIItem>();

    public GUIItem this[int _index]
    {
        get { return entries.Get(_index, (GUIItem)null); }
    }

    public int Count
    {
        get { return entries.Count; }
    }

    void Awake()
    {
        // Deinits and hides every row already in entries at startup.
        Clear();
    }

    private GUIItem AddItemObject()
    {
        var newItem = Instantiate(prefab);
        newItem.SetParent(transform);
        // SetParent keeps world transform by default, so local scale and position are reset
        // afterwards.
        newItem.localScale = Vector3.one;
        newItem.localPosition = Vector3.zero;

        // The prefab root must carry a GUIItem; the row is activated even if the prefab is stored
        // inactive.
        var newEntry = newItem.GetComponent<GUIItem>();

        newEntry.gameObject.SetActive(true);
        entries.Add(newEntry);

        return newEntry;
    }

    [System.Obsolete("Use GetItem instead")]
    public GUIItem getElement(int _index)
    {
        return GetItem(_index, true);
    }

    public GUIItem GetItem(int _index, bool _createIfNotExists = true)
    {
        GUIItem result;
        // An existing row at the index is reactivated; otherwise a single row is appended at the
        // end of entries.
        if (entries.Count > _index)
        {
            result = entries[_index];
            result.gameObject.SetActive(true);
        }
        else
        {
            result = _createIfNotExists ? AddItemObject() : null;
        }

        if (result != null)
            result.index = _index;

        return result;
    }

    public T GetItem<T>(int _index, bool _createIfNotExists = true) where T : GUIItem
    {
        return (T)GetItem(_index, _createIfNotExists);
    }

    public GUIItem GetItem(System.Predicate<GUIItem> _customCondition = null, bool _createIfNotExists = true)
    {
        // Without a condition the first hidden row is reused, so GetItem() calls after Clear
        // refill rows from the top.
        GUIItem result = _customCondition == null
            ? entries.Find((e) => { return !e.gameObject.activeSelf; })
            : entries.Find(_customCondition);

        if (result == null)
        {
            if (_createIfNotExists)
                result = AddItemObject();
        }
        else
        {
            // A reused row is moved to the last child, where a new row would also be placed.
            result.transform.SetSiblingIndex(result.transform.parent.childCount - 1);
            result.gameObject.SetActive(true);
        }

        // Rows returned by this overload always get index 0.
        if (result != null)
            result.index = 0;

        return result;
    }

    public T GetItem<T>(System.Predicate<GUIItem> _customCondition = null, bool _createIfNotExists = true) where T : GUIItem
    {
        var result = GetItem(_customCondition, _createIfNotExists);

        return (T)result;
    }

    public void Clear()
    {
        Clear(0, false);
    }

    /// <summary>
    /// Keeps the first _amount entries active and deinits and hides the rest. With _addLacking the
    /// entries missing up to _amount are added, active.
    /// </summary>
    public void Clear(int _amount, bool _addLacking = false)
    {
        // diff is taken before _amount is capped. With 3 rows and _amount 5, rows 0 to 2 are shown
        // and, with _addLacking, 2 rows are appended. With _amount 1, row 0 is shown and rows 1
        // and 2 are deinited and hidden.
        int diff = _amount - entries.Count;
        if (entries.Count < _amount)
            _amount = entries.Count;

        for (int i = 0; i < _amount; i++)
            entries[i].gameObject.SetActive(true);

        for (int i = _amount; i < entries.Count; i++)
        {
            var entry = entries[i];
            // Null slots in entries are skipped.
            if (entry != null)
            {
                entry.Deinit();
                entry.gameObject.SetActive(false);
            }
        }

        if (_addLacking && diff > 0)
        {
            for (int i = 0; i < diff; i++)
            {
                AddItemObject();
            }
        }
    }

    #region IEnumerable

    public IEnumerator<GUIItem> GetEnumerator()
    {
        if (entries.Count == 0)
            yield break;

        for (int i = 0; i < entries.Count; i++)
        {
            if (entries[i].gameObject.activeSelf || entries[i].IsInitialized)
                yield return entries[i];
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    #endregion
}
