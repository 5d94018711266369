/*
 * Exercises the farm's map entities in a scene set up by SceneTest: taps and long presses, yards
 * and their animals, simple and staged collectables, forced hiding, saving and reloading, and the
 * border mower. Each test first calls Farm, which fills the item database, adds the camera,
 * soaring text and experience levels, loads the player and starts the scene. Entities are built
 * from EntityData made by Data (and Rock for the staged rock) and placed through Make into
 * player.Entities. Simulated time moves only through Host.Step and Host.Run, so every check of
 * animation, delay or removal follows an explicit run. Saves are read back from PlayerPrefs
 * through Saved.
 */
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;
using Xunit;

public class EntityTests : SceneTest
{
    private const int Axe = 3, Saw = 4, Milk = 5;

    private Player player;
    private SoaringText soaring;

    /// <summary>
    /// Database (axe needs level 3, saw, milk), camera, soaring text, levels 2 and 3 at 10 and 20
    /// experience, and the loaded player with the given map entities.
    /// </summary>
    private void Farm(params PlayerEntities.DefaultEntity[] _defaults)
    {
        var axe = Scene.Item(Axe, "axe", ItemCategory.Material);
        axe.Level = 3;
        Scene.Database(axe, Scene.Item(Saw, "saw", ItemCategory.Material), Scene.Item(Milk, "milk", ItemCategory.AnimalProduct));
        Scene.Add<GameCamera>();
        soaring = Scene.Add<SoaringText>();
        // Two thresholds, so 20 experience is enough for level 3, the level the axe needs in the
        // collectable test.
        Scene.Add<PlayerExperience>().levels = new[] { 10, 20 };
        player = Scene.Player();
        // Set before Scene.Start, so the default entities are in place when the player loads; the
        // default-garbage test finds its garbage right after Farm.
        Scene.Set(player.Entities, "defaults", _defaults.ToList());
        Scene.Start();
    }

    private static EntityData Data(string _class, params object[] _settings)
    {
        var data = ScriptableObject.CreateInstance<EntityData>();
        // The same string serves as asset name and entity class; the tests cast Make's result to
        // the class named here, such as EntityYard or EntityAnimal.
        data.name = data.EntityClass = _class;
        // The prefab sits under Scene.Assets and carries an Animator, which Anim later finds in
        // the entity's view.
        data.prefab = Scene.Go(_class, Scene.Assets.transform, typeof(Animator));
        data.settings.AddRange(_settings);
        return data;
    }

    private EntityBase Make(EntityData _data, float _x = 0f, float _z = 0f)
    {
        // Every entity stands on the ground plane (y 0) and is added to player.Entities, where
        // GetEntities finds it.
        return EntityBase.Create(_data, new Vector3(_x, 0f, _z), null, player.Entities);
    }

    private static void LongPress(EntityBase _entity)
    {
        // The view's world position is turned into a screen point, so the pointer lands on this
        // entity's view.
        Vector2 point = Scene.ScreenPoint(_entity.ViewObjectWorldPosition);
        Host.PointerDown(point);
        // Held 0.6 seconds between down and up; the yard test expects this to count as a long
        // press rather than a tap.
        Host.Run(0.6f);
        Host.PointerUp(point);
        // One more frame, so the release is handled before the caller asserts.
        Host.Step();
    }

    private static Animator Anim(EntityBase _entity)
    {
        return _entity.ViewGameObject.GetComponentInChildren<Animator>();
    }

