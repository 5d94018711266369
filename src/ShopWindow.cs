using Mimenia.SDK.GUI;
using UnityEngine;

/// <summary>
/// The shop: a window that opens at an entity and shows that entity's hint.
/// </summary>
public class ShopWindow : WindowBase
{
    [SerializeField] private ShopHint hint;

    /// <summary>
    /// Opens the shop at the entity (null for the shop's start page).
    /// </summary>
    public static void Show(EntityData _entity)
    {
        ShopWindow window = GUIManager.Instance.GetWindow<ShopWindow>();
        if (window.Open())
            window.hint.Init(_entity);
    }
}
