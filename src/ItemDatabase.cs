using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// All item kinds of the game, looked up by id. The id table is rebuilt whenever the entries list
/// changes size, so entries filled in after Awake are found too.
/// </summary>
public class ItemDatabase : MonoBehaviour
{
    public static ItemDatabase instance;

    public List<ItemData> entries = new List<ItemData>();
    public int expId;
    public int basicCurrencyId;
    public int bankCurrencyId;
    public ItemData secondaryCurrency;
    [Tooltip("Names of the item tags; ItemData.TagMask has one bit per tag")]
    public string[] Tags = new string[0];

    private ItemData[] byId = new ItemData[0];
    private int builtCount = -1;
    private List<ItemData> builtFrom;

    /// <summary>
    /// The largest id among the entries (-1 when there are none).
    /// </summary>
    public int maxID
    {
        get
        {
            Build();
            return byId.Length - 1;
        }
    }

    public ItemData exp => this[expId];
    public ItemData basicCurrency => this[basicCurrencyId];
    public ItemData bankCurrency => this[bankCurrencyId];

    /// <summary>
    /// The entry with that id, or null for an unknown id (-1 included).
    /// </summary>
    public ItemData this[int _id]
    {
        get
        {
            Build();
            return _id >= 0 && _id < byId.Length ? byId[_id] : null;
        }
    }

    public ItemData GetByName(string _name)
    {
        return entries.Find(_e => _e != null && _e.name == _name);
    }

    private void Awake()
    {
        instance = this;
        Build();
    }

    private void Build()
    {
        if (builtFrom == entries && builtCount == entries.Count)
        {
            return;
        }
        builtFrom = entries;
        builtCount = entries.Count;

        int max = -1;
        foreach (ItemData entry in entries)
        {
            if (entry != null && entry.id > max) max = entry.id;
        }
        byId = new ItemData[max + 1];
        foreach (ItemData entry in entries)
        {
            if (entry != null && entry.id >= 0) byId[entry.id] = entry;
        }
    }
}