    /// <summary>
    /// A rock cleared by an axe, then a saw; its view shows stage 0, 1 or 2.
    /// </summary>
    private static EntityData Rock(bool _hidden = false, bool _autoAdvance = true)
    {
        var logic = Scene.Prefab<EntityComplexCollectable>();
        // Kept inactive while it serves as the template given to logicPrefab.
        logic.gameObject.SetActive(false);
        // Two clear steps needing one axe, then one saw; ItemRequired follows the current step, as
        // the complex-collectable test checks.
        logic.ClearSteps = new[] { new EntityComplexCollectable.ClearStep { ItemRequired = new[] { Axe } }, new EntityComplexCollectable.ClearStep { ItemRequired = new[] { Saw } } };
        // With false, a collect does not switch the stage; the build-state test shows the stage
        // then moves only on a BUILD request.
        logic.AutoAdvanceStages = _autoAdvance;
        // With true, the rock starts without a view, as the forced-hidden test checks.
        Scene.Set(logic, "isForcedHidden", _hidden);
        var data = Data("rock", Scene.Values());
        data.logicPrefab = logic;
        var modes = Scene.Add<ModeSwitcher>(data.prefab.transform);
        // Three stage views, indexes 0 to 2; the ModeSwitcher's Mode tells which one is shown.
        Scene.Set(modes, "modes", new[] { Scene.Go("0", modes.transform), Scene.Go("1", modes.transform), Scene.Go("2", modes.transform) });
        return data;
    }

    private static JsonArray Saved()
    {
        // Takes the save under key data_0 and returns the entities' array "e" from the
        // PlayerEntities section.
        return JSONHelper.Parse(PlayerPrefs.GetString("data_0")).Get<JsonObject>(PlayerEntities.NameShort).Get<JsonArray>("e");
    }

    /// <summary>
    /// Null while the text object is inactive, so a check sees only a message that is shown.
    /// </summary>
    private string Soaring => Scene.Text(soaring, "text").gameObject.activeSelf ? Scene.Text(soaring, "text").text : null;

    [Fact]
    public void TapOnEntityViewRaisesSelectFirstThenSelectSecond()
    {
        Farm();
        // A first entity at the origin, so the tapped one at (3, 2) is not alone on the map.
        Make(Data("EntityDefault"));
        var entity = Make(Data("EntityDefault"), 3f, 2f);
        var map = entity.GetData<ComponentMapObjectData>();
        var log = new List<string>();
        GameCamera.PreClick += () => log.Add("pre");
        // Returns false; both handlers log _current, and the expected log shows it True on each
        // tap.
        map.OnSelectFirst += _current => { log.Add("first " + _current); return false; };
        map.OnSelectSecond += _current => log.Add("second " + _current);

        Scene.Tap(entity);
        Scene.Tap(entity);

        // Each tap raises PreClick first; the first tap raises OnSelectFirst, the second on the
        // same entity OnSelectSecond.
        Assert.Equal(new[] { "pre", "first True", "pre", "second True" }, log);
    }

    [Fact]
    public void ClickableOwnerOfHighestPriorityDecides()
    {
        Farm();
        var entity = Make(Data("EntityDefault"));
        var map = entity.GetData<ComponentMapObjectData>();
        int taps = 0;
        // Pre-increment, so the handler counts the tap and returns true.
        map.OnSelectFirst += _current => ++taps > 0;

        // The test owner disables clicks, then "tutorial" enables them at priority 5. Tap one
        // counts (priority 5 wins), tap two not (only the disable is left), tap three counts (no
        // owner left), giving 2.
        map.IsClickableSet(this, false);
        map.IsClickableSet("tutorial", true, 5);
        Scene.Tap(entity);
        map.IsClickableReset("tutorial");
        Scene.Tap(entity);
        map.IsClickableReset(this);
        Scene.Tap(entity);

        Assert.Equal(2, taps);
    }

