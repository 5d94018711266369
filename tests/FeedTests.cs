/*
 * Scene tests for the drag-driven farm panels: feeding animals by dragging a recipe over them,
 * collecting drops with a basket, clearing obstacles by holding a tool over them, and the item,
 * recipe and shop hints. Farm builds the items, a barn, the panels and windows, starts the scene,
 * then places a yard and hens created after it. Pointer helpers turn an entity or UI component
 * into a screen point, so Press, Over and Release drive the input path frame by frame. Tests then
 * check queued jobs, item counts and which windows are open.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Item = Mimenia.SDK.Items.Item;

public class FeedTests : SceneTest
{
    const int Feed = 3, Egg = 4;
    Player player;
    UIFeedAnimalInterface panel;
    UIItemHint hint;
    EntityData hen;
    EntityYard yard;
    ShopHint shopHint;
    ItemPrefab icon;

    /// <summary>
    /// _slots sets each hen's extra queue slots and _barn the barn's capacity. The hen's one recipe
    /// turns 1 feed into 1 egg in 10 s, and the yard names the hen as its animal with a max of 4.
    /// </summary>
    EntityAnimal[] Farm(int _hens, int _slots = 0, int _barn = 50)
    {
        Scene.Database(Scene.Item(Feed, "feed", ItemCategory.Crop), Scene.Item(Egg, "egg", ItemCategory.AnimalProduct));
        player = Scene.Player(("barn", _barn, new[] { ItemCategory.Crop, ItemCategory.AnimalProduct }));
        Scene.Add<GameCamera>();
        panel = Panel<UIFeedAnimalInterface>();
        icon = Scene.Add<ItemPrefab>(panel.transform.parent);
        Scene.Set(icon, "showHint", true).transform.localPosition = new Vector3(-300, 0);
        Scene.ListOf<DragItemPrefab>(Scene.Get<GUIList>(panel, "recipes"));
        Panel<UIClearableObject>();
        Scene.Window<UIProgressInterface>();
        Scene.Window<UIDialog>();
        hint = Scene.Window<UIItemHint>();
        hint.gameObject.AddComponent<RectTransform>();
        Scene.ListOf<ItemPrefab>(Scene.Get<GUIList>(hint, "componentsItems"));
        shopHint = Scene.Get<ShopHint>(Scene.Window<ShopWindow>(), "hint");
        Scene.ListOf<ItemPrefab>(Scene.Get<GUIList>(shopHint, "descriptionItems"));
        Scene.Start();
        hen = Entity("hen", EntityCategory.Animal, "EntityAnimal", new ComponentJobQueueSettings
        {
            QueueSlots = _slots, CollectorImage = new Sprite(),
            RecipeList = { new ItemCraftData { Item = new Item(Egg, 1), Components = { new Item(Feed, 1) }, Time = 10 } }
        });
        var yardData = Entity("yard", EntityCategory.Paddock, "EntityYard", new ComponentFilterSettings
        {
            Values = { Entries = { new FilterValuesLocalData.Entry { Key = "animal", Reference = hen }, new FilterValuesLocalData.Entry { Key = "max", Number = 4 } } }
        });
        yardData.size = new Vector3(6, 1, 2);
        // The yard is created before the hens at 1.5, 4.5 and so on, and its Units are returned as
        // the hens.
        yard = (EntityYard)Create(yardData, 3);
        for (int i = 0; i < _hens; i++)
            Create(hen, 1.5f + 3 * i);
        return yard.Units.ToArray();
    }

    T Panel<T>() where T : UIFeedBase
    {
        var p = Scene.Window<T>();
        // The basket is moved to a fixed spot below the panel so Point can reach it through its
        // Image.
        Basket(p).transform.localPosition = new Vector3(0, -200);
        return p;
    }

    EntityBase Create(EntityData _data, float _x) => EntityBase.Create(_data, new Vector3(_x, 0, 0), null, player.Entities);

    static EntityData Entity(string _name, EntityCategory _category, string _class, object _settings)
    {
        var data = ScriptableObject.CreateInstance<EntityData>();
        data.name = _name;
        data.Category = _category;
        data.EntityClass = _class;
        data.icon = new Sprite();
        data.Window = "UIFeedAnimalInterface";
        data.prefab = Scene.Go(_name, Scene.Assets.transform);
        data.settings.Add(_settings);
        return data;
    }

    string ShopShows => GUIManager.Instance.GetWindow<ShopWindow>().IsOpened ? Scene.Text(shopHint, "hintName").text : null;

    /// <summary>
    /// Entities map through the camera from their view position; UI components use the position of
    /// their first child Image.
    /// </summary>
    static Vector2 Point(Component _c) => _c is EntityBase e ? Scene.ScreenPoint(e.ViewObjectWorldPosition) : _c.GetComponentInChildren<Image>().transform.position;

    static void Press(Component _c)
    {
        Host.PointerDown(Point(_c));
        // One step lets the press register before the pointer moves.
        Host.Step();
    }

    static void Over(Component _c, float _seconds = 0.1f)
    {
        Host.PointerMove(Point(_c));
        Host.Run(_seconds);
    }

    static void Release()
    {
        // Releases where the pointer last was, so it ends over the last entity passed.
        Host.PointerUp(Input.mousePosition);
        Host.Step();
    }

    /// <summary>
    /// Each entity gets 0.1 s of hover before the release.
    /// </summary>
    static void Drag(Component _icon, params EntityBase[] _over)
    {
        Press(_icon);
        foreach (var e in _over)
            Over(e);
        Release();
    }

    DragItemPrefab Recipe => (DragItemPrefab)Scene.Get<GUIList>(panel, "recipes").entries[0];

    static DragItemPrefab Basket(UIFeedBase _panel) => Scene.Get<DragItemPrefab>(_panel, "basket");

    [Fact]
    public void FeedPanelQueuesJobsByDragAndCollectsDropsWithTheBasket()
    {
        var hens = Farm(2);
        // Two feed for two hens: one job each.
        player.Items.AddItem(Feed, 2, null, StatisticTag.NONE);
        Host.Tap(Point(hens[0]));
        Assert.True(panel.IsOpened);
        Assert.Single(Scene.Get<GUIList>(panel, "recipes").entries);
        Assert.Same(ItemDatabase.instance[Feed].icon, Scene.Get<Image>(Recipe, "Image").sprite);
        Assert.False(Basket(panel).gameObject.activeSelf);

        Drag(Recipe, hens);

        Assert.All(hens, _h => Assert.Single(_h.jobs.GetJobs()));
        Assert.Equal(0, player.Items.ItemCount(Feed));
        // Dragging over both hens uses all the feed and closes the panel.
        Assert.False(panel.IsOpened);

        // 11 s in 0.5 s steps passes the 10 s recipe time, so each hen holds a drop and the basket
        // shows.
        Host.Run(11, 0.5f);
        Host.Tap(Point(hens[0]));
        Assert.True(Basket(panel).gameObject.activeSelf);
        Drag(Basket(panel), hens);

        // One basket drag collects both eggs.
        Assert.Equal(2, player.Items.ItemCount(Egg));
        Assert.False(Basket(panel).gameObject.activeSelf);

        // A component index past the recipe's components shows the product.
        Recipe.Init(hens[0].jobs.Settings.RecipeList[0], EntityCategory.Farm, true, 1);
        Assert.Same(ItemDatabase.instance[Egg].icon, Scene.Get<Image>(Recipe, "Image").sprite);
    }

    [Fact]
    public void ObstaclePanelClearsTheObstacleWhileItsToolIsDraggedOverIt()
    {
        Farm(0);
        var rock = Rock(-3);
        var clear = GUIManager.Instance.GetWindow<UIClearableObject>();
        clear.Init(rock);
        Assert.True(Basket(clear).gameObject.activeSelf);

        Press(Basket(clear));
        Over(rock, 2.2f);
        var item = rock.ViewGameObject.GetComponent<ClearableObjectItem>();
        // Holding the tool over the rock for 2.2 s ends the clearing; on release the rock is
        // removed, its item destroyed and the panel closed.
        Assert.Equal(ClearableObjectItem.ClearState.ClearingEnd, item.State);
        Release();

        Assert.False(clear.IsOpened);
        Assert.DoesNotContain(rock, player.Entities.GetEntities<EntityClearable>());
        Assert.False(item);
    }

    EntityClearable Rock(float _x)
    {
        var rock = Entity("rock", EntityCategory.None, "EntityClearable", new ComponentJobQueueSettings { CollectorImage = new Sprite() });
        rock.prefab.AddComponent<ClearableObjectItem>();
        return (EntityClearable)Create(rock, _x);
    }

    [Theory]
    [InlineData(0, 1)]
    [InlineData(2, 2)]
    public void BusyAnimalTakesOneJobPerDragWhileItsQueueHasRoom(int _slots, int _jobs)
    {
        // Hen 0 already has one job, added without taking feed. With 0 slots it takes none more: 1
        // job and 4 feed left. With 2 slots it takes one more: 2 jobs and 3 feed left.
        var hens = Farm(2, _slots);
        player.Items.AddItem(Feed, 5, null, StatisticTag.NONE);
        hens[0].jobs.AddJob(hens[0].jobs.Settings.RecipeList[0]);
        panel.Init(hens[0]);

        Drag(Recipe, hens);

        Assert.Equal(_jobs, hens[0].jobs.GetJobs().Count);
        Assert.Single(hens[1].jobs.GetJobs());
        Assert.Equal(5 - _jobs, player.Items.ItemCount(Feed));
    }

    [Fact]
    public void RecipeDraggedOverOtherKindsOfEntityQueuesNothing()
    {
        var hens = Farm(1);
        player.Items.AddItem(Feed, 1, null, StatisticTag.NONE);
        // The cow shares the hen's settings but is another entity, so the hen's recipe must not
        // reach it.
        var cow = Create(Entity("cow", EntityCategory.Animal, "EntityAnimal", hen.settings[0]), -3);
        panel.Init(hens[0]);

        Drag(Recipe, yard, cow);

        Assert.Empty(cow.GetData<ComponentJobQueueData>().GetJobs());
        Assert.Equal(1, player.Items.ItemCount(Feed));
    }

    [Fact]
    public void AnimalShortOfIngredientsIsMarkedAndStartsWhenTheyArriveBeforeTheDragEnds()
    {
        var hens = Farm(1);
        panel.Init(hens[0]);
        Press(Recipe);
        Over(hens[0]);
        Assert.Empty(hens[0].jobs.GetJobs());
        // The pressed hen without feed is marked with an image and gets no job yet.
        Assert.NotEmpty(hens[0].ViewGameObject.GetComponentsInChildren<Image>());

        player.Items.AddItem(Feed, 1, null, StatisticTag.NONE);
        // Feed added before the release starts the job and removes the mark.
        Release();

        Assert.Single(hens[0].jobs.GetJobs());
        Assert.Equal(0, player.Items.ItemCount(Feed));
        Assert.Empty(hens[0].ViewGameObject.GetComponentsInChildren<Image>());
    }

    [Fact]
    public void BasketOverAnimalsWithAFullStorageKeepsTheDropsAndOffersTheExtendDialog()
    {
        // With a barn of capacity 0 the egg cannot be stored.
        var hens = Farm(1, 0, 0);
        player.Items.AddItem(Feed, 1, null, StatisticTag.NONE);
        hens[0].jobs.AddJob(hens[0].jobs.Settings.RecipeList[0]);
        Host.Run(11, 0.5f);
        panel.Init(hens[0]);

        Drag(Basket(panel), hens);

        // The drop stays on the hen, and the dialog offers more storage.
        Assert.True(hens[0].jobs.GotDrop());
        Assert.Equal(0, player.Items.ItemCount(Egg));
        Assert.True(GUIManager.Instance.GetWindow<UIDialog>().IsOpened);
    }

    [Fact]
    public void FeedPanelRefreshesWhenProductionEnds()
    {
        var hens = Farm(2);
        player.Items.AddItem(Feed, 1, null, StatisticTag.NONE);
        var progress = GUIManager.Instance.GetWindow<UIProgressInterface>();
        panel.Init(hens[0]);
        // Feeding only one of two hens keeps the panel and progress window open.
        Drag(Recipe, hens[0]);
        Assert.True(panel.IsOpened);
        Assert.True(progress.IsOpened);

        Host.Run(11, 0.5f);

        // When production ends the panel shows the basket and the progress window closes.
        Assert.True(Basket(panel).gameObject.activeSelf);
        Assert.False(progress.IsOpened);
    }

    [Fact]
    public void EmptyYardOpensTheShopForItsAnimalInstead()
    {
        Farm(0);
        // A yard with no animals opens the shop on its animal instead of the panel.
        panel.Init(yard);
        Assert.False(panel.IsOpened);
        Assert.Equal("hen", ShopShows);
    }

    [Fact]
    public void ToolWearsOnlyItsOwnObstacleAndAPartialClearKeepsThePanel()
    {
        Farm(0);
        EntityClearable rock = Rock(-3), other = Rock(-6);
        var clear = GUIManager.Instance.GetWindow<UIClearableObject>();
        clear.Init(rock);

        Press(Basket(clear));
        Over(rock, 1);
        Over(other, 0.5f);
        Release();

        var item = rock.ViewGameObject.GetComponent<ClearableObjectItem>();
        // Only the rock wears: about 1.5 life is left, still clearing, while the other rock keeps
        // 3 and the panel stays open.
        Assert.Equal(1.5f, item.Life, 1);
        Assert.Equal(ClearableObjectItem.ClearState.Clearing, item.State);
        Assert.Equal(3f, other.ViewGameObject.GetComponent<ClearableObjectItem>().Life);
        Assert.True(clear.IsOpened);
    }

    [Fact]
    public void ItemHintShowsTheTappedItemAndLeadsToItsProducer()
    {
        var hens = Farm(1);
        var egg = ItemDatabase.instance[Egg];
        icon.Init(egg, "1");
        Host.Tap(Point(icon));
        Assert.True(hint.IsOpened);
        Assert.Equal("Egg", Scene.Text(hint, "titleText").text);
        Assert.Equal("egg_info", Scene.Text(hint, "descriptionText").text);
        Assert.Same(egg.icon, Scene.Get<Image>(hint, "sourceImage").sprite);

        var show = Scene.Get<Button>(hint, "ShowButton");
        Assert.True(show.gameObject.activeSelf);
        // The show button gets an Image at a fixed spot so Point can tap it.
        show.gameObject.AddComponent<Image>().transform.localPosition = new Vector3(0, -200);
        Host.Run(0.1f);
        Host.Tap(Point(show));

        Assert.False(hint.IsOpened);
        Assert.True(panel.IsOpened);
        // Showing the producer closes the hint, opens the hen's panel and centres the camera on
        // the hen along x.
        Assert.Equal(hens[0].ViewObjectWorldPosition.x, GameCamera.Instance.transform.position.x);
    }

    [Fact]
    public void RecipeHintListsComponentsAndTimeAndClosesWithItsPanelAndThePressSkipsTheYardUnderIt()
    {
        var hens = Farm(1);
        panel.Init(hens[0]);
        var yardTapped = false;
        yard.GetData<ComponentMapObjectData>().OnSelectFirst += _c => yardTapped = true;
        // A press and release on the recipe opens its hint and does not select the yard behind it.
        Press(Recipe);
        Release();
        Assert.True(hint.IsOpened);
        Assert.False(yardTapped);
        Assert.Single(Scene.Get<GUIList>(hint, "componentsItems"));
        // The hint lists the one feed component and the 10 s recipe time.
        Assert.Equal(Mimenia.SDK.Tools.Clocks.SecToTime(10), Scene.Text(hint, "timeText").text);

        panel.Close();

        Assert.False(hint.IsOpened);
    }

    [Fact]
    public void HintTogglesOnItsTargetAndClosesOnAClickAfterATenthOfASecond()
    {
        Farm(0);
        var egg = ItemDatabase.instance[Egg];
        hint.Init(egg);
        // A second Init on the same item closes the hint again.
        hint.Init(egg);
        Assert.False(hint.IsOpened);

        hint.Init(egg);
        // A tap right after opening keeps it open; one after 0.1 s closes it.
        Host.Tap(Vector2.one);
        Assert.True(hint.IsOpened);
        Host.Run(0.1f);
        Host.Tap(Vector2.one);
        Assert.False(hint.IsOpened);
    }

    [Fact]
    public void ClosedWindowHidesAfterItsAnimationUnlessReopenedAndAtOnceWhenAllCloseUnanimated()
    {
        Farm(0);
        hint.Init(ItemDatabase.instance[Egg]);
        hint.Close();
        Host.Run(0.2f);
        // Reopening within the close animation keeps the window active; left closed for 0.35 s it
        // deactivates.
        hint.Init(ItemDatabase.instance[Feed]);
        Host.Run(0.2f);
        Assert.True(hint.gameObject.activeSelf);
        hint.Close();
        Host.Run(0.35f);
        Assert.False(hint.gameObject.activeSelf);

        hint.Init(ItemDatabase.instance[Egg]);
        // Closing all windows without animation deactivates it at once.
        GUIManager.Instance.CloseAllWindows(false);
        Assert.False(hint.gameObject.activeSelf);
    }

    [Fact]
    public void HintOpensBesideTheTapTowardsTheScreenCentre()
    {
        Farm(0);
        var rt = Scene.Get<RectTransform>(hint, "hintTransform");
        // The two taps mirror each other about (640, 360), and so do the expected pivots and
        // positions: left taps anchor the hint on its left edge, right taps on its right.
        hint.Init(ItemDatabase.instance[Egg], new Vector2(100, 540));
        Assert.Equal(new Vector2(0, 0.75f), rt.pivot);
        Assert.Equal(new Vector3(-532, 176), rt.localPosition);

        hint.Init(ItemDatabase.instance[Feed], new Vector2(1180, 180));
        Assert.Equal(new Vector2(1, 0.25f), rt.pivot);
        Assert.Equal(new Vector3(532, -176), rt.localPosition);
    }

    ShopHint Shop()
    {
        ShopWindow.Show(null);
        // Format strings: animalLink gets the yard's max, and yardLink is shown for an animal
        // whose yard is missing.
        Scene.Set(shopHint, "animalLink", "max {0}");
        return Scene.Set(shopHint, "yardLink", "needs yard");
    }

    /// <summary>
    /// Sprite of the first description item, the linked entity or product.
    /// </summary>
    static Sprite Shown(ShopHint _shop) => Scene.Get<Image>(Scene.Get<GUIList>(_shop, "descriptionItems").entries[0], "Image").sprite;

    [Fact]
    public void ShopHintListsProductionAndLinksAPaddockToItsAnimal()
    {
        Farm(0);
        var shop = Shop();
        shop.Init(hen);
        Assert.Equal("hen", Scene.Text(shop, "hintName").text);
        Assert.Same(ItemDatabase.instance[Egg].icon, Shown(shop));
        shop.Init(Entity("bench", EntityCategory.None, "EntityDefault", null));
        Assert.Equal("bench", Scene.Text(shop, "hintName").text);
        // An entity without production settings hides the description list.
        Assert.False(Scene.Get<GUIList>(shop, "descriptionItems").gameObject.activeSelf);

        shop.Init(yard.EntityData);
        // The yard's max of 4 fills animalLink, and the hen's icon is shown as its animal.
        Assert.Equal("max 4", Scene.Text(shop, "hintDescription").text);
        Assert.Same(hen.icon, Shown(shop));
        Scene.Get<Button>(shop, "showRelated").onClick.Invoke();
        Host.Run(0.6f);

        // The related button leads the shop to the hen within 0.6 s.
        Assert.Equal("hen", ShopShows);
    }

    [Fact]
    public void ShopHintOfAnAnimalWithoutItsYardLinksToTheYardAndHidesOnRepeatOrClick()
    {
        Farm(0);
        var shop = Shop();
        var coop = Entity("coop", EntityCategory.Paddock, "EntityYard", null);
        hen.shopPacks = new[] { new EntityData.ShopPack { Parent = coop } };
        shop.Init(hen);
        Assert.Equal("needs yard", Scene.Text(shop, "hintDescription").text);
        // The hen's shop pack parent coop is linked, with the coop's icon, since the hen has no
        // yard of its own here.
        Assert.Same(coop.icon, Shown(shop));

        shop.Init(hen);
        Host.Run(0.6f);
        // Initialising on the same entity again hides the hint, as does a tap elsewhere.
        Assert.False(shop.gameObject.activeSelf);

        shop.Init(hen);
        Host.Run(0.2f);
        Host.Tap(Vector2.one);
        Host.Run(0.6f);
        Assert.False(shop.gameObject.activeSelf);
    }
}
