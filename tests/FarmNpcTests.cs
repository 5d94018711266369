/*
 * Scene tests for three farm entities that respond to time and player items: quest customers, a
 * daily reward and an export dock. Each test builds its world through Farm, which registers the
 * items, experience levels, the single task, the windows and the player with two storages, then
 * starts the scene. Entity helpers add EntityData to the shared entities list, either before Farm
 * (Daily, Dock) or after it (Customer). Time moves through Host.Run and Host.Step, and Reload
 * saves and loads the player so a test can check that state survives persistence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Plugins.PushNotifications;
using Mimenia.SDK.SocialPlatforms;
using Services;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class FarmNpcTests : SceneTest
{
    /// <summary>
    /// Ids of the two test items; coins, gems and experience ids come from Scene.
    /// </summary>
    const int Flower = 3, Bolt = 4;
    Player player;
    TaskData task;
    /// <summary>
    /// Every EntityData made by Data, in creation order; its count gives each new entity its id, so
    /// ids start at 1.
    /// </summary>
    readonly List<EntityData> entities = new List<EntityData>();

    /// <summary>Items, levels 2 and 3 at 10 and 20 experience, a task (2 flowers for 10 coins and a bolt), barn and shed (10) storages, and the loaded player with the given map entities.</summary>
    void Farm(params EntityData[] _defaults)
    {
        Scene.Set(Scene.Database(Scene.Item(Flower, "flower", ItemCategory.Crop), Scene.Item(Bolt, "bolt", ItemCategory.Material)), "entities", entities);
        // With thresholds 10 and 20, adding 10 experience reaches level 2 and another 10 reaches
        // level 3; the customer and dock tests step through levels this way.
        Scene.Add<PlayerExperience>().levels = new[] { 10, 20 };
        task = ScriptableObject.CreateInstance<TaskData>();
        task.id = 1;
        // The task asks for exactly two flowers, so one Add(Flower, 2) is enough to fulfil it.
        task.Tasks.Add(new TaskData.TaskItem { id = Flower, MinCount = 2, MaxCount = 2 });
        // The tests expect 10 coins and 1 bolt for one fulfilled task, which fits C = 2: 2 * 5 =
        // 10 and 2 / 2 = 1.
        task.Rewards.Add(new TaskData.RewardItem { id = Scene.Coins, Count = new Expression("C * 5") });
        task.Rewards.Add(new TaskData.RewardItem { id = Bolt, Count = new Expression("C / 2") });
        Scene.Add<TaskDatabase>().entries.Add(task);
        Scene.Add<GameCamera>();
        var list = Scene.Prefab<UIDialogItemList>();
        Scene.ListOf<ItemPrefab>(Scene.Get<GUIList>(list, "items"));
        // The dialog gets an item-list part and a timer-progressbar part, which the dock tests
        // read for the reward list and the remaining time.
        Scene.Set(Scene.Window<UIDialog>(), "partPrefabs", new UIDialogPart[] { list, Scene.Prefab<UIDialogTimerProgressbar>() });
        Scene.Window<UIBank>();
        Scene.Add<PushSender>();
        // The barn holds up to 500 of the listed categories; the shed holds only 10 materials,
        // which the dock reward test fills on purpose.
        player = Scene.Player(("barn", 500, new[] { ItemCategory.None, ItemCategory.Currency, ItemCategory.Crop }), ("shed", 10, new[] { ItemCategory.Material }));
        // Default entities are placed at (5, 0, 5); the dock tests derive the ship's positions
        // from this point.
        Scene.Set(player.Entities, "defaults", _defaults.Select(_d => new PlayerEntities.DefaultEntity { Data = _d, Position = new Vector3(5, 0, 5) }).ToList());
        Scene.Start();
    }

    /// <summary>
    /// The entity's name and class are both _name, and the logic prefab is switched off before it
    /// is stored as logicPrefab. The view prefab is a new object with an Animator under
    /// Scene.Assets, and all _values become one settings entry.
    /// </summary>
    EntityData Data(string _name, EntityBase _logic, params (string Key, float Number, Object Ref)[] _values)
    {
        var data = ScriptableObject.CreateInstance<EntityData>();
        data.name = data.EntityClass = _name;
        data.id = entities.Count + 1;
        if (_logic)
        {
            _logic.gameObject.SetActive(false);
            data.logicPrefab = _logic;
        }
        data.prefab = Scene.Go(_name, Scene.Assets.transform, typeof(Animator));
        data.settings.Add(Scene.Values(_values));
        entities.Add(data);
        return data;
    }

    /// <summary>
    /// SingleOrDefault returns null when no entity of T exists, as with the dock driver before
    /// level 2, and throws if there is more than one.
    /// </summary>
    T One<T>() where T : EntityBase => player.Entities.GetEntities<T>().SingleOrDefault();

    int Count(int _id) => player.Items.ItemCount(_id);

    void Add(int _id, int _count) => player.Items.AddItem(_id, _count, null, StatisticTag.NONE);

    /// <summary>
    /// Tests fetch entities again through One or Loaded after this, not through references held
    /// from before.
    /// </summary>
    void Reload()
    {
        player.Save();
        player.LoadLocal();
    }

    // ---- Quest customers ----

    /// <summary>A one-node path (walk area 2 x 2) at x, z.</summary>
    static UnitPath Path(float _x, float _z)
    {
        // Builds a path with one transition whose start and end are the same node. The Transition
        // type is non-public, so it is made by reflection and added to WalkPath before Init.
        var node = Scene.Go("node").AddComponent<UnitPathPosition>();
        node.transform.position = new Vector3(_x, 0, _z);
        node.Size = new Vector2(2, 2);
        var path = new UnitPath();
        var t = Activator.CreateInstance(typeof(UnitPath).GetNestedType("Transition", System.Reflection.BindingFlags.NonPublic), true);
        Host.SetField(t, "Start", node);
        Host.SetField(t, "End", node);
        Scene.Get<IList>(path, "WalkPath").Add(t);
        path.Init();
        return path;
    }

    /// <summary>A customer entering at the walk area (10, 0), its quest area at (0, 5).</summary>
    EntityCustomer Customer(int _show = 1, int _quest = 1)
    {
        var town = Scene.Go("town");
        // Unity holds back Awake and OnEnable of components added to an inactive object until
        // SetActive(true), so both paths are set before CustomerPaths starts.
        town.SetActive(false);
        Scene.Set(Scene.Set(town.AddComponent<CustomerPaths>(), "questPath", Path(0, 5)), "walkPath", Path(10, 0));
        town.SetActive(true);
        var data = Data("EntityCustomer", null, ("ShowLevel", _show, null), ("QuestLevel", _quest, null));
        // The filter database holds only the test task, so every quest the customer gets is that
        // task.
        data.GetSettings<ComponentFilterSettings>().Database = new FilterDatabaseLocalData { Entry = task };
        data.prefab.AddComponent<TownUnit>();
        return (EntityCustomer)EntityBase.Create(data, new Vector3(10, 0, 0), null, player.Entities);
    }

    [Fact]
    public void CustomerAppearsAtItsLevelsWalksInWithQuestTakesItemsAndComesBackAfterCooldown()
    {
        Farm();
        // Shown from level 2, quest from level 3.
        var customer = Customer(2, 3);
        int arrived = 0;
        customer.OnArrived += _c => arrived++;
        Assert.Null(customer.ViewObject);
        Add(Scene.Exp, 10);
        // At level 2 the customer is shown but, without its quest level, leaves sad.
        Assert.Equal(EntityState.MOVE_OUT_SAD, customer.CurrentEntityState);
        Add(Scene.Exp, 10);
        Assert.Equal(EntityState.MOVE_IN, customer.CurrentEntityState);
        // Eight seconds in 0.1 s steps is enough to walk to the quest area, ring the bell and fire
        // OnArrived once.
        Host.Run(8, 0.1f);
        Assert.Equal((EntityState.QUEST, 1, "bell"), (customer.CurrentEntityState, arrived, AudioController.LastPlayed));
        // Without flowers completion fails and takes nothing.
        Assert.False(customer.TryCompleteQuest());
        Add(Flower, 2);
        Assert.True(customer.TryCompleteQuest());
        // Two flowers go out, and the rewards work out to 10 coins and 1 bolt.
        Assert.Equal((0, 10, 1), (Count(Flower), Count(Scene.Coins), Count(Bolt)));
        Host.Run(15, 0.1f);
        Assert.Equal(EntityState.AWAY, customer.CurrentEntityState);
        Assert.Null(customer.ViewObject);
        // After leaving, the customer stays hidden for at least 130 s and is back moving in within
        // 6 s more.
        Host.Run(130);
        Assert.Null(customer.ViewObject);
        Host.Run(6);
        Assert.Equal(EntityState.MOVE_IN, customer.CurrentEntityState);
    }

    [Fact]
    public void CustomerWithoutQuestInPoolStaysAwayUntilPoolGrowthCallsItIn()
    {
        Farm();
        // A pool of zero means no quest is free, so a new customer starts away.
        CustomerSpawner.CurrentQuestPool = 0;
        var customer = Customer();
        Assert.Equal(EntityState.AWAY, customer.CurrentEntityState);
        for (int i = 0; i < 1800; i++)
        {
            Host.Step();
            Assert.Equal(EntityState.AWAY, customer.CurrentEntityState);
        }
        // Raising the pool calls the customer in at once, with no frame stepped, and taking the
        // quest brings the pool back to zero.
        CustomerSpawner.CurrentQuestPool = 1;
        Assert.Equal(EntityState.MOVE_IN, customer.CurrentEntityState);
        Host.Run(8, 0.1f);
        Assert.Equal(EntityState.QUEST, customer.CurrentEntityState);
        Assert.NotNull(customer.Quest);
        Assert.Equal(0, CustomerSpawner.CurrentQuestPool);
    }

    [Theory]
    [InlineData(3, EntityState.QUEST)]
    [InlineData(0, EntityState.MOVE_OUT_SAD)]
    public void CustomerLoadedWithQuestKeepsItOnlyWhileSpawnerHasRoom(int _max, EntityState _state)
    {
        Farm();
        Customer();
        Host.Run(8, 0.1f);
        // Quest JSON is taken before the reload so it can be compared with the loaded one.
        var quest = JSONHelper.ToJson(One<EntityCustomer>().Quest.Serialize());
        CustomerSpawner.MaxCustomers = _max;
        One<EntityCustomer>().ViewObjectDestroy(); // as when another farm is shown: the place is freed
        Reload();
        var customer = One<EntityCustomer>();
        Assert.Equal(_state, customer.CurrentEntityState);
        // With room the quest survives unchanged; with MaxCustomers 0 it is dropped, yet the
        // customer still gets a view to leave through.
        Assert.Equal(_max > 0 ? quest : null, customer.Quest == null ? null : JSONHelper.ToJson(customer.Quest.Serialize()));
        Assert.NotNull(customer.ViewObject);
    }

    [Fact]
    public void ReloadedCustomersFindTheirKeptPlacesAndKeepTheirQuests()
    {
        Farm();
        Customer();
        Customer();
        Host.Run(8, 0.1f);
        // Joins each customer's state and quest JSON into one string, so a change to any customer
        // changes the result.
        string Quests() => string.Join(" ", player.Entities.GetEntities<EntityCustomer>().Select(_c => _c.CurrentEntityState + (_c.Quest == null ? "" : JSONHelper.ToJson(_c.Quest.Serialize()))));
        var quests = Quests();
        Reload();
        Assert.Equal(quests, Quests());
        // A second reload checks that loaded state saves back identically, not just the first
        // save.
        Reload();
        Assert.Equal(quests, Quests());
    }

    [Fact]
    public void RejectedQuestSendsCustomerAwayAndLoadKeepsItsCooldown()
    {
        Farm();
        var customer = Customer();
        Host.Run(8, 0.1f);
        Add(Flower, 2);
        var quest = customer.Quest;
        Assert.True(customer.TryRejectQuest());
        // The rejected quest cannot be completed afterwards and takes no flowers or coins.
        Assert.False(player.Tasks.QuestComplete(quest, false));
        Assert.Equal((2, 0), (Count(Flower), Count(Scene.Coins)));
        Host.Run(15, 0.1f);
        Assert.Equal(EntityState.AWAY, customer.CurrentEntityState);
        // Reloading while away keeps the cooldown: hidden after 120 s, visible again by 140 s.
        Reload();
        Host.Run(120);
        Assert.Null(One<EntityCustomer>().ViewObject);
        Host.Run(20);
        Assert.NotNull(One<EntityCustomer>().ViewObject);
    }

    // ---- Daily reward ----

    EntityDaily Daily()
    {
        var logic = Scene.Prefab<EntityDaily>();
        // The intro list has two days: coins at L * 10 and gems at F + 1. The tests expect 10
        // coins on day one and 2 gems with one friend added.
        Scene.Set(logic, "bonusListIntro", new[] { new ItemDynamic { id = Scene.Coins, Count = new Expression("L * 10") }, new ItemDynamic { id = Scene.Gems, Count = new Expression("F + 1") } });
        Scene.Set(logic, "bonusListDefault", new[] { new ItemDynamic { id = Flower, Count = new Expression("5") } });
        Farm(Data("daily", logic));
        return One<EntityDaily>();
    }

    [Fact]
    public void DailyShowsReadyBubbleSelectsItselfAndPaysTheDaysBonus()
    {
        var daily = Daily();
        int selected = 0, collected = 0;
        var shown = new List<(int, int, GameObject, DisplayType)>();
        // The handler returns false on its first call and true after that, while counting every
        // call.
        daily.GetData<ComponentMapObjectData>().OnSelectFirst += _c => selected++ > 0;
        daily.OnCollected += () => collected++;
        player.Items.ItemUpdatedEventEnd += (_id, _count, _obj, _type, _first) => shown.Add((_id, _count, _obj, _type));
        var bubble = daily.ViewGameObject.GetComponentInChildren<Image>();
        Assert.Same(ItemDatabase.instance[Scene.Coins].icon, bubble.sprite);
        // The daily selects itself between 1.9 s and 2.1 s after start.
        Host.Run(1.9f);
        Assert.Equal(0, selected);
        Host.Run(0.2f);
        Assert.Equal(1, selected);
        daily.DoCollect();
        // Collecting raises exactly one item event: 10 coins dropped at the daily's view.
        Assert.Equal((Scene.Coins, 10, daily.ViewGameObject, DisplayType.Drop), shown.Single());
        Assert.Equal(1, collected);
        Host.Run(0.5f);
        // A destroyed Unity object compares as false, so the bubble is gone within 0.5 s.
        Assert.False(bubble);
        daily.IsForcedHidden = true;
        Assert.Null(daily.ViewObject);
    }

    [Fact]
    public void DailyNewDayMovesOnOnlyAfterCollectAndSeriesRestartsOnDefaultList()
    {
        var daily = Daily();
        SocialManager.friends.Add(new SocialManager.SocialData());
        // One day in one-hour steps; an uncollected day keeps the position at 0.
        Host.Run(86400, 3600);
        Assert.Equal(0, daily.BonusPosition);
        daily.DoCollect();
        Host.Run(86400, 3600);
        Assert.Equal((1, false), (daily.BonusPosition, daily.IsCollected));
        daily.DoCollect();
        // Day two pays F + 1 = 2 gems with the one friend.
        Assert.Equal(2, Count(Scene.Gems));
        Host.Run(86400, 3600);
        // After the two intro days the series wraps to position 0 on the default list, paying 5
        // flowers.
        Assert.Equal(0, daily.BonusPosition);
        daily.DoCollect();
        Assert.Equal(5, Count(Flower));
    }

    [Theory]
    [InlineData(0, 1, 2)]
    [InlineData(3, 0, 1)]
    public void DailyLoadedNextDayMovesOnUnlessSeriesExpired(int _firstDayAgo, int _position, int _listLength)
    {
        Daily().DoCollect();
        player.Save();
        var save = JSONHelper.Parse(PlayerPrefs.GetString("data_0"));
        // Moves the saved date value back by one and sets the first entity's series start
        // _firstDayAgo days back. With 0 the next intro day follows (position 1 of 2); with 3 the
        // series has expired and restarts on the one-entry default list.
        save["date"] = save.Get("date", 0L) - 1;
        ((JsonObject)save.Get<JsonObject>("en").Get<JsonArray>("e")[0])["dt"] = DateTime.Today.AddDays(-_firstDayAgo).ToBinary();
        PlayerPrefs.SetString("data_0", JSONHelper.ToJson(save));
        player.LoadLocal();
        var daily = One<EntityDaily>();
        Assert.Equal((_position, false, _listLength), (daily.BonusPosition, daily.IsCollected, daily.BonusList.Length));
        // Reads the private static list of shown bubbles by reflection; exactly one must exist,
        // under the daily's bubble node.
        var bubbles = (List<GameObject>)typeof(Bubbles).GetField("shown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        Assert.Equal(new[] { daily.BubbleNode }, bubbles.Select(_b => _b.transform.parent));
    }

    // ---- Export dock ----

    EntityExportParts dock;
    EntityExportPartsView view;
    Vehicle ship;

    void Dock(int _level = 0)
    {
        var logic = Scene.Prefab<EntityExportParts>();
        // One request generator with two boxes gives the two requests the tests expect.
        Scene.Set(logic, "requestGenerator", 1);
        logic.BoxCount = 2;
        var data = Data("dock", logic, ("driver", 0, Data("EntityCitizen", null)), ("level", _level, null));
        Scene.Add<EntityExportPartsView>(data.prefab.transform);
        // The sea point lies 20 ahead of the dock, so a ship leaving from (5, 0, 5) reaches (5, 0,
        // 25); the vehicle waits 2 to the side at (7, 0, 5).
        var sea = Scene.Go("sea", data.prefab.transform).transform;
        sea.localPosition = new Vector3(0, 0, 20);
        var vehicle = Scene.Add<Vehicle>(data.prefab.transform);
        vehicle.transform.localPosition = new Vector3(2, 0, 0);
        Scene.Set(vehicle, "departure", new Vehicle.PathData { Points = new[] { sea } });
        Farm(data);
        Loaded();
    }

    /// <summary>
    /// Refreshes dock, view and ship, and must be called again after every reload.
    /// </summary>
    void Loaded()
    {
        dock = One<EntityExportParts>();
        view = dock.ViewGameObject.GetComponentInChildren<EntityExportPartsView>();
        ship = dock.Vehicle;
    }

    EntityCitizen Driver => One<EntityCitizen>();

    /// <summary>Takes the first free shipment, waits for new orders and fills them.</summary>
    void Send()
    {
        Scene.Tap(dock);
        // 2.1 s lets the requests appear; four flowers fill both requests of two each, and only
        // the second completion sends the ship.
        Host.Run(2.1f);
        Add(Flower, 4);
        Assert.True(dock.TryCompleteRequest(0));
        Assert.True(dock.Requests[0].IsComplete && ship.Available);
        Assert.True(dock.TryCompleteRequest(1));
    }

    UIDialog Dialog => GUIManager.Instance.GetWindow<UIDialog>();

    [Fact]
    public void DockShipsFilledOrdersAndPaysAllRewardsOnReturn()
    {
        Dock(2);
        // Below level 2 there are no requests, no available ship and no driver.
        Assert.True(dock.Requests.Length == 0 && !ship.Available && Driver == null);
        Add(Scene.Exp, 10);
        Assert.True(dock.Requests.Length == 2 && dock.IsAllCompleted() && ship.Available);
        Assert.NotNull(Driver.ViewObject);
        Assert.Equal("wait", view.Chest.CurrentState);
        Send();
        Assert.Equal((20, 2), (Count(Scene.Coins), Count(Bolt)));
        Assert.False(ship.Available);
        // Sending takes all flowers and starts a 120 s cooldown, and the driver's view goes with
        // the ship.
        Assert.Equal((0, 120), (Count(Flower), dock.CurrentCooldown));
        Assert.Null(Driver.ViewObject);
        Assert.Equal("on", view.Anim.CurrentState);
        Host.Run(10);
        Assert.Equal(new Vector3(5, 0, 25), ship.transform.position);
        Host.SetFocus(false);
        // After 10 s the notification is due in 120 - 10 = 110 s, which the dialog shows as 1:50.
        Assert.Equal(new Notifications.Notification("port", 110, Language.Get("NOTIF_train")), Notifications.Scheduled.Single());
        Scene.Tap(dock);
        Assert.Equal("1:50", Scene.Text(Dialog.GetComponentInChildren<UIDialogTimerProgressbar>(), "timeText").text);
        Assert.Single(Dialog.GetComponentInChildren<UIDialogItemList>().GetComponentsInChildren<ItemPrefab>());
        // 115 more seconds pass the 120 s cooldown: the dialog closes, the ship and driver return,
        // and the chest waits.
        Host.Run(115);
        Assert.False(Dialog.IsOpened);
        Assert.True(ship.Available);
        Assert.NotNull(Driver.ViewObject);
        Assert.Equal(("off", "wait"), (view.Anim.CurrentState, view.Chest.CurrentState));
        Scene.Tap(dock);
        // Tapping collects the second payout, doubling coins to 40 and bolts to 4.
        Assert.Equal((40, 4, "collect"), (Count(Scene.Coins), Count(Bolt), view.Chest.CurrentState));
    }

    [Fact]
    public void DockSpeedUpPaysGemsOrOpensTheBank()
    {
        Dock();
        Send();
        Scene.Tap(dock);
        // Without gems speeding up opens the bank and the ship stays away.
        Scene.Get<Button>(Dialog.GetComponentInChildren<UIDialogTimerProgressbar>(), "speedUpButton").onClick.Invoke();
        Assert.True(GUIManager.Instance.GetWindow<UIBank>().IsOpened);
        Assert.False(ship.Available);
        Add(Scene.Gems, 5);
        Scene.Tap(dock);
        Scene.Get<Button>(Dialog.GetComponentInChildren<UIDialogTimerProgressbar>(), "speedUpButton").onClick.Invoke();
        // With 5 gems the speed-up costs 2 and brings the ship back at once.
        Assert.Equal(3, Count(Scene.Gems));
        Assert.True(ship.Available);
        Assert.NotNull(Driver.ViewObject);
    }

    [Fact]
    public void DockRewardsAreTakenAllAtOnceOrNotAtAll()
    {
        Dock();
        Add(Bolt, 9);
        Scene.Tap(dock);
        // Nine bolts plus the two of the reward exceed the shed's 10, so nothing is paid and the
        // shed dialog opens.
        Assert.Equal((0, 9), (Count(Scene.Coins), Count(Bolt)));
        Assert.Equal("Shed", Scene.Text(Dialog, "titleText").text);
        player.Items.RemoveItem(Bolt, 1, null, StatisticTag.NONE);
        Scene.Tap(dock);
        // With 8 bolts, 8 + 2 fits exactly, so coins and bolts are paid together.
        Assert.Equal((20, 10), (Count(Scene.Coins), Count(Bolt)));
    }

    [Fact]
    public void DockSaveAndLoadKeepOrdersCountsAndTrip()
    {
        Dock();
        Send();
        Host.Run(30);
        Reload();
        Loaded();
        Assert.True(dock.Requests.Length == 2 && dock.IsAllCompleted());
        Assert.Equal((1, 120), (dock.SendCount, dock.CurrentCooldown));
        Assert.False(ship.Available);
        // After 30 s of the 120 s trip, the reloaded push is due in 90 s.
        Assert.Equal(90, dock.PushMessage().Single().delaySeconds);
        Host.Run(92);
        Assert.True(ship.Available);
        // Returning puts the ship back at its waiting spot, 5 + 2 = 7 on x, and clears the push
        // message.
        Assert.Equal(new Vector3(7, 0, 5), ship.transform.position);
        Assert.Null(dock.PushMessage());
        Send();
        // The second send raises the cooldown from 120 to 180.
        Assert.Equal(180, dock.CurrentCooldown);
    }
}