    [Fact]
    public void YardAnimalJoinsYardShowsItsStateAndPassesLongPressToYard()
    {
        Farm();
        var recipe = new ItemCraftData { Item = new Item(Milk, 1), Time = 5 };
        var animalData = Data("EntityAnimal", new ComponentJobQueueSettings { RecipeList = { recipe } });
        // The yard is for animals of animalData, at most 2.
        var yardData = Data("EntityYard", Scene.Values(("animal", 0, animalData), ("max", 2, null)));
        // A 4 by 4 yard; the wander check later allows x within ±1.875, inside the half width of
        // 2.
        yardData.size = new Vector3(4f, 1f, 4f);
        var yard = (EntityYard)Make(yardData, 10f, 0f);
        // Created at x 2, away from the yard at x 10, yet it joins the yard and its view is
        // parented under the yard's view.
        var animal = (EntityAnimal)Make(animalData, 2f, 0f);
        bool yardSelected = false;
        yard.GetData<ComponentMapObjectData>().OnSelectFirst += _current => yardSelected = true;

        Assert.Same(yard, animal.Yard);
        Assert.Same(yard.ViewObjectTransform, animal.ViewObjectTransform.parent);
        // Without a job, the animal shows IsHungry.
        Assert.True(Anim(animal).GetBool("IsHungry"));

        // Queues the 5 second milk recipe, then taps twice.
        animal.jobs.AddJob(recipe);
        Scene.Tap(animal);
        Scene.Tap(animal);
        var start = animal.ViewObjectTransform.localPosition;
        // At 0.9 s the animal has not moved; by 2.9 s it has wandered within the yard; at 5.9 s
        // the recipe is done, IsReady is set and the animal is idle.
        Host.Run(0.9f);
        Assert.Equal(start, animal.ViewObjectTransform.localPosition);
        Host.Run(2f);
        Assert.NotEqual(start, animal.ViewObjectTransform.localPosition);
        Assert.InRange(animal.ViewObjectTransform.localPosition.x, -1.875f, 1.875f);
        Host.Run(3f);
        Assert.True(Anim(animal).GetBool("IsReady"));
        Assert.Equal(EntityState.IDLE, animal.CurrentEntityState);

        Scene.Tap(animal);
        Scene.Tap(animal);
        // Taps on a ready animal fire its Click trigger and do not select the yard; only the long
        // press reaches the yard.
        Assert.Contains(Animator.StringToHash("Click"), Anim(animal).Triggers);
        Assert.False(yardSelected);
        LongPress(animal);
        Assert.True(yardSelected);
    }

    [Fact]
    public void AnimalTakesNearestYardOfItsTypeWithRoomElseNearestOfItsType()
    {
        Farm();
        EntityData cow = Data("EntityAnimal"), pig = Data("EntityAnimal");
        EntityYard Yard(EntityData _animal, float _x)
        {
            // Each yard holds a single animal.
            var data = Data("EntityYard", Scene.Values(("animal", 0, _animal), ("max", 1, null)));
            data.size = new Vector3(4f, 1f, 4f);
            return (EntityYard)Make(data, _x);
        }
        // Cow yards at x 0 and 20, and a pig yard at x 2 that is nearer but of the wrong type.
        var near = Yard(cow, 0f);
        var far = Yard(cow, 20f);
        Yard(pig, 2f);

        // Cow one at x 1 fills near; cow two finds near full and takes far, the nearest with room;
        // cow three at (-1, 1) finds no room and is still given near, the nearest of its type.
        Assert.Same(near, ((EntityAnimal)Make(cow, 1f)).Yard);
        Assert.Same(far, ((EntityAnimal)Make(cow, 1f)).Yard);
        var third = (EntityAnimal)Make(cow, -1f, 1f);
        Assert.Same(near, third.Yard);
        // With both cow yards full, FindYard returns null, so giving cow three the nearest yard of
        // its type is not done by FindYard.
        Assert.Null(EntityAnimal.FindYard(cow, Vector3.zero));

        bool selected = false;
        near.GetData<ComponentMapObjectData>().OnSelectFirst += _current => selected = true;
        // With this flag, even a plain tap selects the yard.
        third.PassAllClicksToYard = true;
        Scene.Tap(third);
        Assert.True(selected);
    }

