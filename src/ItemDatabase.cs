using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// All item kinds of the game, looked up by id, and the entity data of the game (EntityDatabase).
/// </summary>
public class ItemDatabase : MonoBehaviour
{
    public static ItemDatabase instance;

    public List<ItemData> entries = new List<ItemData>();
    public List<EntityData> entities = new List<EntityData>();
    public int expId;
    public int basicCurrencyId;
    public int bankCurrencyId;
    public ItemData secondaryCurrency;
    [Tooltip("Names of the item tags; ItemData.TagMask has one bit per tag")]
    public string[] Tags = new string[0];

    private ItemData[] byId;

    /// <summary>
    /// The largest id among the entries.
    /// </summary>
    public int maxID => byId.Length - 1;

    public ItemData exp => this[expId];
    public ItemData basicCurrency => this[basicCurrencyId];
    public ItemData bankCurrency => this[bankCurrencyId];

    /// <summary>
    /// The entry with that id, or null for an unknown id (-1 included).
    /// </summary>
    public ItemData this[int _id] => _id >= 0 && _id < byId.Length ? byId[_id] : null;

    public ItemData GetByName(string _name)
    {
        return entries.Find(_e => _e.name == _name);
    }

    private void Awake()
    {
        instance = this;
        int max = -1;
        foreach (ItemData entry in entries)
        {
            max = Mathf.Max(max, entry.id);
        }
        byId = new ItemData[max + 1];
        foreach (ItemData entry in entries)
        {
            byId[entry.id] = entry;
        }
    }
}
