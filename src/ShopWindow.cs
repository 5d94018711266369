using System;

/// <summary>
/// Entry point of the shop: asks whatever shows the shop to open it at the entity.
/// </summary>
public static class ShopWindow
{
    /// <summary>
    /// Raised with the entity the shop should show (null for the shop's start page).
    /// </summary>
    public static event Action<EntityData> OnShow;

    public static void Show(EntityData _entity)
    {
        OnShow.Execute(_entity);
    }
}
