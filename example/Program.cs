/*
 * Builds a small storage-window scene and checks it from the outside. Everything is created under
 * an inactive "Scene" object: an item database of seven entries, a player object with item,
 * entity, task and quest components and two storages, and an interface whose UIStorage window gets
 * its lists, bar, texts, buttons and load-goods panel by field name through Host.SetField. Only
 * then is the scene activated and stepped. Items are added, the first storage is shown, the switch
 * button is pressed, and the window is printed after each of the two-second runs.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part: builds what the game's scene holds (the item database, the player with two
/// storages, the interface with the storage window), runs frames, opens the storage window, presses
/// its switch button and prints what the window shows.
/// </summary>
public static class Program
{
    /// <summary>
    /// Parent of the list prefabs; it is deactivated first thing, so templates made under it stay
    /// inactive in the hierarchy instead of showing as live interface entries.
    /// </summary>
    private static readonly Transform assets = new GameObject("Assets").transform;

    public static int Main()
    {
        assets.gameObject.SetActive(false);
        var scene = new GameObject("Scene");
        // Kept inactive while references are filled in, so the components start only after every
        // field they use is set.
        scene.SetActive(false);

        var db = Child<ItemDatabase>(scene.transform, "Items");
        db.entries = new List<ItemData>
        {
            Item(0, "exp", ItemCategory.None), Item(1, "coins", ItemCategory.Currency), Item(2, "gems", ItemCategory.Currency),
            Item(3, "wheat", ItemCategory.Crop), Item(4, "corn", ItemCategory.Crop), Item(5, "milk", ItemCategory.AnimalProduct),
            Item(6, "plank", ItemCategory.Material)
        };
        // The coins entry (index 1) becomes the secondary currency; below, the basic currency id 1
        // and the bank currency id 2 match the ids given to coins and gems above.
        Host.SetField(db, "secondaryCurrency", db.entries[1]);
        Host.SetField(db, "Tags", new string[0]);
        Host.SetField(db, "basicCurrencyId", 1);
        Host.SetField(db, "bankCurrencyId", 2);

        var playerObject = Child<Player>(scene.transform, "Player").gameObject;
        var items = playerObject.AddComponent<PlayerItems>();
        playerObject.AddComponent<PlayerEntities>();
        playerObject.AddComponent<PlayerTasks>();
        playerObject.AddComponent<PlayerQuests>();
        // Each mask sets one bit per category index: the barn covers Crop and AnimalProduct, which
        // wheat, corn and milk belong to, while the warehouse covers only Material, which plank
        // belongs to.
        items.Storages = new[]
        {
            Storage("barn", 1 << (int)ItemCategory.Crop | 1 << (int)ItemCategory.AnimalProduct),
            Storage("warehouse", 1 << (int)ItemCategory.Material)
        };

        var gui = Child<GUIManager>(scene.transform, "GUI");
        gui.gameObject.AddComponent<Canvas>();
        var window = Child<UIStorage>(gui.transform, "Storage");
        var storageList = Child<GUIList>(window.transform, "items");
        Host.SetField(storageList, "prefab", ItemPrefab().transform);
        var tabs = Child<GUIList>(window.transform, "tabs");
        Host.SetField(tabs, "prefab", TabPrefab().transform);
        var bar = Child<UIValueSlider>(window.transform, "bar");
        var barText = Child<Text>(bar.transform, "text");
        Host.SetField(bar, "text", barText);
        var storeName = Child<Text>(window.transform, "name");
        var switchButton = Child<Button>(window.transform, "switch");
        var loadGoods = Child<UILoadGoods>(window.transform, "loadGoods");
        // Each load-goods button and text field gets a child object named the same as the field.
        foreach (var field in new[] { "sendOrder", "closeButton", "upButton", "downButton" })
            Host.SetField(loadGoods, field, Child<Button>(loadGoods.transform, field));
        foreach (var field in new[] { "itemLoadProgressText", "itemNameText", "emptyText", "priceText" })
            Host.SetField(loadGoods, field, Child<Text>(loadGoods.transform, field));
        Host.SetField(loadGoods, "itemImage", Child<Image>(loadGoods.transform, "itemImage"));
        Host.SetField(window, "extendButton", Child<Button>(window.transform, "extend"));
        Host.SetField(window, "items", storageList);
        Host.SetField(window, "tabs", tabs);
        Host.SetField(window, "progressBar", bar);
        Host.SetField(window, "switchButton", switchButton);
        Host.SetField(window, "storeName", storeName);
        Host.SetField(window, "storeIcon", Child<Image>(window.transform, "icon"));
        Host.SetField(window, "selectBorder", Child<Image>(window.transform, "border"));
        Host.SetField(window, "storeModeSwitch", Child<ModeSwitcher>(window.transform, "mode"));
        Host.SetField(window, "loadGoodsWindow", loadGoods);
        // The window's tabs: one category per storable kind, each with a single filter on its mask
        // that also includes untagged items.
        Host.SetField(window, "Categories", new[]
        {
            Category("crops", 1 << (int)ItemCategory.Crop), Category("animal_products", 1 << (int)ItemCategory.AnimalProduct),
            Category("materials", 1 << (int)ItemCategory.Material)
        });

        scene.SetActive(true);
        // One frame runs on the activated scene before Player.Current is read and the items are
        // added.
        Host.Step();
        var player = Player.Current;
        player.Items.AddItem(3, 12, null, StatisticTag.NONE);
        player.Items.AddItem(4, 7, null, StatisticTag.NONE);
        player.Items.AddItem(5, 3, null, StatisticTag.NONE);
        player.Items.AddItem(6, 9, null, StatisticTag.NONE);

        // Opens the window on the barn, storage 0; the two-second run comes before the first
        // print.
        UIStorage.Show(player.Items.Storages[0]);
        Host.Run(2f);
        Print(window, storeName, barText, storageList);

        // Pressing switch is the only change between the two prints, so the second output shows
        // what the button does to the open window.
        switchButton.onClick.Invoke();
        Host.Run(2f);
        Print(window, storeName, barText, storageList);
        // Exit code 0 only when the window is still open after the switch.
        return window.IsOpened ? 0 : 1;
    }

    private static void Print(UIStorage _window, Text _name, Text _bar, GUIList _list)
    {
        Console.WriteLine("Storage window: " + _name.text + " (" + _bar.text + ")");
        foreach (var entry in _list.entries)
        {
            var prefab = (ItemPrefab)entry;
            // Inactive list entries and entries without an item are left out, so only the items
            // shown are printed with their count text.
            if (entry.gameObject.activeSelf && prefab.Entry != null)
                Console.WriteLine("  " + prefab.Entry.name + " x" + Text(prefab, "CountText").text);
        }
    }

    private static Text Text(ItemPrefab _prefab, string _field)
    {
        // Reads a non-public instance field by name; when no such field exists GetField returns
        // null and the call throws.
        return (Text)typeof(ItemPrefab).GetField(_field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(_prefab);
    }

    private static T Child<T>(Transform _parent, string _name) where T : Component
    {
        var go = new GameObject(_name);
        // Passing false keeps the new object's local position, rotation and scale instead of
        // keeping its world placement.
        go.transform.SetParent(_parent, false);
        return go.AddComponent<T>();
    }

    private static ItemData Item(int _id, string _name, ItemCategory _category)
    {
        var data = ScriptableObject.CreateInstance<ItemData>();
        data.id = _id;
        data.name = _name;
        data.Category = _category;
        data.icon = new Sprite();
        return data;
    }

    private static PlayerItems.Storage Storage(string _tag, int _mask)
    {
        return new PlayerItems.Storage { StorageName = _tag, CategoryMask = _mask };
    }

    private static StorageCategories Category(string _name, int _mask)
    {
        return new StorageCategories { Name = _name, Filters = new[] { new StorageCategories.Filter { ItemFilter = _mask, IncludeUntagged = true } } };
    }

    private static ItemPrefab ItemPrefab()
    {
        // The prefab and its count and icon children are created under the inactive assets parent.
        var prefab = Child<ItemPrefab>(assets, "ItemPrefab");
        Host.SetField(prefab, "CountText", Child<Text>(prefab.transform, "count"));
        Host.SetField(prefab, "Image", Child<Image>(prefab.transform, "icon"));
        return prefab;
    }

    private static TabItem TabPrefab()
    {
        var prefab = Child<TabItem>(assets, "Tab");
        Host.SetField(prefab, "label", Child<Text>(prefab.transform, "label"));
        Host.SetField(prefab, "button", Child<Button>(prefab.transform, "button"));
        return prefab;
    }
}