    [Fact]
    public void CollectableShowsLevelNeededThenSpendsToolsLivesAndGoes()
    {
        Farm();
        // Garbage with 2 lives, each collect needing an axe.
        var garbage = (EntityGarbage)Make(Data("EntityGarbage", Scene.Values(("Lives", 2, null), ("Required", 0, ItemDatabase.instance[Axe]))));
        var shown = new List<(int, GameObject)>();
        player.Items.ItemUpdatedEventEnd += (_id, _count, _obj, _type, _first) => shown.Add((_id, _obj));
        // Stands in for the reward: each collect adds 5 coins from the garbage view, so shown
        // records which object a reward came from.
        EntityCollectable.OnCollect += (_c, _forced) => player.Items.AddItem(Scene.Coins, 5, _c.ViewGameObject, StatisticTag.NONE);

        Scene.Tap(garbage);
        // At level 1, without an axe, a tap shows the level the axe needs.
        Assert.Equal("Level 3 needed", Soaring);

        player.Items.AddItem(Scene.Exp, 20, null, StatisticTag.NONE);
        player.Items.AddItem(Axe, 2, null, StatisticTag.NONE);
        var view = garbage.ViewGameObject;
        shown.Clear();
        Assert.True(garbage.Collect());
        Assert.Equal("Harvest_2", Anim(garbage).CurrentState);
        Assert.Equal(1, player.Items.ItemCount(Axe));
        // The coins are not shown at once; after 0.5 s they appear, credited to the garbage's
        // view.
        Assert.DoesNotContain((Scene.Coins, view), shown);
        Host.Run(0.5f);
        Assert.Contains((Scene.Coins, view), shown);

        // The second collect spends the last axe and life; the entity leaves the list at once,
        // while its view shrinks (scale 0.1 to 0.95 at 0.9 s) and is destroyed by 1.9 s.
        Assert.True(garbage.Collect());
        Host.Run(0.5f);
        Assert.Equal(0, player.Items.ItemCount(Axe));
        Assert.Empty(player.Entities.GetEntities<EntityGarbage>());
        Host.Run(0.4f);
        Assert.InRange(view.transform.localScale.x, 0.1f, 0.95f);
        Host.Run(1f);
        Assert.False(view);
    }

    [Fact]
    public void CollectIsAllOrNothing()
    {
        Farm();
        var garbage = (EntityGarbage)Make(Data("EntityGarbage", Scene.Values(("Lives", 3, null), ("Required", 0, ItemDatabase.instance[Saw]))));
        bool allow = false;
        // The handler's result acts as a veto: while it returns false, nothing is spent.
        EntityCollectable.OnCollect += (_c, _forced) => allow;

        // Without a saw the collect fails; with a saw but vetoed it still fails and keeps 3 lives
        // and 1 saw.
        Assert.False(garbage.Collect());
        player.Items.AddItem(Saw, 1, null, StatisticTag.NONE);
        Assert.False(garbage.Collect());
        Assert.Equal((3, 1), (garbage.Lives, player.Items.ItemCount(Saw)));

        allow = true;
        Assert.True(garbage.Collect());
        // Right after a success another collect fails; after 1 s a forced collect succeeds. Lives
        // go 3 to 1, and only the first collect spent the saw, so the forced one needed none.
        Assert.False(garbage.Collect());
        Host.Run(1f);
        Assert.True(garbage.Collect(true));
        Assert.Equal((1, 0), (garbage.Lives, player.Items.ItemCount(Saw)));
    }

