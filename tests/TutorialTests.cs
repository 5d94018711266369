/*
 * Tests tutorial stages run by QuestActions. Run fills the stage list, gives it the player's
 * entity data as targets when a player is passed, and starts it. Step stages write "Id+" and "Id-"
 * into a shared log when they begin and end, so a test can check the order of begins and ends.
 * Spot counts the taps that reach the map while a tutorial window is open. The Animation and
 * Entity helpers build the training-animation window and entities with chosen filter values.
 */
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;
using Xunit;

public class TutorialTests : SceneTest
{
    /// <summary>
    /// A stage that logs its begin and end and is finished by hand through Done.
    /// </summary>
    private class Step : TutorialAction
    {
        public List<string> Log;
        public string Id;
        protected override void Begin() => Log.Add(Id + "+");
        protected override void End() => Log.Add(Id + "-");
        public void Done() => Complete();
    }

    /// <summary>
    /// A clickable static map object, 4 units in size, that counts taps so a test can tell when
    /// input reaches the map.
    /// </summary>
    private class Spot : MonoBehaviour, IMapObject
    {
        public int Taps;
        public Vector3 Size => Vector3.one * 4;
        public bool IsClickable => true;
        public bool IsDynamic => false;
        public void OnTap() => Taps++;
    }

    private static QuestActions Run(Player _player, params TutorialStage[] _stages)
    {
        var tutorial = new QuestActions();
        tutorial.Stages.AddRange(_stages);
        // With a player, the targets are the EntityData of every entity the player owns; a null
        // player leaves them unset.
        if (_player)
        {
            Scene.Set(tutorial, "targetData", _player.Entities.GetEntities<EntityBase>().ConvertAll(_e => _e.EntityData));
        }
        tutorial.Run();
        return tutorial;
    }

    private static (UITraningAnimation, Animator) Animation(bool _withEvent)
    {
        var window = Scene.Window<UITraningAnimation>();
        // Two animators start inactive: sowFields must stay hidden, and feedAnimals is the one
        // played, with a 3 s clip.
        var list = new[] { TraningAnimationEnum.sowFields, TraningAnimationEnum.feedAnimals }.Select(_s => new TraningAnimation { State = _s, Animation = Scene.Go(_s.ToString(), window.transform).AddComponent<Animator>() }).ToArray();
        var anim = list[1].Animation;
        list[0].Animation.gameObject.SetActive(false);
        anim.gameObject.SetActive(false);
        anim.StateLengths["feedAnimals"] = 3f;
        if (_withEvent)
        {
            // The event passer lets the test fire the animation event by hand; without it, the OK
            // button is timed from the clip length.
            anim.gameObject.AddComponent<AnimationEventPasser>();
        }
        Scene.Set(window, "animatorList", list);
        return (window, anim);
    }

    /// <summary>
    /// Builds EntityData named after T with one filter setting that holds the given key/number
    /// pairs, then creates the entity at the origin from _save.
    /// </summary>
    private static T Entity<T>(Player _player, JsonObject _save, params (string, float)[] _values) where T : EntityBase
    {
        var data = ScriptableObject.CreateInstance<EntityData>();
        data.EntityClass = data.name = typeof(T).Name;
        var filter = new ComponentFilterSettings();
        foreach (var (key, value) in _values)
        {
            filter.Values.Entries.Add(new FilterValuesLocalData.Entry { Key = key, Number = value });
        }
        data.settings.Add(filter);
        return (T)EntityBase.Create(data, Vector3.zero, _save, _player.Entities);
    }

