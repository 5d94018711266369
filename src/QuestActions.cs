using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tutorial;
using UnityEngine;

/// <summary>
/// One act of a quest: its stages run first (tutorial steps such as QuestActionQuestWindow), then
/// it waits on its objectives (the conditional stage); when all are complete the player takes
/// its rewards and the quest moves to the next act.
/// </summary>
[Serializable]
public class QuestActions : TutorialBase
{
    public enum QuestWindowStatus
    {
        Default,
        ForcedHidden,
        ForcedVisible
    }

    /// <summary>
    /// An objective as the quest window and bar show it.
    /// </summary>
    public class Objective
    {
        public QuestLogic Owner { get; }

        internal Objective(QuestLogic _owner)
        {
            Owner = _owner;
        }

        public Sprite Icon => Owner.Data.icon;
        public string Text => Language.Get(Owner.Data.name);
        public int Progress => Owner.Progress;
        public int MaxProgress => Owner.Count;
        public bool IsComplete => Owner.IsComplete;

        /// <summary>
        /// Shows where the objective's item is produced.
        /// </summary>
        public void Show()
        {
            Owner.Data.ShowProducerDefault(Extensions.ProducerType.Everything);
        }

        /// <summary>
        /// Gems to skip the objective: the price of the missing items times _multiplier.
        /// </summary>
        public int ScalePrice(int _multiplier)
        {
            return GamePricing.ItemPrice(new Item(Owner.id, MaxProgress - Progress)) * _multiplier;
        }
    }

    [NonSerialized] public QuestActionsOrder Orders;
    public QuestWindowStatus WindowStatus;
    public List<QuestLogic> AllObjectives = new List<QuestLogic>();
    public List<Item> Rewards = new List<Item>();

    /// <summary>
    /// True once the act's stages are done and it waits on its objectives.
    /// </summary>
    public bool IsConditionalStage => IsFinished;

    internal bool IsAllComplete => AllObjectives.TrueForAll(_objective => _objective.IsComplete);

    public List<Objective> GetObjectives()
    {
        return AllObjectives.ConvertAll(_objective => new Objective(_objective));
    }

    public List<Item> GetReward()
    {
        return Rewards.ConvertAll(_item => new Item(_item));
    }

    /// <summary>
    /// Makes the act the one in progress: objectives count afresh (or from _spent), and the
    /// stages run when _runStages, else the act starts in its conditional stage.
    /// </summary>
    internal void Activate(bool _runStages, IList<int> _spent = null)
    {
        for (int i = 0; i < AllObjectives.Count; i++)
        {
            AllObjectives[i].Reset(_spent.Get(i), false);
        }
        Halt(!_runStages);
        if (_runStages)
        {
            Run();
        }
    }

    /// <summary>
    /// The act is done: its stages stop and its objectives stay complete.
    /// </summary>
    internal void Close()
    {
        Halt(true);
        foreach (QuestLogic objective in AllObjectives)
        {
            objective.Reset(0, true);
        }
    }

    internal void Clear()
    {
        Halt(false);
        foreach (QuestLogic objective in AllObjectives)
        {
            objective.Reset(0, false);
        }
    }

    internal void OnItemsChanged(int _id, int _count)
    {
        foreach (QuestLogic objective in AllObjectives)
        {
            objective.OnItemsChanged(this, _id, _count);
        }
    }

    protected override void OnFinished()
    {
        if (Orders != null && Orders.Active == this)
        {
            CBQuestManager.QuestStage(Orders, this);
        }
    }
}
