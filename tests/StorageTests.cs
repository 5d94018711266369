using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StorageTests : SceneTest
{
    [Fact]
    public void StorageWindowListsTheItemsOfItsFirstMatchingCategory()
    {
        Scene.Database(Scene.Item(3, "wheat", ItemCategory.Crop), Scene.Item(4, "milk", ItemCategory.AnimalProduct));
        var player = Scene.Player(("barn", 50, new[] { ItemCategory.Crop, ItemCategory.AnimalProduct }));
        var window = Scene.Window<UIStorage>();
        Scene.ListOf<ItemPrefab>(Scene.Get<GUIList>(window, "items"));
        Scene.ListOf<TabItem>(Scene.Get<GUIList>(window, "tabs"));
        Scene.Set(window, "Categories", new[]
        {
            new StorageCategories { Name = "crops", Filters = new[] { new StorageCategories.Filter { ItemFilter = 1 << (int)ItemCategory.Crop, IncludeUntagged = true } } },
            new StorageCategories { Name = "milk", Filters = new[] { new StorageCategories.Filter { ItemFilter = 1 << (int)ItemCategory.AnimalProduct, IncludeUntagged = true } } },
        });
        Scene.Start();
        player.LoadLocal();
        player.Items.AddItem(3, 5, null, StatisticTag.NONE);
        player.Items.AddItem(4, 2, null, StatisticTag.NONE);

        UIStorage.Show(null);
        Host.Run(1);

        var shown = Scene.Get<GUIList>(window, "items").entries.Where(_e => _e.gameObject.activeSelf).Cast<ItemPrefab>().ToList();
        Assert.Single(shown);
        Assert.Equal(3, shown[0].EntryID);
    }
}