    [Fact]
    public void ComplexCollectableNeedsOneItemPerStepAndSwitchesItsStage()
    {
        Farm();
        player.Items.AddItem(Axe, 1, null, StatisticTag.NONE);
        player.Items.AddItem(Saw, 1, null, StatisticTag.NONE);
        var rock = (EntityComplexCollectable)Make(Rock());
        var modes = rock.ViewGameObject.GetComponentInChildren<ModeSwitcher>();

        // Stage 0 needs the axe; after one collect the saw is required, stage 1 shows and the axe
        // is spent; the second collect shows stage 2, spends the saw and removes the rock.
        Assert.Equal((Axe, 0), (rock.ItemRequired.id, modes.Mode));
        Assert.True(rock.Collect());
        Assert.Equal((Saw, 1, 0), (rock.ItemRequired.id, modes.Mode, player.Items.ItemCount(Axe)));
        Assert.True(rock.Collect());
        Assert.Equal((2, 0), (modes.Mode, player.Items.ItemCount(Saw)));
        Assert.Empty(player.Entities.GetEntities<EntityComplexCollectable>());
    }

    [Fact]
    public void BuildStateRequestOnlyAdvancesTheStageAndRemovesTheClearedRock()
    {
        Farm();
        var rock = (EntityComplexCollectable)Make(Rock(_autoAdvance: false));
        var modes = rock.ViewGameObject.GetComponentInChildren<ModeSwitcher>();

        // A forced collect leaves stage 0 with auto advance off; each BUILD request moves one
        // stage and the state reads NONE right after.
        rock.Collect(true);
        Assert.Equal(0, modes.Mode);
        rock.CurrentEntityState = EntityState.BUILD;
        Assert.Equal((1, EntityState.NONE), (modes.Mode, rock.CurrentEntityState));

        rock.Collect(true);
        rock.CurrentEntityState = EntityState.BUILD;
        Assert.Equal(2, modes.Mode);
        Assert.NotEmpty(player.Entities.GetEntities<EntityComplexCollectable>());
        // At stage 2 the rock is still listed; one more BUILD request removes it.
        rock.CurrentEntityState = EntityState.BUILD;
        Assert.Empty(player.Entities.GetEntities<EntityComplexCollectable>());
    }

    [Fact]
    public void ForcedHiddenRockHasNoViewAndLoadKeepsItShownInPlace()
    {
        Farm();
        var data = Rock(true);
        // An id and a place in the database's entities list let the reload match the saved rock to
        // this data.
        data.id = 7;
        Scene.Set(ItemDatabase.instance, "entities", new List<EntityData> { data });
        var rock = (EntityComplexCollectable)Make(data, 2f, 3f);
        Assert.Null(rock.ViewObject);

        rock.IsForcedHidden = false;
        Assert.NotNull(rock.ViewObject);
        player.Save();
        player.LoadLocal();

        rock = player.Entities.GetEntities<EntityComplexCollectable>()[0];
        Assert.False(rock.IsForcedHidden);
        // After the reload the view stands at the creation spot (2, 0, 3).
        Assert.Equal(new Vector3(2f, 0f, 3f), rock.ViewObjectTransform.position);
        var view = rock.ViewGameObject;
        rock.IsForcedHidden = true;
        // Hiding again destroys the view by the next frame.
        Host.Step();
        Assert.False(view);
    }

    [Fact]
    public void DefaultGarbageSavesOnlyItsLivesDeltaAndStaysGoneOnceCleared()
    {
        Farm(new PlayerEntities.DefaultEntity { Data = Data("EntityGarbage", Scene.Values(("Lives", 3, null))), Position = Vector3.one });
        var garbage = player.Entities.GetEntities<EntityGarbage>()[0];
        player.Save();
        // An untouched default entity saves nothing.
        Assert.Empty(Saved());

        garbage.Collect();
        Host.Run(1f);
        player.Save();
        // After one collect, only the id and lives (lv 2) are saved; the reload restores 2 lives,
        // the Idle_2 state and the default position (1, 1, 1).
        Assert.Equal("[{\"eID\":1,\"lv\":2}]", JSONHelper.ToJson(Saved()));
        player.LoadLocal();

        garbage = player.Entities.GetEntities<EntityGarbage>()[0];
        Assert.Equal(2, garbage.Lives);
        Assert.Equal("Idle_2", Anim(garbage).CurrentState);
        Assert.Equal(Vector3.one, garbage.ViewObjectWorldPosition);

        // With all lives dropped and a forced collect, the garbage is cleared, and the reload does
        // not bring the default back.
        garbage.ForceLivesRemove();
        garbage.Collect(true);
        Host.Run(1f);
        player.Save();
        player.LoadLocal();
        Assert.Empty(player.Entities.GetEntities<EntityGarbage>());
    }

