/*
 * Gives out one reward per day from a list indexed by BonusPosition. Rewards come from the intro
 * list until the sequence first wraps, then from the default list. Collecting adds the current
 * reward to the player's items, stores the first collection's day, raises OnCollected and hides
 * the bubble. When the date changes, SkipToNextDay runs during load or save: it advances after a
 * collection and restarts the default list once the sequence or its span of days runs out. Forced
 * hiding is kept as the BROKEN entity state and destroys or recreates the view.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using System;
using UnityEngine;

public class EntityDaily : EntityBase, IEntityHidden
{
    [SerializeField, Tooltip("Если истина - сущность будет принудительно скрыта пока значение не будет изменено вручную")]
    private bool isForcedHidden;

    protected ComponentAnimatorData anim;
    protected ComponentMapObjectData map;

    /// <summary>
    /// Midnight of the day of the first collection, or null until a collection happens.
    /// </summary>
    private DateTime? firstCollectDate = null;

    public UnlockableValue Requirements = new UnlockableValue();

    private bool isCollected;

    [SerializeField, ExpressionArgument("L", 1d, "Уровень игрока")]
    private ItemDynamic[] bonusListIntro = new ItemDynamic[0];

    [SerializeField]
    private ItemDynamic[] bonusListDefault = new ItemDynamic[0];

    private bool useIntroList = true;

    public bool IsForcedHidden
    {
        get
        {
            // Hidden is not stored separately: it is the BROKEN state, and unhiding sets NONE.
            return CurrentEntityState == EntityState.BROKEN;
        }
        set
        {
            // An unchanged value returns early, so the view is not destroyed or recreated again.
            if(IsForcedHidden == value) return;

            CurrentEntityState = value ? EntityState.BROKEN : EntityState.NONE;
            if (value)
            {
                ViewObjectDestroy();
            }
            else
            {
                ViewObjectCreate();
            }
        }
    }

    public event Action OnCollected;

    public Mimenia.SDK.Items.Item[] BonusList
    {
        get
        {
            // Reevaluated on every access with the current player level as L and friend count as
            // F.
            return ItemDynamic.AsItems(useIntroList ? bonusListIntro : bonusListDefault,
                new Expression.Arg("L", Player.level),
                new Expression.Arg("F", Mimenia.SDK.SocialPlatforms.SocialManager.friends.Count));
        }
    }

    public int BonusPosition { get; private set; }

    public bool IsCollected
    {
        get
        {
            return isCollected;
        }
        set
        {
            // Side effects run only on a real change, so calling DoCollect again does not grant
            // the reward twice.
            if(IsCollected == value) return;
            isCollected = value;
            
            if (isCollected)
            {
                this.Player.Items.AddItem(BonusList[BonusPosition], this.ViewGameObject, StatisticTag.ActionDaily, ProcessMethod.Add, DisplayType.Drop);
                if (firstCollectDate == null)
                {
                    DateTime now = DateTime.Now;
                    // Truncated to midnight, so the span check in SkipToNextDay counts from the
                    // start of that day.
                    firstCollectDate = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                }
                this.OnCollected.Execute();
                ShowCollected();
            }
            else
            {
                ShowReady();
            }
        }
    }

    protected override void Init()
    {
        base.Init();
        anim = this.GetData<ComponentAnimatorData>();
        map = this.GetData<ComponentMapObjectData>();

        map.IsClickableSet(this, true, 10);

        this.IsForcedHidden = isForcedHidden;
        this.Requirements.Init(Player);
    }

    public void DoCollect()
    {
        IsCollected = true;
    }

    protected override GameObject ViewObjectInstantiate(EntityData _entity)
    {
        if (IsForcedHidden) return null;
        return base.ViewObjectInstantiate(_entity);
    }

    protected override void OnViewEnable()
    {
        base.OnViewEnable();
        if (!Player.IsCurrent()) return;

        // While requirements are locked, the bubble appears only when the unlock event fires.
        // Otherwise an uncollected reward shows at once, and the map object's select action is
        // queued after a timeout.
        if (Requirements.IsUnlocked(false, "quest_required", "quest_required") == false)
        {
            Requirements.OnUnlocked += ShowReady;
        }
        else
        {
            if (!IsCollected)
            {
                ShowReady();
                GUIManager.Instance.CallTimeout(() => GUIManager.Instance.CallInQueue(map.OnObjectSelect), 2);
            }
        }
    }

    protected override void OnViewDisable()
    {
        base.OnViewDisable();
        Requirements.OnUnlocked -= ShowReady;
    }

    void ShowReady()
    {
        var i = BonusList[BonusPosition];
        Bubbles.ShowCustom(BubbleNode, "coin", Bubbles.BDrop(i.Data.icon));
        if(anim != null)
        {
            anim.SetBool("isReady", true);
            anim.SwitchToState("full");
        }
    }

    void ShowCollected()
    {
        Bubbles.HideAll(BubbleNode, true);

        if (anim != null)
        {
            anim.SetBool("isReady", false);
            anim.SwitchToState("full");
        }
    }

    public override JsonObject Serialize()
    {
        JsonObject dailyData = base.Serialize();

        // Rolling over before writing means the saved position already reflects the new day.
        if (Player.Current.IsDateChangedNow)
        {
            SkipToNextDay();
        }

        dailyData["cl"] = IsCollected;
        dailyData["b"] = BonusPosition;
        if (firstCollectDate != null)
            dailyData["dt"] = firstCollectDate.Value.ToBinary();
        // The key exists only while the intro list is in use. On load its absence selects the
        // default list, and null data means a fresh entity on the intro list.
        if (useIntroList)
            dailyData["in"] = true;

        return dailyData;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);

        isCollected = JSONHelper.Get(_data, "cl", false);
        if (_data != null && _data.ContainsKey("dt"))
            firstCollectDate = DateTime.FromBinary(JSONHelper.Get(_data, "dt", 0L));
        else
            firstCollectDate = null;
        useIntroList = _data == null || _data.ContainsKey("in");
        BonusPosition = JSONHelper.Get(_data, "b", 0);
        // Applied only when the key is present, otherwise the value set in Init stays.
        if (_data != null && _data.ContainsKey("h"))
        {
            IsForcedHidden = JSONHelper.Get(_data, "h", false);
        }

        if (Player.Current.IsDateChanged)
        {
            SkipToNextDay();
        }
    }

    public void SkipToNextDay()
    {
        // The position advances only after a collection, and only when the earlier checks are
        // false. With 7 rewards at position 2 and collected, it moves to 3. At position 6 it
        // reaches 7, so it restarts at 0 on the default list. The same restart happens once more
        // than 7 days have passed since the first collection.
        var f = firstCollectDate != null && DateTime.Now > firstCollectDate.Value.AddDays(BonusList.Length);
        bool skipToNextDay = f || BonusPosition >= BonusList.Length || (isCollected && ++BonusPosition >= BonusList.Length);
        if (skipToNextDay)
        {
            BonusPosition = 0;
            firstCollectDate = null;
            useIntroList = false;
        }

        // If the reward was already uncollected, the setter returns early and no bubble is shown.
        this.IsCollected = false;
    }
}
