using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary>
/// Game-wide shortcuts.
/// </summary>
public static class Extensions
{
    /// <summary>
    /// Which producers of an item to look for.
    /// </summary>
    public enum ProducerType
    {
        Everything
    }

    /// <summary>
    /// Shows where the item is made: the first of the current player's entities with a recipe for
    /// it is brought into view and selected; without one the shop opens, at such a producer kept
    /// in storage when there is one.
    /// </summary>
    public static void ShowProducerDefault(this ItemData _item, ProducerType _type)
    {
        var player = Player.Current;
        if (_item == null || player == null)
            return;

        foreach (var entity in player.Entities.GetEntities<EntityBase>())
        {
            if (!Produces(entity.EntityData, _item))
                continue;
            if (GameCamera.Instance)
            {
                var camera = GameCamera.Instance.transform;
                var target = entity.ViewObjectWorldPosition;
                camera.position = new Vector3(target.x, camera.position.y, target.z);
            }
            var map = entity.GetData<ComponentMapObjectData>();
            if (map != null)
                map.OnObjectSelect();
            return;
        }

        EntityData producer = null;
        foreach (var data in player.Entities.GetEntitiesInStorage(_data => Produces(_data, _item)))
        {
            producer = data;
            break;
        }
        ShopWindow.Show(producer);
    }

    private static bool Produces(EntityData _data, ItemData _item)
    {
        var settings = _data != null ? _data.GetSettings<ComponentJobQueueSettings>() : null;
        if (settings == null || settings.RecipeList == null)
            return false;
        foreach (var recipe in settings.RecipeList)
        {
            if (recipe != null && recipe.Item != null && recipe.Item.id == _item.id)
                return true;
        }
        return false;
    }
}