    [Fact]
    public void LockedObjectTapShowsTheLevelPastTheLast()
    {
        Farm();
        var locked = Make(Data("EntityLocked"));

        // With levels { 10, 20 }, the message expected is "Level 3 needed".
        Scene.Tap(locked);

        Assert.Equal("Level 3 needed", Soaring);
    }

    [Fact]
    public void MowerWandersTheBorderGreetsAtTimerEndAndGoesWithAPuffOnUnlock()
    {
        Farm();
        var area = Scene.Add<Area>();
        // Index 2 matches the mower's area setting.
        area.Index = 2;
        area.ZoneBorder = Scene.Add<UnitPathPosition>();
        // A 6 by 6 border centred at x 10, so the wandering is expected within x 7 to 13.
        area.ZoneBorder.Size = new Vector2(6f, 6f);
        area.ZoneBorder.transform.position = new Vector3(10f, 0f, 0f);
        // The unlock timer ends well ahead, so the mower keeps working.
        area.UnlockFinishTime = Clocks.time + 1000;
        var puff = Scene.Go("Puff", Scene.Assets.transform);
        // A particles pool with the Puff prefab, where the unlock puff is expected to spawn.
        PoolManager.Pools.Create("particles").CreatePrefabPool(new PrefabPool(puff.transform));
        var data = Data("EntityMower", Scene.Values(("area", 2, null)));
        var look = data.prefab.AddComponent<TownUnit>().appearance;
        // The only idle state, which the recorded sequence expects as idle_a.
        look.IdleAnimationStates = new[] { new UnitAppearance.AnimationState { Value = "idle_a" } };
        var mower = (EntityMower)Make(data);
        var unit = mower.ViewGameObject.GetComponent<TownUnit>();
        var states = new List<string>();
        unit.OnStop += _u => states.Add("stop");

        // Tapping the mower selects its area.
        Scene.Tap(mower);
        Assert.Same(area, AreaManager.Selected);
        // Runs up to 900 frames or until five stops, recording each change of animation state
        // once, with the stop events in between.
        for (int i = 0; i < 900 && states.Count(_s => _s == "stop") < 5; i++)
        {
            Host.Step();
            if (Anim(mower).CurrentState != states.LastOrDefault(_s => _s != "stop"))
                states.Add(Anim(mower).CurrentState);
        }
        Assert.Equal("work_3 stop stop stop stop idle_a work_3 stop", string.Join(" ", states));
        Assert.InRange(unit.transform.position.x, 7f, 13f);

        // With the timer at its end, the next frame shows stay_hello and the unit stops.
        area.UnlockFinishTime = Clocks.time;
        Host.Step();
        Assert.Equal(("stay_hello", false), (Anim(mower).CurrentState, unit.IsMoving));
        var view = mower.ViewGameObject;
        area.Unlocked = true;
        // One second after unlock the view is destroyed, the entity removed and one Puff spawned.
        Host.Run(1f);
        Assert.False(view);
        Assert.Empty(player.Entities.GetEntities<EntityMower>());
        Assert.Single(PoolManager.Pools["particles"].prefabPools["Puff"].spawned);

        // A border with no room to move in: the mower tries again on the next frames.
        area.ZoneBorder.Size = Vector2.zero;
        // A new mower at x 10 in the zero-size border; after 0.1 s it still is not moving.
        var stuck = (EntityMower)Make(data, 10f);
        Host.Run(0.1f);
        Assert.False(stuck.ViewGameObject.GetComponent<TownUnit>().IsMoving);
    }
}
