/*
 * Exercises player inventory logic and the storage windows built around it: storages with capacity
 * and category filters, the storage window with tabs and loading, storage extension bought with
 * gems, and buying missing ingredients. Build assembles a fresh item database, a player with a
 * barn and a warehouse, the storage window and the dialog window. Most tests then add items
 * through Items and drive buttons by invoking their onClick directly. Persistence tests go through
 * player.Save and LoadLocal using PlayerPrefs, and the rest assert counts, storage amounts, dialog
 * state and the text shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Skills;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ItemsTests : SceneTest
{
    /// <summary>
    /// Item ids used throughout. The prices 10, 20 and 5 passed in Build feed the price assertions
    /// below.
    /// </summary>
    private const int Wheat = 3, Milk = 4, Plank = 5;
    /// <summary>
    /// The barn's categories; items of any other category are assigned elsewhere.
    /// </summary>
    private static readonly ItemCategory[] Farm = { ItemCategory.Crop, ItemCategory.AnimalProduct };

    private ItemDatabase db;
    private Player player;
    private UIStorage window;
    private UIDialog dialog;

    /// <summary>A barn (crops, milk), a warehouse (materials), the storage window and the dialog.</summary>
    private void Build(int _barn = 50, bool _start = true)
    {
        db = Scene.Database(Scene.Item(Wheat, "wheat", ItemCategory.Crop, 10), Scene.Item(Milk, "milk", ItemCategory.AnimalProduct, 20),
            Scene.Item(Plank, "plank", ItemCategory.Material, 5));
        // Coins and gems are made weightless so that currency never counts toward storage
        // capacity.
        db.entries[Scene.Coins].Weightless = db.entries[Scene.Gems].Weightless = true;
        // The barn (capacity _barn) holds crops and animal products, and the warehouse (20) holds
        // materials, in that storage order.
        player = Scene.Player(("barn", _barn, Farm), ("warehouse", 20, new[] { ItemCategory.Material }));
        window = Scene.Window<UIStorage>();
        Scene.ListOf<ItemPrefab>(Scene.Get<GUIList>(window, "items"));
        Scene.ListOf<TabItem>(Scene.Get<GUIList>(window, "tabs"));
        Scene.Set(window, "Categories", new[] { Category(ItemCategory.Crop), Category(ItemCategory.AnimalProduct), Category(ItemCategory.Material) });
        var goods = Scene.Get<UILoadGoods>(window, "loadGoodsWindow");
        var panel = Scene.Go("panel", goods.transform);
        Scene.Text(goods, "itemLoadProgressText").transform.SetParent(panel.transform, false);
        Scene.Text(goods, "priceText").transform.SetParent(panel.transform, false);
        Scene.Get<Button>(goods, "closeButton").onClick.AddListener(window.Close);
        // Mode 0 of the switch is the browse view and mode 1 is the load-goods panel.
        Scene.Set(Scene.Get<ModeSwitcher>(window, "storeModeSwitch"), "modes", new[] { Scene.Go("browse", window.transform), goods.gameObject });
        dialog = Scene.Window<UIDialog>();
        var parts = Scene.Prefab<UIDialogItemListBuy>();
        Scene.ListOf<ItemPrefab>(Scene.Get<GUIList>(parts, "items"));
        // The dialog parts are ordered progress bar, item list and confirm button; the extension
        // test indexes parts[0..2] by that order.
        Scene.Set(dialog, "partPrefabs", new UIDialogPart[] { Scene.Prefab<UIDialogStorageProgressbar>(), parts, Scene.Prefab<UIDialogButtonConfirm>() });
        if (_start)
        {
            Scene.Start();
        }
    }

    /// <summary>
    /// Builds a one-filter category whose ItemFilter is a bitmask with the category's bit set, e.g.
    /// Crop is 1 &lt;&lt; (int)Crop.
    /// </summary>
    private static StorageCategories Category(ItemCategory _category) => new StorageCategories { Name = _category.ToString(), Filters = new[] { new StorageCategories.Filter { ItemFilter = 1 << (int)_category, IncludeUntagged = true } } };

    private PlayerItems Items => player.Items;

    /// <summary>
    /// NoCheck skips the capacity check, so setup adds never fail or open the over-capacity dialog.
    /// </summary>
    private void Add(int _id, int _count) => Assert.True(Items.AddItem(_id, _count, null, StatisticTag.NONE, ProcessMethod.NoCheck));

    /// <summary>
    /// Only active list entries count, because the list keeps inactive pooled entries.
    /// </summary>
    private List<ItemPrefab> Shown() => Scene.Get<GUIList>(window, "items").entries.Where(_e => _e.gameObject.activeSelf).Cast<ItemPrefab>().ToList();

    private static void Press(object _owner, string _button) => Scene.Get<Button>(_owner, _button).onClick.Invoke();

    private string Bar => Scene.Text(Scene.Get<UIValueSlider>(window, "progressBar"), "text").text;

    [Fact]
    public void StorageWindowListsTheItemsOfItsFirstMatchingCategory()
    {
        Build();
        Add(Wheat, 5);
        Add(Milk, 2);
        Add(Plank, 3);
        // Two stored animals (ids 8, 9) that the crop tab lists before its items.
        const Mimenia.SDK.Entities.EntityCategory animal = Mimenia.SDK.Entities.EntityCategory.Animal;
        // Stored animals 8 and 9 are injected into the private list and listed first once the crop
        // category also takes animals.
        Scene.Get<List<EntityData>>(player.Entities, "stored").AddRange(new[] { 8, 9 }.Select(_id => { var e = ScriptableObject.CreateInstance<EntityData>(); e.id = _id; e.Category = animal; return e; }));
        Scene.Get<StorageCategories[]>(window, "Categories")[0].Filters[0].EntityFilter = 1 << (int)animal;

        UIStorage.Show(null);
        Host.Run(1);

        Assert.Equal(new[] { 8, 9, Wheat }, Shown().Select(_p => _p.EntryID));
        var tabs = Scene.Get<GUIList>(window, "tabs");
        // Two categories match the barn, so exactly two tabs show; the second tab lists milk.
        Assert.Equal((true, 2), (tabs.gameObject.activeSelf, tabs.entries.Count(_e => _e.gameObject.activeSelf)));
        Press(tabs.entries[0], "button");
        Press(tabs.entries[1], "button");
        Host.Run(1);
        Assert.Equal(new[] { Milk }, Shown().Select(_p => _p.EntryID));

        // The switch moves to the warehouse. Only the Material category matches it, so the tabs
        // hide and only planks show.
        Press(window, "switchButton");
        Host.Run(1);
        Assert.Equal("Warehouse", Scene.Text(window, "storeName").text);
        Assert.Equal(new[] { Plank }, Shown().Select(_p => _p.EntryID));
        Assert.False(tabs.gameObject.activeSelf);
        Press(window, "switchButton");
        // Switching back makes the barn the target storage again.
        Assert.Same(Items.Storages[0], UIStorage.TargetStorage);

        var icon = Scene.Get<Transform>(Shown()[0], "ClickTarget");
        window.Close();
        Host.Run(1);
        // The icon scale is reset after the window closes.
        Assert.Equal(Vector3.one, icon.localScale);
        Add(Wheat, 10);
        UIStorage.Show(null);
        // The bar opens at the old fill (5 wheat + 2 milk = 7) and animates toward 17. It is not
        // there after one step, and it arrives within 2 s.
        Assert.Equal("7/50", Bar);
        Host.Step();
        Assert.NotEqual("17/50", Bar);
        Host.Run(2);
        Assert.Equal("17/50", Bar);

        // No category takes the warehouse's materials: it opens with an empty list.
        window.Close();
        // With the Material bit cleared, no category matches the warehouse, so it opens with its
        // name and an empty list.
        Scene.Get<StorageCategories[]>(window, "Categories")[2].Filters[0].ItemFilter = 0;
        UIStorage.Show(Items.Storages[1]);
        Host.Run(1);
        Assert.Equal(("Warehouse", 0), (Scene.Text(window, "storeName").text, Shown().Count));
    }

    [Fact]
    public void PickingGoodsLoadsTheChosenCountAtItsPrice()
    {
        Build();
        Add(Wheat, 5);
        var target = new Item((ItemData)null, 0);
        var selected = 0;
        var canceled = 0;

        // The last callback caps the load at 3, and the load starts at 1 of 3.
        UIStorage.GetItem(target, () => selected++, () => canceled++, _d => 3);
        Host.Run(1);
        var wheat = Shown().Single();
        // Moves the wheat entry to a known spot and taps the centre of its image, which opens the
        // load panel.
        wheat.transform.localPosition = new Vector3(300, 0, 0);
        var corners = new Vector3[4];
        ((RectTransform)Scene.Get<Image>(wheat, "Image").transform).GetWorldCorners(corners);
        Host.Tap((corners[0] + corners[2]) / 2);
        var goods = Scene.Get<UILoadGoods>(window, "loadGoodsWindow");
        Assert.Equal("1/3", Scene.Text(goods, "itemLoadProgressText").text);
        Press(goods, "upButton");
        Press(goods, "upButton");
        // The third press cannot go past the cap of 3; the price is 3 × 10 = 30.
        Press(goods, "upButton");
        Assert.Equal(("3/3", "30"), (Scene.Text(goods, "itemLoadProgressText").text, Scene.Text(goods, "priceText").text));
        Press(goods, "downButton");
        // One down press gives 2, so the target becomes 2 wheat, the select callback runs once and
        // the window closes.
        Press(goods, "sendOrder");

        Assert.Equal((Wheat, 2), (target.id, target.Count));
        Assert.Equal((1, 0), (selected, canceled));
        Assert.False(window.IsOpened);
        UIStorage.GetItem(target, () => selected++, () => canceled++);
        // Closing without sending counts as a cancel.
        window.Close();
        Assert.Equal((1, 1), (selected, canceled));

        // More wheat loaded elsewhere than owned: nothing can be loaded, and sending loads none.
        UIStorage.GetItem(target, null, null, null, null, (_d, _i) => 9);
        Assert.Equal("0/0", Scene.Text(goods, "itemLoadProgressText").text);
        Press(goods, "sendOrder");
        Assert.Equal((Wheat, 0), (target.id, target.Count));
    }

    [Fact]
    public void ExtendingAStorageBuysTheMissingCoinsWithGemsAndUpgrades()
    {
        Build(10);
        // At level 0 the price is 100 + 0 × 50 = 100 coins, and the player has no coins.
        Items.Storages[0].Size.Price = new[] { new ItemDynamic { id = Scene.Coins, Count = new Expression("100 + L * 50") } };
        Add(Wheat, 10);
        Add(Scene.Gems, 12);

        UIStorage.Show(null);
        Press(window, "extendButton");
        Assert.False(window.IsOpened);
        Assert.True(dialog.IsOpened);
        var parts = dialog.GetComponentsInChildren<UIDialogPart>();
        // The dialog shows the full 10/10 barn with +25 capacity and 0/100 coins owned.
        Assert.Equal(("10/10", "+25"), (Scene.Text(Scene.Get<UIValueSlider>(parts[0], "bar"), "text").text, Scene.Text(parts[0], "increaseText").text));
        Assert.Equal("0/100", Scene.Text(Scene.Get<GUIList>(parts[1], "items")[0], "CountText").text);
        Press(parts[2], "button");

        // Confirming pays the 100 missing coins with 10 of the 12 gems, raises the level to 1 and
        // the size from 10 to 35.
        Assert.Equal((1, 35, 0, 2), (Items.Storages[0].StorageLevel, (int)Items.Storages[0].Size, Items.ItemCount(Scene.Coins), Items.ItemCount(Scene.Gems)));
        Assert.True(window.IsOpened);
        // The reopened window still shows 10/10 and animates to 10/35 within 3.1 s.
        Assert.Equal("10/10", Bar);
        Host.Run(3.1f);
        Assert.Equal("10/35", Bar);
    }

    [Fact]
    public void BuyingAMissingIngredientPaysTheShortageInGems()
    {
        Build(_start: false);
        var bank = Scene.Window<UIBank>();
        var buy = Scene.Add<BuyItemPrefab>();
        Scene.Start();
        Add(Wheat, 3);
        Add(Scene.Gems, 10);
        var bought = 0;

        buy.Init(new Item(Wheat, 10), () => bought++, StatisticTag.NONE, null);
        var count = Scene.Text(buy, "CountText");
        // 3 of 10 owned shows a bad colour, no mark and a price of 7, one gem per missing wheat
        // here.
        Assert.Equal(("3/10", false, "7"), (count.text, Scene.Get<GameObject>(buy, "Mark").activeSelf, Scene.Text(buy, "Price").text));
        Assert.Equal(Scene.Get<Color>(buy, "BadColor"), count.color);
        Press(buy, "BuyItemButton");
        // Buying adds the 7 missing wheat and costs 7 of the 10 gems.
        Assert.Equal((10, 3, 1), (Items.ItemCount(Wheat), Items.ItemCount(Scene.Gems), bought));

        // With all 10 owned, the mark shows and the buy button hides.
        buy.Init(new Item(Wheat, 10), null, StatisticTag.NONE, null);
        Assert.True(Scene.Get<GameObject>(buy, "Mark").activeSelf);
        Assert.False(Scene.Get<Button>(buy, "BuyItemButton").gameObject.activeSelf);

        // A currency shortage is not bought with gems; the button opens the bank instead.
        buy.Init(new Item(Scene.Coins, 50), null, StatisticTag.NONE, null);
        Assert.True(Scene.Get<GameObject>(buy, "ForCurrency").activeSelf);
        Press(buy, "BuyItemButton");
        Assert.True(bank.IsOpened);
    }

    /// <summary>
    /// A requester registered on the player's object; it reports 7 wheat requested and 0 for any
    /// other id.
    /// </summary>
    public class Requester : MonoBehaviour, PlayerItems.IItemRequester
    {
        public event Action OnUpdate;
        public int GetItemRequested(int _itemId) => _itemId == Wheat ? 7 : 0;
        public void Raise() => OnUpdate();
    }

    [Fact]
    public void PlayerItemsKeepGoodsPerStorageAndSaveAPurchase()
    {
        Build(_start: false);
        var requester = player.gameObject.AddComponent<Requester>();
        Scene.Set(Scene.Window<UIBank>(), "goods", new[] { new VirtualGood { tag = "gems_100", id = Scene.Gems, amount = 100 } });
        Scene.Start();

        Assert.True(Items.AddItem(Wheat, 5, null, StatisticTag.NONE));
        Assert.True(Items.AddItem(Plank, 4, null, StatisticTag.NONE));
        Assert.True(Items.RemoveItem(Wheat, 2, null, StatisticTag.NONE));
        // Removing more than is owned fails and changes nothing, so the barn holds 3 wheat and the
        // warehouse 4 planks.
        Assert.False(Items.RemoveItem(Wheat, 9, null, StatisticTag.NONE));
        Assert.Equal((3, 4), (Items.Storages[0].CurrentAmount, Items.Storages[1].CurrentAmount));
        requester.Raise();
        Assert.Equal(7, Items.GetItemRequested(Wheat));

        // The purchase grants the 100 gems and is saved at once: after spending them, LoadLocal
        // restores 100 along with the other counts.
        PlayerItems.Purchase("gems_100");
        Assert.Equal(1, BankBundles.GetBuyCount("gems_100"));
        Items.RemoveItem(Scene.Gems, 100, null, StatisticTag.NONE);
        player.LoadLocal();
        Assert.Equal((100, 3, 4), (Items.ItemCount(Scene.Gems), Items.ItemCount(Wheat), Items.ItemCount(Plank)));
    }

    [Theory]
    [InlineData(ProcessMethod.Reject, Wheat, false, 8, true)]
    [InlineData(ProcessMethod.Truncate, Wheat, true, 11, true)]
    [InlineData(ProcessMethod.NoCheck, Wheat, true, 13, false)]
    [InlineData(ProcessMethod.Reject, Milk, true, 5, false)]
    public void AddingOverCapacityFollowsTheMethod(ProcessMethod _method, int _id, bool _added, int _count, bool _prompt)
    {
        Build(10, false);
        db.entries[Milk].Weightless = true;
        Scene.Start();
        Add(Wheat, 8);

        // Barn capacity 10 holding 8 wheat, plus 5 more. Reject refuses, keeps 8 and opens the
        // dialog. Truncate reports success with 11 and the dialog. NoCheck adds all 5 (13)
        // silently. Weightless milk bypasses capacity entirely.
        Assert.Equal(_added, Items.AddItem(_id, 5, null, StatisticTag.NONE, _method));

        Assert.Equal(_count, _id == Wheat ? Items.Storages[0].CurrentAmount : Items.ItemCount(Milk));
        Assert.Equal(_prompt, dialog.IsOpened);
    }

    [Fact]
    public void ItemListsAreAddedOrRemovedWhole()
    {
        Build();
        Add(Wheat, 5);

        // A list that overflows the warehouse (30 planks > 20) is refused whole; the milk is not
        // added and the dialog names the warehouse.
        Assert.False(Items.AddItems(new[] { new Item(Milk, 2), new Item(Plank, 30) }, null, StatisticTag.NONE));
        Assert.Equal("Warehouse", Scene.Text(dialog, "titleText").text);
        // A removal fails whole if any entry is missing; here there are no planks, so the wheat
        // stays at 5.
        Assert.False(Items.RemoveItems(new[] { new Item(Wheat, 2), new Item(Plank, 1) }, null, StatisticTag.NONE));
        Assert.Equal((5, 0), (Items.ItemCount(Wheat), Items.ItemCount(Milk)));
        // Duplicate entries are summed against the stock: 2 + 3 removes all 5 wheat. A null list
        // counts as success.
        Assert.True(Items.RemoveItems(new[] { new Item(Wheat, 2), new Item(Wheat, 3) }, null, StatisticTag.NONE));
        Assert.True(Items.RemoveItems(null, null, StatisticTag.NONE));
    }

    [Fact]
    public void ItemValuesMatchByTheirDataAndRoundOrCopyTheirCounts()
    {
        Build();
        // Floor of 2.6 gives 2 and Ceil of 2.4 gives 3.
        Assert.Equal((2, 3), (new ItemFloat(db.entries[Wheat], 2.6f).Floor().Count, new ItemFloat(db.entries[Wheat], 2.4f).Ceil().Count));
        Assert.Contains(new ItemFloat(db.entries[Wheat], 1f), new List<ItemFloat> { new ItemFloat(db.entries[Wheat], 3f) });
        // Equality and hashing use the item data only, ignoring the count.
        Assert.True(new HashSet<Item> { new Item(Wheat, 5) }.Contains(new Item(Wheat, 1)));
        // A boost of 0 keeps the count at 4.
        Assert.Equal(new[] { 4 }, Item.BoostItems(new[] { new Item(Wheat, 4) }, 0f, true).Select(_i => _i.Count));
    }

    [Fact]
    public void ItemsGoToTheLastStorageThatTakesTheirCategory()
    {
        // Plank is a Tool, a category that no storage takes.
        Scene.Database(Scene.Item(Wheat, "wheat", ItemCategory.Crop), Scene.Item(Milk, "milk", ItemCategory.AnimalProduct), Scene.Item(Plank, "plank", ItemCategory.Tool));
        player = Scene.Player(("barn", 50, Farm), ("silo", 50, new[] { ItemCategory.Crop }));
        Scene.Start();
        Add(Wheat, 2);
        Add(Milk, 3);
        Add(Plank, 4);

        // Wheat matches both storages and lands in the later silo. Milk (3) and unmatched planks
        // (4) end up in the barn, making 7.
        Assert.Equal((7, 2), (Items.Storages[0].CurrentAmount, Items.Storages[1].CurrentAmount));
        Assert.Same(Items.Storages[1], Items.GetStorage(Wheat));
        // An unknown id resolves to the first storage.
        Assert.Same(Items.Storages[0], Items.GetStorage(99));
        Assert.Equal(new[] { Wheat }, Items.GetItems(ItemCategory.Crop).Select(_i => _i.id));
    }

    [Fact]
    public void SaveAndLoadGiveBackItemsLevelsAndShownFlags()
    {
        Build();
        var first = new List<bool>();
        // Records the first-time flag of every update event in order.
        Items.ItemUpdatedEventEnd += (_id, _count, _o, _type, _isFirst) => first.Add(_isFirst);
        Add(Wheat, 5);
        Add(Plank, 4);
        Items.Storages[1].StorageLevel = 2;
        player.Save();
        Assert.Contains("\"it\"", PlayerPrefs.GetString("data_0"));

        Items.RemoveItem(Wheat, 5, null, StatisticTag.NONE);
        Add(Milk, 1);
        Items.Storages[1].StorageLevel = 0;
        // LoadLocal restores the saved counts and level and reverts the first-time flags too:
        // wheat is no longer first, but milk is first again.
        player.LoadLocal();

        Assert.Equal((5, 0, 4, 2), (Items.ItemCount(Wheat), Items.ItemCount(Milk), Items.Storages[1].CurrentAmount, Items.Storages[1].StorageLevel));
        Add(Wheat, 1);
        Add(Milk, 1);
        Assert.Equal(new[] { true, true, false, true, false, true }, first);

        // An older save keeps one flat list and no storages; the starting items are not added to it.
        Scene.Set(Items, "itemsDefault", new List<Item> { new Item(Wheat, 1) });
        // An old-format save has one flat item list; its 5 wheat load as is, without the default
        // item.
        PlayerPrefs.SetString("data_0", "{\"it\":{\"i\":[{\"n\":3,\"c\":5}]}}");
        player.LoadLocal();
        Assert.Equal(5, Items.ItemCount(Wheat));
    }

    [Fact]
    public void DelayedEffectsReplayInTheirOrderWhenExecuted()
    {
        Build();
        var seen = new List<int>();
        // Encodes each event as id × 100 + count, e.g. 301 for 1 wheat.
        Items.ItemUpdatedEventEnd += (_id, _count, _o, _type, _isFirst) => seen.Add(_id * 100 + _count);

        Items.EffectDelayBegin();
        Add(Wheat, 1);
        Items.EffectDelayBegin();
        Add(Milk, 2);
        // The inner delay captures only the milk, and the outer captures wheat and plank. Counts
        // change at once but no event fires until execution.
        var inner = Items.EffectDelayEnd();
        Add(Plank, 3);
        var outer = Items.EffectDelayEnd();
        Assert.Empty(seen);
        Assert.Equal(1, Items.ItemCount(Wheat));
        Items.EffectDelayExecute(outer);
        Items.EffectDelayExecute(inner);
        Add(Wheat, 4);

        // Executing outer, then inner, then adding directly gives 301, 503, 402, 304.
        Assert.Equal(new[] { 301, 503, 402, 304 }, seen);
    }

    [Fact]
    public void ExpressionsEvaluateOperatorsAndReportErrors()
    {
        int Eval(string _text) => new Expression(_text).EvaluateToInt(new Expression.Arg("C", 3), new Expression.Arg("L", 2));

        // C = 3, so 60 + 180 = 240, below 18000.
        Assert.Equal(240, Eval("min( 60 + C * 60, 18000)"));
        // Precedence, parentheses and left-to-right subtraction hold, 10 / 4 comes out as 3, unary
        // minus works (-2 + 1) and max takes any number of arguments.
        Assert.Equal(new[] { 14, 20, 4, 3, -1, 7 }, new[] { "2 + 3 * 4", "(2 + 3) * 4", "7 - 2 - 1", "10 / 4", "-L + 1", "max(L, C, 7)" }.Select(_e => Eval(_e)));
        // Each bad input throws FormatException: a trailing operator, unknown names such as x, an
        // unclosed bracket, an unknown function, two adjacent numbers, and the wrong-case name c.
        foreach (var bad in new[] { "1 +", "x * 2", "(1", "sqrt(4)", "1 2", "c" })
        {
            Assert.Throws<FormatException>(() => Eval(bad));
        }
    }
}
