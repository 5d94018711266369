using System.Linq;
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
        var entities = Player.Current.Entities;
        foreach (var entity in entities.GetEntities<EntityBase>())
        {
            if (!Produces(entity.EntityData, _item))
                continue;
            var camera = GameCamera.Instance.transform;
            var target = entity.ViewObjectWorldPosition;
            camera.position = new Vector3(target.x, camera.position.y, target.z);
            entity.GetData<ComponentMapObjectData>().OnObjectSelect();
            return;
        }

        ShopWindow.Show(entities.GetEntitiesInStorage(_data => Produces(_data, _item)).FirstOrDefault());
    }

    private static bool Produces(EntityData _data, ItemData _item)
    {
        var settings = _data.GetSettings<ComponentJobQueueSettings>();
        return settings != null && settings.GetRecipe(_item.id) != null;
    }
}
