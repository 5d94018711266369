/*
 * Animates an animal entity and keeps it assigned to a yard. Init links job-queue events and the
 * map object's second select to animator changes. OnStateChanged turns each entity state into
 * animator flags and walking through the YardUnit created with the view. Start places a yard-less
 * animal into the nearest matching yard. The click animation runs as a coroutine on that unit, and
 * any state change cancels it. While the view is enabled, camera clicks on the animal can be
 * passed on to its yard.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(ComponentJobQueue), typeof(ComponentAnimator), typeof(ComponentMapObject))]
public class EntityAnimal : EntityBase
{
    /// <summary>
    /// Hashed once, so the animator calls below pass int ids instead of looking up parameter names
    /// each time.
    /// </summary>
    private static int IsHungry = Animator.StringToHash("IsHungry");
    private static int IsReady = Animator.StringToHash("IsReady");
    private static int Collect = Animator.StringToHash("Collect");
    private static int Click = Animator.StringToHash("Click");

    private EntityYard yard;
    private YardUnit _unit;
    private ComponentAnimatorData anims;

    private Coroutine animRoutine;

    public bool PassAllClicksToYard;

    public EntityYard Yard
    {
        get
        {
            return yard;
        }
        set
        {
            yard = value;
            // Reapplies the current state, so a producing animal starts walking within the new
            // yard's bounds at once.
            OnStateChanged(CurrentEntityState);
        }
    }

    public YardUnit unit
    {
        get
        {
            return _unit;
        }
        private set
        {
            _unit = value;
        }
    }
    public ComponentJobQueueData jobs { get; private set; }

    protected override void Init()
    {
        base.Init();
        jobs = this.GetData<ComponentJobQueueData>();
        anims = this.GetData<ComponentAnimatorData>();
        jobs.OnProduceBegin += (_data, _job) => { OnStateChanged(EntityState.PRODUCE); };
        jobs.OnProduceFinish += (_data, _job) => { OnStateChanged(EntityState.IDLE); };
        // Claiming the drop makes the animal hungry again and plays the collect animation.
        jobs.OnDropClaimed += (_data, _job) =>
        {
            anims.SetBool(IsHungry, true);
            anims.SetBool(IsReady, false);
            anims.SetTrigger(Collect);
        };

        var map = this.GetData<ComponentMapObjectData>();
        map.OnSelectSecond += (b) =>
        {
            // Repeated selects while the click animation is running do not start overlapping
            // coroutines.
            if (animRoutine == null)
            {
                animRoutine = unit.StartCoroutine(clickAnim());
            }
        };

        map.IsDynamic = true;
    }

    IEnumerator clickAnim()
    {
        unit.StopWalking();
        anims.SetTrigger(Click);

        // Waits one frame so the Click trigger can take effect before the remaining time of the
        // current animation is read.
        yield return null;

        yield return new WaitForSeconds(unit.appearance.CurrentAnimationTimeLeft());

        animRoutine = null;

        CurrentEntityState = CurrentEntityState;
    }

    public override void Start()
    {
        base.Start();

        // The search runs only for an animal that has no yard yet.
        if (Yard == null)
        {
            var yard = this.FindYard();
            if (yard != null)
            {
                yard.UnitAdd(this, true);
            }
        }
    }

    EntityYard FindYard()
    {
        // Prefers yards of this animal's type that still have room, and falls back to full yards
        // of that type. Squared distance keeps the same order as distance without a square root:
        // distances 3 and 4 compare as 9 and 16. Returns null if no yard of this type exists.
        var list = Controller.GetEntities<EntityYard>().FindAll(t => t.UnitType == this.EntityData && t.Units.Count < t.MaxUnits);
        if (list.Count == 0)
        {
            list = Controller.GetEntities<EntityYard>().FindAll(t => t.UnitType == this.EntityData);
        }

        float pd = float.MaxValue;
        EntityYard result = null;
        foreach (var e in list)
        {
            var distance = (e.ViewObjectWorldPosition - this.ViewObjectWorldPosition).sqrMagnitude;
            if (distance < pd)
            {
                result = e;
                pd = distance;
            }
        }

        return result;
    }

    /// <summary>
    /// Unlike the instance overload, this searches the current player's entities from a given
    /// position and returns null rather than falling back to full yards.
    /// </summary>
    public static EntityYard FindYard(EntityData entityData, Vector3 worldPosition)
    {
        var list = Player.Current.Entities.GetEntities<EntityYard>().FindAll(t => t.UnitType == entityData && t.Units.Count < t.MaxUnits);
        if (list.Count == 0) return null;

        float pd = float.MaxValue;
        EntityYard result = null;
        foreach (var e in list)
        {
            var distance = (e.ViewObjectWorldPosition - worldPosition).sqrMagnitude;
            if (distance < pd)
            {
                result = e;
                pd = distance;
            }
        }

        return result;
    }

    protected override EntityState OnStateChanged(EntityState _newState)
    {
        // With no view there is nothing to animate, so the state passes through unchanged.
        if (ViewObject == null)
        {
            return _newState;
        }

        // Any state change cancels a running click animation, so it cannot reapply an older state
        // when it ends.
        if (animRoutine != null)
        {
            unit.StopCoroutine(animRoutine);
            animRoutine = null;
        }

        switch (_newState)
        {
            case EntityState.STATIC:
                unit.StopWalking();
                anims.SetBool(IsHungry, false);
                anims.SetBool(IsReady, false);
                break;
            case EntityState.PRODUCE:
                anims.SetBool(IsHungry, false);
                anims.SetBool(IsReady, false);
                if (Yard != null)
                {
                    // Keeps the unit 0.25 inside each yard dimension: a 4 by 3 yard gives 3.75 by
                    // 2.75.
                    unit.Set(Vector3.zero, Yard.YardSize.x - 0.25f, Yard.YardSize.y - 0.25f);
                    unit.MoveAround(Yard.GetPath());
                }
                break;

            case EntityState.NONE:
            case EntityState.IDLE:
                unit.StopWalking();
                // NONE is handled like IDLE: a pending drop shows the ready pose, otherwise the
                // hungry one.
                if (jobs.GotDrop())
                {
                    anims.SetBool(IsHungry, false);
                    anims.SetBool(IsReady, true);
                }
                else
                {
                    anims.SetBool(IsHungry, true);
                    anims.SetBool(IsReady, false);
                }
                anims.SetTrigger("Idle");
                // Starting the idle at a random point of its cycle keeps animals that go idle
                // together out of step.
                ViewObject.CallTimeout(() => anims.ForceNomralizedTime(Random.value));
                break;
        }
        return _newState;
    }

    protected override GameObject ViewObjectInstantiate(EntityData _entity)
    {
        // Uses the prefab's YardUnit if it has one, otherwise adds one, and initialises it before
        // the view is returned.
        var go = Instantiate(_entity.prefab);
        unit = go.GetComponent<YardUnit>();
        if (unit == null)
            unit = go.gameObject.AddComponent<YardUnit>();
        unit.InitManual();
        return unit.gameObject;
    }

    protected override void OnViewEnable()
    {
        base.OnViewEnable();
        GameCamera.ClickTransfer += PassToYard;
    }

    protected override void OnViewDisable()
    {
        base.OnViewDisable();
        GameCamera.ClickTransfer -= PassToYard;
        animRoutine = null;
    }

    protected virtual void PassToYard(ref Transform _transform, bool _isLongPress)
    {
        // Long presses are always redirected, short clicks only when PassAllClicksToYard is set.
        // Only a click on this animal's own view is rewritten through the ref parameter, and only
        // when a yard is assigned.
        if(!_isLongPress && !PassAllClicksToYard) return;

        if (_transform != this.ViewObjectTransform) return;

        if (Yard != null)
        {
            _transform = Yard.ViewObjectTransform;
        }
    }
}