    [Fact]
    public void TrainingAnimationStepWaitsForTheAnimationThenCompletesOnClose()
    {
        var (window, anim) = Animation(true);
        var spot = Scene.Go("spot").AddComponent<Spot>();
        Scene.Add<GameCamera>();
        Scene.Start();
        GameCamera.Register(spot);

        var tutorial = Run(null, new TutorialActionShowAnimation { typeAnim = TraningAnimationEnum.feedAnimals });
        var center = new Vector2(Screen.width / 2, Screen.height / 2);
        // While the window is open, the tap does not reach spot, and OK stays disabled until the
        // animation event fires.
        Host.Tap(center);
        window.OkButton.onClick.Invoke();

        Assert.True(window.IsOpened);
        Assert.True(anim.gameObject.activeSelf);
        Assert.False(Scene.Get<TraningAnimation[]>(window, "animatorList")[0].Animation.gameObject.activeSelf);
        Assert.Equal("feedAnimals", anim.CurrentState);
        Assert.Equal(Language.Get("feedAnimals"), Scene.Text(window, "titleText").text);
        Assert.False(window.OkButton.enabled);
        Assert.Equal(0, spot.Taps);

        // Firing the event enables OK and switches okAnimator to "on".
        anim.GetComponent<AnimationEventPasser>().AnimationEvent();
        Assert.True(window.OkButton.enabled);
        Assert.Equal("on", Scene.Get<Animator>(window, "okAnimator").CurrentState);
        window.OkButton.onClick.Invoke();
        // Half a second after OK the window is closed and the stage is over, and the next tap
        // reaches spot.
        Host.Run(0.5f);
        Host.Tap(center);

        Assert.False(window.IsOpened);
        Assert.Null(tutorial.currentStage);
        Assert.Equal(1, spot.Taps);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void WithoutAnEventOkWaitsForTheClipLengthLess1_2SecondsUnlessSkippable(bool _canSkip)
    {
        var (window, _) = Animation(false);
        Scene.Start();

        Run(null, new TutorialActionShowAnimation { typeAnim = TraningAnimationEnum.feedAnimals, CanSkip = _canSkip });
        Assert.Equal(_canSkip, window.OkButton.enabled);
        // The clip lasts 3 s, so OK unlocks at 3 − 1.2 = 1.8 s. It is still locked at 1.7 s and
        // open at 1.9 s, unless CanSkip enables it from the start.
        Host.Run(1.7f);
        Assert.Equal(_canSkip, window.OkButton.enabled);
        Host.Run(0.2f);
        Assert.True(window.OkButton.enabled);
    }

    [Fact]
    public void HidingStepHidesEveryTargetThatCanBeHiddenAndCompletes()
    {
        var player = Scene.Begin();
        // The daily entity is saved with "cl" true. The plain default entity is not hideable and
        // keeps its view.
        var daily = Entity<EntityDaily>(player, new JsonObject { { "cl", true } });
        var heap = Entity<EntityComplexCollectable>(player, null);
        var plain = Entity<EntityDefault>(player, null);

        var tutorial = Run(player, new TutorialActionEntityDailyToggle { IsHidden = true });

        Assert.True(daily.IsForcedHidden);
        Assert.True(heap.IsForcedHidden);
        Assert.Null(daily.ViewObject);
        Assert.Null(heap.ViewObject);
        Assert.NotNull(plain.ViewObject);
        Assert.Null(tutorial.currentStage);
    }

    [Fact]
    public void RepairStepWaitsForTheRepairToFinish()
    {
        var player = Scene.Begin();
        // The house is broken, with a repair value of 10. After the first Run call the next stage
        // has not begun; after the second, the repair is done and "next" has begun.
        var house = Entity<EntityRepairable>(player, null, ("broken", 1), ("repair", 10));
        var log = new List<string>();

        var tutorial = Run(player, new TutorialConditionEntityRepaired(), new Step { Log = log, Id = "next" });
        house.Repair();
        Host.Run(5, 1);
        Assert.Empty(log);
        Host.Run(6, 1);

        Assert.True(house.IsRepaired);
        Assert.Equal(new[] { "next+" }, log);
    }

    [Fact]
    public void RepairStepCompletesAtOnceWhenRepairedOrWithoutATarget()
    {
        var player = Scene.Begin();

        // With no target, or with a target that is not broken, the stage completes at once.
        Assert.Null(Run(null, new TutorialConditionEntityRepaired()).currentStage);
        Entity<EntityRepairable>(player, null);
        Assert.Null(Run(player, new TutorialConditionEntityRepaired()).currentStage);
    }

    [Fact]
    public void RepairStepUnsubscribesWhenItEnds()
    {
        var player = Scene.Begin();
        var house = Entity<EntityRepairable>(player, null, ("broken", 1));
        var next = new Step { Log = new List<string>(), Id = "next" };
        var tutorial = Run(player, new TutorialConditionEntityRepaired(), next);
        // While the stage runs, it is subscribed to the house's OnRepaired; moving on to the next
        // stage removes that handler.
        Assert.NotNull(Scene.Get<System.Action<IUnlockable>>(house, "OnRepaired"));

        tutorial.StateChange(next);

        Assert.Null(Scene.Get<System.Action<IUnlockable>>(house, "OnRepaired"));
    }

    [Fact]
    public void StagesRunInOrderEachEndedBeforeTheNextBegins()
    {
        var log = new List<string>();
        var a = new Step { Log = log, Id = "a" };
        var b = new Step { Log = log, Id = "b" };
        var started = 0;
        // Counts global tutorial starts; the whole run must count as one.
        TutorialBase.OnGlobalStartEvent += _t => started++;

        var tutorial = Run(null, a, b);
        a.Done();
        // A second Done on a stage that has already ended is ignored: b stays current and a is
        // logged only once.
        a.Done();
        Assert.Same(b, tutorial.currentStage);
        b.Done();

        Assert.Equal(1, started);
        Assert.Equal(new[] { "a+", "a-", "b+", "b-" }, log);
        Assert.Null(tutorial.currentStage);
    }
}
