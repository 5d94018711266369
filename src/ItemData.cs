using Mimenia.SDK.Items;
using UnityEngine;

/// <summary>
/// Item categories. Order matters: None and Currency come first and Recipe ends the non-goods
/// part (callers compare with &lt;= Currency and &lt;= Recipe); storages pick categories by the bit
/// 1 &lt;&lt; category.
/// </summary>
public enum ItemCategory : byte
{
    None,
    Currency,
    Recipe,
    Crop,
    AnimalProduct,
    Material,
    Tool
}

/// <summary>
/// One kind of item. Its name (the asset name) is also its localization tag.
/// </summary>
public class ItemData : DatabaseEntry
{
    public ItemCategory Category;
    [Tooltip("Does not take storage space")]
    public bool Weightless;
    [Tooltip("Player level from which the item is available")]
    public int Level;
    [Tooltip("Value in basic currency")]
    public int BasicPrice;
    [Tooltip("One bit per tag of ItemDatabase.Tags")]
    public int TagMask;

    public override EntryTypes Type
    {
        get { return EntryTypes.Item; }
    }

    /// <summary>
    /// The description is the text of the tag "&lt;name&gt;_info"; the image is the item's icon.
    /// </summary>
    public void GetDecription(ItemDescription.Type _type, out string _description, out Sprite _image)
    {
        _description = Language.Get(name + "_info");
        _image = icon;
    }
}
