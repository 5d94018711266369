using System;
using System.Collections.Generic;

/// <summary>
/// The acts of a quest, done one after another. Active is the act in progress (the last one once
/// the order is complete; null before the quest begins); Acts are those begun so far, the first
/// through Active.
/// </summary>
[Serializable]
public class QuestActionsOrder
{
    [NonSerialized] public QuestData OwnerQuest;
    public List<QuestActions> AllActs = new List<QuestActions>();

    public List<QuestActions> Acts => AllActs.GetRange(0, AllActs.IndexOf(Active) + 1);

    public QuestActions Active { get; internal set; }
    public bool IsComplete { get; internal set; }

    internal void Link(QuestData _owner)
    {
        OwnerQuest = _owner;
        foreach (QuestActions act in AllActs)
        {
            act.Orders = this;
        }
    }

    /// <summary>
    /// Back to not begun: no active act, every act idle.
    /// </summary>
    internal void Clear()
    {
        Active = null;
        IsComplete = false;
        foreach (QuestActions act in AllActs)
        {
            act.Clear();
        }
    }
}
